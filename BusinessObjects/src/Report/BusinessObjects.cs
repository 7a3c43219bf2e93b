using ElneRel.SmartDispo.BusinessObjects;


namespace ElneRel.SmartDispo.BusinessObjects.Report
{
}
