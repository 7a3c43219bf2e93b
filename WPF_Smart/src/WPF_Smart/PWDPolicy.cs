/*
 * Holds the application-wide password rules (minimum length and which character classes are
 * required or allowed), checks candidate passwords against them and builds a readable description
 * from application resources. One lazily created instance is reached through singleton. Each
 * setter acts only on a real change: it stores the value, writes it to Model.Instance's
 * configuration under a PWD key and raises PropertyChanged so bound WPF controls refresh.
 * UpdateValues reads the stored values back through those same setters, and WriteValues writes all
 * of them out at once. isValid and getDescription both read the current fields, so they reflect
 * whatever was last set or loaded.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;

namespace WPF_Smart
{
    public class PWDPolicy : INotifyPropertyChanged
    {

        #region Singleton

        static PWDPolicy _singleton;

        public static PWDPolicy singleton
        {
            get
            {
                // The constructor is private, so this getter is the only way to obtain an
                // instance; it carries constructor defaults until UpdateValues or a setter changes
                // them.
                if (_singleton == null)
                {
                    _singleton = new PWDPolicy();
                }
                return _singleton;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Backing fields are assigned directly in the constructor, so setting the defaults neither
        /// writes configuration nor raises events.
        /// </summary>
        int _minLength;
        bool _forceUpperAndLowerCase;
        bool _forceChar;
        bool _forceNumber;
        bool _forceSpecial;
        bool _allowSpace;

        /// <summary>
        /// Mindestlänge des Passwortes
        /// </summary>
        public int minLength
        {
            get
            {
                return _minLength;
            }

            set
            {
                if (_minLength != value)
                {
                    _minLength = value;
                    // Because UpdateValues assigns through this setter, loading a stored value
                    // that differs from the field writes it straight back. Example: stored "8"
                    // with the field at 6 sets minLength to 8 and calls
                    // SetConfiguration("PWDLength", "8") again.
                    Model.Instance.SetConfiguration("PWDLength", value.ToString());
                    NotifyPropertyChanged("minLength");
                }
            }
        }

        /// <summary>
        /// Schaltet Enforce Change UpperAndLower für Passwort einstellungen um
        /// </summary>
        public bool forceUpperAndLowerCase
        {
            get
            {
                return _forceUpperAndLowerCase;
            }

            set
            {
                if (_forceUpperAndLowerCase != value)
                {
                    _forceUpperAndLowerCase = value;
                    // Booleans are stored as "1" or "0", the same encoding UpdateValues compares
                    // against.
                    Model.Instance.SetConfiguration("PWDLowerAndUpper", value ? "1" : "0");
                    NotifyPropertyChanged("forceUpperAndLowerCase");
                }
            }
        }

        /// <summary>
        /// Schaltet forceChar für Passwort einstellungen um
        /// </summary>
        public bool forceChar
        {
            get
            {
                return _forceChar;
            }

            set
            {
                if (_forceChar != value)
                {
                    _forceChar = value;
                    Model.Instance.SetConfiguration("PWDCharacter", value ? "1" : "0");
                    NotifyPropertyChanged("forceChar");
                }
            }
        }

        /// <summary>
        /// Schaltet forceNumber für Passwort einstellungen um
        /// </summary>
        public bool forceNumber
        {
            get
            {
                return _forceNumber;
            }

            set
            {
                if (_forceNumber != value)
                {
                    _forceNumber = value;
                    Model.Instance.SetConfiguration("PWDNumber", value ? "1" : "0");
                    NotifyPropertyChanged("forceNumber");
                }
            }
        }

        /// <summary>
        /// Schaltet Force Special für Passwort einstellungen um
        /// </summary>
        public bool forceSpecial
        {
            get
            {
                return _forceSpecial;
            }

            set
            {
                if (_forceSpecial != value)
                {
                    _forceSpecial = value;
                    Model.Instance.SetConfiguration("PWDSpecial", value ? "1" : "0");
                    NotifyPropertyChanged("forceSpecial");
                }
            }
        }

        /// <summary>
        /// Schaltet Force Space für Passwort einstellungen um
        /// </summary>
        public bool allowSpace
        {
            get
            {
                return _allowSpace;
            }

            set
            {
                if(_allowSpace != value)
                {
                    _allowSpace = value;
                    Model.Instance.SetConfiguration("PWDSpace", value ? "1" : "0");
                    NotifyPropertyChanged("allowSpace");
                }
            }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        private PWDPolicy()
        {
            // Defaults are a length of 6 with mixed case required, no other class required and
            // spaces rejected.
            _minLength = 6;

            _forceUpperAndLowerCase = true;
            _forceChar = false;
            _forceNumber = false;
            _forceSpecial = false;
            _allowSpace = false;
        }

        /// <summary>
        /// Updated Werte aus der Datenbank
        /// </summary>
        internal void UpdateValues()
        {
            // The 6 is never used as a fallback, because TryParse overwrites l. On a parse
            // failure, such as "abc", minLength simply keeps its current value.
            int l = 6;

            string value = Model.Instance.GetConfiguration("PWDLength");
            // A null result means the key is absent, and the property is left unchanged; the same
            // pattern repeats for each key below.
            if(value!=null)
            {
                if(int.TryParse(value, out l))
                {
                    minLength = l;
                }
            }

            value = Model.Instance.GetConfiguration("PWDLowerAndUpper");
            if (value != null)
            {
                // Only the exact string "1" counts as true. Any other non-null value, such as
                // "true" or "", turns the rule off.
                if (value.CompareTo("1") == 0)
                {
                    forceUpperAndLowerCase = true;
                }
                else
                {
                    forceUpperAndLowerCase = false;
                }
            }

            value = Model.Instance.GetConfiguration("PWDCharacter");
            if (value != null)
            {
                if (value.CompareTo("1") == 0)
                {
                    forceChar = true;
                }
                else
                {
                    forceChar = false;
                }
            }

            value = Model.Instance.GetConfiguration("PWDNumber");
            if (value != null)
            {
                if (value.CompareTo("1") == 0)
                {
                    forceNumber = true;
                }
                else
                {
                    forceNumber = false;
                }
            }

            value = Model.Instance.GetConfiguration("PWDSpecial");
            if (value != null)
            {
                if (value.CompareTo("1") == 0)
                {
                    forceSpecial = true;
                }
                else
                {
                    forceSpecial = false;
                }
            }

            value = Model.Instance.GetConfiguration("PWDSpace");
            if (value != null)
            {
                if (value.CompareTo("1") == 0)
                {
                    allowSpace = true;
                }
                else
                {
                    allowSpace = false;
                }
            }
        }

        /// <summary>
        /// Schreibt die Werte in die Datenbank
        /// </summary>
        internal void WriteValues()
        {
            // Every key is written unconditionally, even when its value has not changed since
            // loading.
            Model.Instance.SetConfiguration("PWDLength" ,minLength.ToString());
            Model.Instance.SetConfiguration("PWDCharacter", forceChar ? "1" : "0");
            Model.Instance.SetConfiguration("PWDLowerAndUpper", forceUpperAndLowerCase ? "1" : "0");
            Model.Instance.SetConfiguration("PWDNumber", forceNumber ? "1" : "0");
            Model.Instance.SetConfiguration("PWDSpecial", forceSpecial ? "1" : "0");
            Model.Instance.SetConfiguration("PWDSpace", allowSpace ? "1" : "0");
        }
        #endregion

        #region Implementation of PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;
        public  void NotifyPropertyChanged(string propName)
        {
            // With no subscribers the event is null, and the notification is skipped.
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        #region Check
        /// <summary>
        /// Überprüft, ob das Passwort die Sicherheitsrichtlinien erfüllt
        /// </summary>
        /// <param name="pwd"></param>
        /// <returns></returns>
        public bool isValid(string pwd)
        {
            // Hartes Kriterium: Passwort mindestens so lang wie Minimalistenlänge (Eigenschaft)
            if (pwd.Length < minLength)
            {
                // The length check runs before any character is inspected, so a short password
                // fails whatever it contains. pwd must not be null, because its Length is read
                // first.
                return false;
            }
            // Weitere Kriterien sind in Liste gespeichert.
            bool characters = false;
            bool lower = false;
            bool upper = false;
            bool numbers = false;
            bool specials = false;
            // The uppercase and lowercase lists include accented vowels, and the lowercase list
            // also includes ß. A character found in none of the lists, such as a tab or ñ, makes
            // the password invalid whatever the settings.
            string CHARACTERLIST = "ABCDEFGHIJKLMNOPQRSTUVWXYZÁÀÂÄÉÈÊÍÌÎÓÒÔÖÚÙÛÜ";
            string characterlist = "abcdefghijklmnopqrstuvwxyzáàâäéèêíìîóòôöúùûüß";
            string NUMBERLIST = "0123456789";
            string SPECIALLIST = "!§$%&/\\\"()=[]{}?.,;:-_#+*~<>|@^°µ€²³´`'";

            // Each character sets the flag of the first list that contains it, and the loop
            // returns false at once on a rejected character. Example with defaults and "Abc123": A
            // sets upper, b and c set lower, the digits set numbers, and the later checks pass.
            foreach (char ch in pwd)
            {
                // Prüfe ob Charakter in einem der Listen enthalten ist

                if (CHARACTERLIST.IndexOf(ch) >= 0)
                {
                    characters = true;
                    upper = true;
                }
                else if (characterlist.IndexOf(ch) >= 0)
                {
                    characters = true;
                    lower = true;
                }
                else if (NUMBERLIST.IndexOf(ch) >= 0)
                {
                    numbers = true;
                }
                else if (SPECIALLIST.IndexOf(ch) >= 0)
                {
                    specials = true;
                }
                else if (ch == ' ')
                {
                    // Leerzeichen
                    if (allowSpace == false)
                    {
                        // A space is rejected only when allowSpace is false. When spaces are
                        // allowed, a space sets no flag but still counts toward the length.
                        return false;
                    }
                }
                else
                {
                    // Charakter ist in keinem bekanntem Satz
                    return false;
                }
            }
            // wenn enthaltene Charakter nicht mit den Richtlinien übereinstimmen
            if (forceChar && characters == false)
            {
                return false;
            }
            if (forceUpperAndLowerCase == true)
            {
                // Example with defaults: "password" passes the length check but sets only lower,
                // so it fails here. Because this rule already needs letters, forceChar adds
                // nothing while it is on.
                if (upper == false || lower == false)
                {
                    return false;
                }
            }

            // Digits only count when they appear in NUMBERLIST, which holds ASCII 0 to 9.
            if (forceNumber == true && numbers == false)
            {
                return false;
            }
            if (forceSpecial == true && specials == false)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Beschreibung
        /// <summary>
        /// Gibt die Anforderungen an das Password als Text zurück.
        /// Wird verwendet, um Benutzer den Passwort-Richtlinien zu informieren,
        /// bevor diese ein Passwort vergeben.
        /// </summary>
        /// <returns> String mit Beschreibung </returns>
        public String getDescription()
        {
            // The EmptyPass text stays only when minLength is 0 or negative. A minLength of 1 uses
            // the singular MinLengthOne text, and larger values go into the MinLength format
            // string.
            String desc = (String)Application.Current.FindResource("EmptyPass");

            if (minLength == 1)
                desc = (String)Application.Current.FindResource("MinLengthOne");
            if (minLength > 1)
                desc = String.Format((String)Application.Current.FindResource("MinLength"), minLength);

            // The AllowSpace format receives an empty string when spaces are allowed and otherwise
            // the literal "keine ", whatever language the resource text uses.
            desc += String.Format((String)Application.Current.FindResource("AllowSpace"), allowSpace ? "" : "keine ");

            // The ForceChar text appears only when mixed case is off, because the mixed-case rule
            // already requires letters. This mirrors the checks in isValid.
            if (forceUpperAndLowerCase)
                desc += (String)Application.Current.FindResource("ForceUpperLower");
            else if (forceChar)
                desc += (String)Application.Current.FindResource("ForceChar");

            // The number and special-character texts are appended independently of each other, so
            // the description can mention both rules at once.
            if (forceNumber)
                desc += (String)Application.Current.FindResource("ForceNumber");

            if (forceSpecial)
                desc += (String)Application.Current.FindResource("ForceSpecial");

            return desc;
        } 
        #endregion
    }
}
