/*
 * Holds one printer label preset as dependency properties and converts it to and from a single
 * semicolon-separated string. Reading encodedString builds that string from the current values.
 * Assigning it, directly or through the string constructor, splits the text and overwrites the
 * properties. The last field packs BorderBT and FontSize together, joined by a run of zeros, so
 * the setter has to cut them apart again.
 */
using System;
using System.Linq;
using System.Windows;
using WWS.Common;
using System.Windows.Controls;
using System.Globalization;

namespace WPF_Smart
{
    public class PrinterPreDefines : PropertyNotifyBase
    {
        public PrinterPreDefines()
        {
        }
        /// <summary>
        /// Parses the given string through the encodedString setter; a string that does not split
        /// into exactly five fields leaves every property at its registered default.
        /// </summary>
        public PrinterPreDefines(String _encodedString)
        {
            encodedString = _encodedString;
        }

        public static readonly DependencyProperty NameProperty = DependencyProperty.Register(
               "Name", typeof(String), typeof(PrinterPreDefines), new PropertyMetadata((String)""));
        public String Name
        {
            get { return (String)this.GetValue(NameProperty); }
            set
            {
                this.SetValue(NameProperty, value);
            }
        }

        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register(
               "Width", typeof(Double), typeof(PrinterPreDefines), new PropertyMetadata((Double)0));
        public Double Width
        {
            get { return (Double)this.GetValue(WidthProperty); }
            set
            {
                this.SetValue(WidthProperty, value);
            }
        }

        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register(
               "Height", typeof(Double), typeof(PrinterPreDefines), new PropertyMetadata((Double)0));
        public Double Height
        {
            get { return (Double)this.GetValue(HeightProperty); }
            set
            {
                this.SetValue(HeightProperty, value);
            }
        }

        public static readonly DependencyProperty BorderLRProperty = DependencyProperty.Register(
               "BorderLR", typeof(Double), typeof(PrinterPreDefines), new PropertyMetadata((Double)(Double)0));
        public Double BorderLR
        {
            get { return (Double)this.GetValue(BorderLRProperty); }
            set
            {
                this.SetValue(BorderLRProperty, value);
            }
        }

        public static readonly DependencyProperty BorderBTProperty = DependencyProperty.Register(
               "BorderBT", typeof(Double), typeof(PrinterPreDefines), new PropertyMetadata((Double)(Double)0));
        public Double BorderBT
        {
            get { return (Double)this.GetValue(BorderBTProperty); }
            set
            {
                this.SetValue(BorderBTProperty, value);
            }
        }

        /// <summary>
        /// FontSize defaults to 10, the same value the encodedString setter falls back to when the
        /// packed field holds no font size in range.
        /// </summary>
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(
               "FontSize", typeof(Int32), typeof(PrinterPreDefines), new PropertyMetadata((Int32)(Int32)10));
        public Int32 FontSize
        {
            get { return (Int32)this.GetValue(FontSizeProperty); }
            set
            {
                this.SetValue(FontSizeProperty, value);
            }
        }

        public String encodedString
        {
            get
            {
                // Semicolons in Name become commas so the field count stays five; all numbers use
                // invariant culture so the decimal separator is a dot. For BorderBT 2.5 and
                // FontSize 10 the last field is "2.500" + "000000" + "10" = "2.50000000010".
                String name = Name.Replace(";", ",");
                String bt = BorderBT.ToString("F3", CultureInfo.InvariantCulture);
                if (!bt.Contains('.'))
                {
                    bt += ".00";
                }
                bt += "000000" + FontSize;
                return name + ";" + Width.ToString(CultureInfo.InvariantCulture) + ";" + Height.ToString(CultureInfo.InvariantCulture) + ";" + BorderLR.ToString(CultureInfo.InvariantCulture) + ";" + bt;
            }
            set
            {
                // Commas anywhere in the text, the name included, become dots, so values written
                // with a comma decimal separator still parse under invariant culture.
                if (value.IndexOf(',') >= 0)        
                {
                    value = value.Replace(',', '.');
                }
                String[] elements = value.Split(';');
                // Any other field count is ignored and the current values stay unchanged.
                if (elements.Count() != 5)
                    return;
                Name = elements[0];
                Double dback;
                // A failed TryParse sets dback to 0, so an unreadable field yields 0 rather than
                // keeping the old value.
                Double.TryParse(elements[1],NumberStyles.Any, CultureInfo.InvariantCulture, out dback); 
                Width = dback;
                dback = 0;
                Double.TryParse(elements[2], NumberStyles.Any, CultureInfo.InvariantCulture, out dback);
                Height = dback;
                dback = 0;
                Double.TryParse(elements[3], NumberStyles.Any, CultureInfo.InvariantCulture, out dback);
                BorderLR = dback;
                dback = 0;
                String hm = elements[4];
                // Drops the last seven characters, which hold the tail of the zero run and the
                // font size. "2.50000000010" (13 chars) becomes "2.5000", i.e. 2.5; with FontSize
                // 9, "2.5000000009" becomes "2.500". Fields of eight characters or fewer are
                // parsed whole.
                if (hm.Length > 8)
                    hm = hm.Substring(0, hm.Length - 7);
                Double.TryParse(hm, NumberStyles.Any, CultureInfo.InvariantCulture, out dback);
                BorderBT = dback;
                dback = 0;
                FontSize = 10;
                int fontsz;
                // Reads the last three characters as the font size: "010" gives 10, "009" gives 9.
                // Only 5 to 19 is accepted; anything else, or a field without the zero run, keeps
                // the 10 set just above.
                if (elements[4].Length > 7 && elements[4].Contains("000000"))
                {
                    if (Int32.TryParse(elements[4].Substring(elements[4].Length - 3), out fontsz))
                    {
                        if (fontsz > 4 && fontsz < 20)
                            FontSize = fontsz;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Plain data holder for a server name, login and password text; all fields start null.
    /// </summary>
    public class SafeEntry
    {
        public String servername;
        public String login;
        public String encryptedPWD;
        public SafeEntry() { }
    }
}
