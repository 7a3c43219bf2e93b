/*
 * Builds one HTML page from a form and an entity's values. EntityRenderer walks the form's pages
 * by Position and writes each page caption as a heading. It then recurses through the page's
 * fields: group boxes become nested fieldsets, static texts become paragraphs, and every other
 * field becomes a caption and value line. RenderValue picks the value markup from the field's
 * select mode and its attribute's data type, and all text taken from the form or entity goes
 * through Encode. The three Path properties are read while rendering, so they must be set before
 * Render is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

using ElneRel.SmartDispo.BusinessObjects;

namespace OBMENO.SMART.Forms
{
    /// <summary>
    /// What the server renders, done here for the form preview.
    /// </summary>
    public class ServerFunctions
    {
        /// <summary>
        /// Renders an entity's values through a form as an HTML page: one section per page, a
        /// fieldset per group box, one line per field. Files are linked through
        /// PathToFileReference plus their id, edit pictures through PathToEditPictureGenerator
        /// with the ids of the picture and its drawn overlay.
        /// </summary>
        public class EntityRenderer
        {
            /// <summary>
            /// Kept for the renderer's lifetime; each Render call assigns entity to form.Entity
            /// before any field is read.
            /// </summary>
            private readonly EntityBase entity;
            private readonly Form form;

            public EntityRenderer(EntityBase entity, Form form)
            {
                this.entity = entity;
                this.form = form;
            }

            public string PathToStyles { get; set; }

            public string PathToFileReference { get; set; }

            public string PathToEditPictureGenerator { get; set; }

            /// <summary>
            /// The page in the given format; only "html" is made.
            /// </summary>
            public string Render(string format)
            {
                // Both steps on the form come before the pages are walked. Field values below are
                // read through the form's fields, not from entity directly.
                form.UpdateParentsTree();
                form.Entity = entity;
                StringBuilder html = new StringBuilder();
                html.Append("<!DOCTYPE html>\n<html>\n<head>\n<meta charset=\"utf-8\" />\n<title>").Append(Encode(form.Name)).Append("</title>\n");
                // PathToStyles is written as it stands, so it needs its own trailing separator:
                // "css/" gives "css/form.css". When it is null, only "form.css" is written.
                html.Append("<link rel=\"stylesheet\" href=\"").Append(PathToStyles).Append("form.css\" />\n");
                html.Append("<style>body{font-family:Verdana;font-size:11pt} .caption{display:inline-block;width:200px;vertical-align:top} .field{margin:3px 0}</style>\n");
                html.Append("</head>\n<body>\n<h1>").Append(Encode(form.Name)).Append("</h1>\n");
                // Pages and fields are ordered by Position; OrderBy is stable, so equal positions
                // keep their list order.
                foreach (FormPage page in form.Pages.OrderBy(p => p.Position))
                {
                    html.Append("<h2>").Append(Encode(page.ConfigObject.Caption.Default)).Append("</h2>\n");
                    RenderFields(html, page.Fields);
                }
                html.Append("</body>\n</html>");
                return html.ToString();
            }

            private void RenderFields(StringBuilder html, IEnumerable<FormField> fields)
            {
                // Recursion follows the SubFields of containers, so group boxes inside group boxes
                // become nested fieldsets.
                foreach (FormField field in fields.OrderBy(f => f.Position))
                {
                    string caption = Encode(field.ConfigObject.Caption.Default);
                    if (field.IsContainer)
                    {
                        html.Append("<fieldset><legend>").Append(caption).Append("</legend>\n");
                        RenderFields(html, field.SubFields);
                        html.Append("</fieldset>\n");
                    }
                    else if (field.ConfigObject.ContainerType == FormFieldConfigContainerType.ctStaticText)
                    {
                        html.Append("<p>").Append(caption).Append("</p>\n");
                    }
                    else
                    {
                        html.Append("<div class=\"field\"><span class=\"caption\">").Append(caption).Append("</span> <span class=\"value\">");
                        html.Append(RenderValue(field));
                        html.Append("</span></div>\n");
                    }
                }
            }

            /// <summary>
            /// The checks run in this order: a missing attribute gives an empty value, then the
            /// edit-picture mode, then entity data types, then the choice modes, then plain values.
            /// </summary>
            private string RenderValue(FormField field)
            {
                AttributeContainer ac = field.Attribute;
                if (ac == null)
                {
                    return "";
                }
                FormFieldConfigSelectMode mode = field.ConfigObject.SelectMode;
                if (mode == FormFieldConfigSelectMode.emEditPicture)
                {
                    // The overlay is the attribute's file named overlay.png; without one, the
                    // second format argument is an empty string.
                    Attribute overlay = ac.Attributes.FirstOrDefault(a => a.FileReference != null && a.FileReference.FileName == "overlay.png");
                    if (field.EditPictureDocument == null)
                    {
                        return "";
                    }
                    // PathToEditPictureGenerator is a format string: {0} takes the picture's file
                    // id and {1} the overlay's.
                    return "<img src=\"" + string.Format(PathToEditPictureGenerator, field.EditPictureDocument.FileReferenceID, overlay != null ? overlay.FileReference.FileReferenceID.ToString() : "") + "\" />";
                }
                if (ac.AttributeType.DataType == AttributeDataTypes.adtEntity || ac.AttributeType.DataType == AttributeDataTypes.adtEntityList)
                {
                    StringBuilder files = new StringBuilder();
                    foreach (Attribute a in ac.Attributes.Where(a => a.FileReference != null))
                    {
                        // The file id is appended directly, e.g. "files/" and 42 give "files/42".
                        // Photo and signature modes show the file as an image; other modes show a
                        // link named by the file.
                        string link = PathToFileReference + a.FileReference.FileReferenceID;
                        if (mode == FormFieldConfigSelectMode.emPhoto || mode == FormFieldConfigSelectMode.emSignature)
                            files.Append("<img src=\"").Append(link).Append("\" /> ");
                        else
                            files.Append("<a href=\"").Append(link).Append("\">").Append(Encode(a.FileReference.FileName)).Append("</a> ");
                    }
                    return files.ToString();
                }
                if (mode == FormFieldConfigSelectMode.smRadio || mode == FormFieldConfigSelectMode.smMultiSelect || mode == FormFieldConfigSelectMode.smTristate)
                {
                    // Choice modes show the selected input texts, not the stored attribute: items
                    // A selected, B not and C selected give "A, C".
                    return Encode(string.Join(", ", field.ConfigObject.InputList.Where(i => i.IsSelected).Select(i => i.Default)));
                }
                // Attributes without a value are skipped; if none has a value, the result is an
                // empty string.
                return Encode(string.Join(", ", ac.Attributes.Where(a => a.HasValue).Select(a => a.ValueAsString)));
            }

            private static string Encode(string text)
            {
                // Null becomes the empty string, so missing captions and names render as nothing.
                return WebUtility.HtmlEncode(text ?? "");
            }
        }
    }
}
