/*
 * Holds one postal address as a data-contract object whose property setters raise change
 * notifications through the NotifyBase base class. Static members give a table name, a column list
 * and a primary key name. Reflection helpers read and write properties by name. Identity rests on
 * AddressID: a positive ID decides equality and the hash code, while an ID of zero or below falls
 * back to reference identity.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using System.Data.Common;
using System.Data;
using ElneRel.SmartDispo.BusinessObjects;
using System.Data.Odbc;
using System.Runtime.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    /// <summary>
    /// The data-contract serializer writes only the members marked DataMember, so the private
    /// fields are serialized through their properties.
    /// </summary>
    [DataContract]
    public class Address : NotifyBase
    {
        private long _addressID;
        private string _company;
        private string _title;
        private string _salutation;
        private string _firstname;
        private string _lastname;
        private string _street;
        private string _zip;
        private string _city;
        private string _country;
        private string _comment;

        /// <summary>
        /// These statics are writable and shared, so a change to any of them affects every user of
        /// Address in the process.
        /// </summary>
        public static string TableName = "address";
        public static List<string> Columns = new List<string>() { "AddressID", "Company", "Title", "Salutation", "FirstName", "LastName", "Street", "Zip", "City", "Country", "Comment" };
        public static string PrimaryKey = "AddressID";

        public Address()
        {

        }

        /// <summary>
        /// Copies each field directly and skips the setters, so no PropertyChanged event fires
        /// while the copy is built; passing null throws a NullReferenceException.
        /// </summary>
        public Address(Address a)
        {
            this._addressID = a._addressID;
            this._company = a._company;
            this._title = a._title;
            this._salutation = a._salutation;
            this._firstname = a._firstname;
            this._lastname = a._lastname;
            this._street = a._street;
            this._zip = a._zip;
            this._city = a._city;
            this._country = a._country;
            this._comment = a._comment;
        }

        /// <summary>
        /// The hash depends only on AddressID, which agrees with Equals because equal instances
        /// always share an ID; changing AddressID while the object is in a hashed collection leaves
        /// it in the wrong bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return this._addressID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // The is test also fails for null, so Equals(null) returns false.
            if (!(obj is Address))
            {
                return false;
            }

            return this.Equals((Address)obj);
        }

        public bool Equals(Address other)
        {
            // For example, two instances with AddressID 5 are equal even if City differs, while
            // two with AddressID 0 are equal only when they are the same object.
            if (this._addressID > 0)
            {
                return other != null && this._addressID == other._addressID;
            }
            else
            {
                return object.ReferenceEquals(this, other);
            }
        }

        public Type GetFieldType(string field)
        {
            // GetProperty matches only public properties with exact case, so an unknown or
            // differently cased name gives null.
            PropertyInfo pi = this.GetType().GetProperty(field);
            if (pi != null)
            {
                return pi.PropertyType;
            }

            return null;
        }

        public object GetFieldValue(string field)
        {
            PropertyInfo pi = this.GetType().GetProperty(field);
            if (pi != null)
            {
                return pi.GetValue(this);
            }

            return null;
        }

        public void SetFieldValue(string field, object value)
        {
            // Writing through the property setter raises PropertyChanged; an unknown name is
            // ignored, and a value of the wrong type makes SetValue throw.
            PropertyInfo pi = this.GetType().GetProperty(field);
            if (pi != null)
            {
                pi.SetValue(this, value);
            }
        }

        [DataMember]
        public long AddressID
        {
            get { return _addressID; }
            set
            {
                // The value is stored before the notification, so listeners that read AddressID
                // see the new ID.
                _addressID = value;
                OnPropertyChanged("AddressID");
            }
        }

        [DataMember]
        public string Company
        {
            get { return _company; }
            set
            {
                _company = value;
                OnPropertyChanged("Company");
            }
        }

        [DataMember]
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        [DataMember]
        public string Salutation
        {
            get { return _salutation; }
            set
            {
                _salutation = value;
                OnPropertyChanged("Salutation");
            }
        }

        [DataMember]
        public string Firstname
        {
            get { return _firstname; }
            set
            {
                _firstname = value;
                OnPropertyChanged("Firstname");
            }
        }

        [DataMember]
        public string Lastname
        {
            get { return _lastname; }
            set
            {
                _lastname = value;
                OnPropertyChanged("Lastname");
            }
        }

        [DataMember]
        public string Street
        {
            get { return _street; }
            set
            {
                _street = value;
                OnPropertyChanged("Street");
            }
        }

        [DataMember]
        public string Zip
        {
            get { return _zip; }
            set
            {
                _zip = value;
                OnPropertyChanged("Zip");
            }
        }

        [DataMember]
        public string City
        {
            get { return _city; }
            set
            {
                _city = value;
                OnPropertyChanged("City");
            }
        }

        [DataMember]
        public string Country
        {
            get { return _country; }
            set
            {
                _country = value;
                OnPropertyChanged("Country");
            }
        }

        [DataMember]
        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

    }
}
