/*
 * Holds a form's caption and text as localized strings and converts them to and from an XML
 * string. In that string a FormConfig root holds a Caption and a Text element, and each attribute
 * on them maps a language key to its translation. The constructor parses the string and then
 * forwards any change reported by either localized string as a change of Caption or Text.
 * SaveConfig produces the string that LoadConfig reads back.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.IO;
using System.ComponentModel;

namespace ElneRel.SmartDispo.BusinessObjects
{
    public class Form_Config : NotifyBase
    {
        private LocalizedString _caption = new LocalizedString();
        private LocalizedString _text = new LocalizedString();

        public Form_Config(string config)
        {
            LoadConfig(config);
            // Handlers are attached only after loading, so changes made while parsing are not
            // forwarded.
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

        public LocalizedString Caption => _caption;
        public LocalizedString Text => _text;

        private void LoadConfig(string config)
        {
            // Null, empty or whitespace input leaves both strings empty.
            if (string.IsNullOrWhiteSpace(config)) return;
            MemoryStream ms = null;
            XmlReader reader = null;
            try
            {
                // A parse error is caught and ignored, which keeps the strings read before it.
                ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(config));

                reader = XmlReader.Create(ms);

                // Without a FormConfig element the reader ends at EOF and nothing loads. After it,
                // Caption and Text are matched at any depth.
                reader.ReadToFollowing("FormConfig");
                while (!reader.EOF)
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        if (reader.Name == "Caption")
                        {
                            // Replaces the whole caption: an attribute named en with value Order
                            // sets Strings["en"] to Order. A second Caption element would replace
                            // the first.
                            _caption.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string lang = reader.Name;
                                string val = reader.GetAttribute(i);
                                _caption.Strings[lang] = val;
                            }
                            // Moves on from the last attribute so the loop continues with the next
                            // node.
                            reader.Read();
                        }
                        else if (reader.Name == "Text")
                        {
                            _text.Strings.Clear();
                            for (int i = 0; i < reader.AttributeCount; i++)
                            {
                                reader.MoveToAttribute(i);
                                string lang = reader.Name;
                                string val = reader.GetAttribute(i);
                                _text.Strings[lang] = val;
                            }
                            reader.Read();
                        }
                        else
                        {
                            reader.Read();
                        }
                    }
                    else
                    {
                        reader.Read();
                    }
                }

            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (reader != null) reader.Dispose();
                if (ms != null) ms.Dispose();
            }
        }

        /// <summary>
        /// Writes both elements even when a string has no entries. Language keys become attribute
        /// names, so a key that is not a valid XML name makes the writer throw, and the method then
        /// returns the empty string.
        /// </summary>
        public string SaveConfig()
        {
            string result = "";
            MemoryStream ms = null;
            XmlWriter writer = null;
            try
            {
                ms = new MemoryStream();

                writer = XmlWriter.Create(ms, new XmlWriterSettings() { Encoding = Encoding.UTF8 });

                writer.WriteProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\"");
                writer.WriteStartElement("FormConfig");

                writer.WriteStartElement("Caption");
                foreach (KeyValuePair<string, string> item in _caption.Strings)
                {
                    writer.WriteAttributeString(item.Key, item.Value);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Text");
                foreach (KeyValuePair<string, string> item in _text.Strings)
                {
                    writer.WriteAttributeString(item.Key, item.Value);
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
                writer.Flush();

                // Rewinds the stream, copies the whole buffer and decodes it as UTF-8.
                ms.Position = 0;
                byte[] resultData = new byte[ms.Length];
                ms.Read(resultData, 0, (int)ms.Length);

                result = Encoding.UTF8.GetString(resultData, 0, resultData.Length);
            }
            catch (Exception ex)
            {

            }
            finally
            {
                if (writer != null) writer.Dispose();
                if (ms != null) ms.Dispose();
            }
            return result;
        }
    }
}
