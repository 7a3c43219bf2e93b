/*
 * Wraps a Document as a label with a built-in flag; Name, unlike FileReference's getter, throws
 * when Document is null.
 */
using System.Windows;
using ElneRel.SmartDispo.BusinessObjects;

public class LabelDocument
{
  public bool isBuildIn;
  public Document Document;

  public FileReference FileReference
  {
    get
    {
      return Document?.FileReference;
    }
    set
    {
      Document.FileReference = value;
    }
  }

  public string Name
  {
    get
    {
      return Document.FileReference.FileName;
    }
  }
}
