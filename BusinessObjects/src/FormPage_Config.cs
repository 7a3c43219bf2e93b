/*
 * Holds a form page's localized caption and text and converts them to and from an XML string with
 * the root FormPageConfig. The constructor parses the given string first and subscribes to the two
 * LocalizedString objects only afterwards, so loading raises no Caption or Text notifications from
 * this object. Later edits to either string are forwarded as a change of Caption or Text.
 * SaveConfig writes each language entry as an attribute, and LoadConfig reads those attributes
 * back into the same dictionaries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Xml;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// Page-level settings: only the localized caption and text are kept. They are read from and
    /// written to XML in the same format as the field config.
    /// </summary>
    public class FormPage_Config : NotifyBase
    {
        /// <summary>
        /// Both objects are created here and never replaced, because LoadConfig only clears and
        /// refills their Strings, so the constructor's subscriptions stay attached for the object's
        /// lifetime.
        /// </summary>
        LocalizedString _caption = new LocalizedString();
        LocalizedString _text = new LocalizedString();

        public FormPage_Config(string config)
        {
            LoadConfig(config);
            _caption.PropertyChanged += _caption_PropertyChanged;
            _text.PropertyChanged += _text_PropertyChanged;
        }

        private void _caption_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Caption");
        }

        private void _text_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("Text");
        }
        public LocalizedString Caption
        {
            get { return _caption; }
        }
        public LocalizedString Text
        {
            get { return _text; }
        }

        /// <summary>
        /// Only Caption and Text are read. Every other element is skipped, and a parse error ends
        /// loading silently with whatever was read so far.
        /// </summary>
        private void LoadConfig(string config)
        {
            // Null, empty or whitespace-only input leaves both strings empty.
            if (string.IsNullOrWhiteSpace(config))
                return;

            MemoryStream memStream = null;
            XmlReader reader = null;
            try
            {
                memStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(config));

                reader = XmlReader.Create(memStream);

                // Elements before the root are skipped. If the root is missing, the reader ends at
                // EOF and nothing is read.
                reader.ReadToFollowing("FormPageConfig");

                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Caption")
                        {
                            // Clearing first means the loaded languages replace the current set
                            // instead of merging with it. A second Caption element later in the
                            // document would overwrite the first.
                            _caption.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                // Each attribute name becomes a language key and its value the
                                // text for that language.
                                reader.MoveToAttribute(i);
                                string key = reader.Name;
                                string val = reader.GetAttribute(i);
                                _caption.Strings[key] = val;
                            }
                            // The element's content is not read. The loop visits any child nodes
                            // and skips them unless they are named Caption or Text.
                            reader.Read();
                        }
                        else if (reader.Name == "Text")
                        {
                            _text.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string key = reader.Name;
                                string val = reader.GetAttribute(i);
                                _text.Strings[key] = val;
                            }
                            reader.Read();
                        }
                        else
                        {
                            // Any other element, including the FormPageConfig root itself, is
                            // stepped past one node at a time.
                            reader.Read();
                        }

                    }
                    else
                    {
                        reader.Read();
                    }
                }


                return;

            }
            catch (Exception)
            {
                // Malformed XML throws during reading. Strings that were already filled keep their
                // values.
                return;
            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (memStream != null) memStream.Dispose();
            }
        }

        /// <summary>
        /// Any exception leaves the result as an empty string instead of partial XML.
        /// </summary>
        public string SaveConfig()
        {
            string result = "";
            MemoryStream memStream = null;
            XmlWriter writer = null;
            try
            {
                memStream = new MemoryStream();
                writer = XmlWriter.Create(memStream, new XmlWriterSettings() { Encoding = System.Text.Encoding.UTF8 });

                // The XML declaration is written by hand as a processing instruction.
                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");

                writer.WriteStartElement("FormPageConfig");

                writer.WriteStartElement("Caption");
                // Language keys such as "de" and "en" become attributes de="..." en="...". A key
                // that is not a valid XML name makes the writer throw, and the method then returns
                // an empty string.
                foreach (KeyValuePair<string, string> pair in _caption.Strings)
                {
                    writer.WriteAttributeString(pair.Key, pair.Value);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Text");
                foreach (KeyValuePair<string, string> pair in _text.Strings)
                {
                    writer.WriteAttributeString(pair.Key, pair.Value);
                }
                writer.WriteEndElement();

                writer.WriteEndElement(); //FormPageConfig

                writer.WriteEndDocument();
                writer.Flush();

                // The buffer is read back from position 0 after Flush, while the writer still
                // keeps the stream open.
                memStream.Position = 0;
                byte[] bytes = new byte[memStream.Length];
                memStream.Read(bytes, 0, (int)memStream.Length);

                // A byte order mark written by the writer is kept as U+FEFF at the start of the
                // returned string.
                result = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);

            }
            catch (Exception)
            {
            }
            finally
            {
                // Disposing the writer also closes the stream, which is why this happens only
                // after the bytes were copied.
                if (writer != null) writer.Dispose();
                if (memStream != null) memStream.Dispose();
            }

            return result;
        }
    }
}
