/*
 * Links a service type to a form, with an IsDefault flag, as one row of the servicetype_forms
 * table. Unlike the entity classes it derives from NotifyBase, so it declares no Clone or entity
 * overrides, and its copy constructor copies just the four fields. ServiceType and Form are looked
 * up through Common.DatabaseHelper from the stored IDs on each read. Setting Form stores only that
 * form's ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace ElneRel.SmartDispo.BusinessObjects
{
    [DataContract()]
    public class ServiceType_Forms : NotifyBase
    {
        public static string TableName = "servicetype_forms";
        /// <summary>
        /// Just the four fields declared here, with none of the audit columns the entity tables
        /// list.
        /// </summary>
        public static List<string> Columns = new List<string>() { "ServiceType_FormsID", "ServiceTypeID", "FormID", "IsDefault" };
        public static string PrimaryKey = "ServiceType_FormsID";

        long _serviceType_FormsID;
        long _serviceTypeID;
        long _formID;
        bool _isDefault;

        public ServiceType_Forms()
        {
        }

        public ServiceType_Forms(ServiceType_Forms f)
        {
            _serviceType_FormsID = f._serviceType_FormsID;
            _serviceTypeID = f._serviceTypeID;
            _formID = f._formID;
            _isDefault = f._isDefault;
        }

        public override int GetHashCode()
        {
            return _serviceType_FormsID.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ServiceType_Forms))
                return false;

            return Equals((ServiceType_Forms)obj);
        }

        public bool Equals(ServiceType_Forms other)
        {

            // A link with ID 0 or below is compared with == instead of by ID, so two new links
            // with the same service type and form still count as different.
            if (_serviceType_FormsID <= 0)
                return this == other;

            return _serviceType_FormsID == other._serviceType_FormsID;
        }

        [DataMember]
        public long ServiceType_FormsID
        {
            get { return _serviceType_FormsID; }
            set
            {
                _serviceType_FormsID = value;
                OnPropertyChanged("ServiceType_FormsID");
            }
        }

        [DataMember]
        public long ServiceTypeID
        {
            get { return _serviceTypeID; }
            set
            {
                _serviceTypeID = value;
                OnPropertyChanged("ServiceTypeID");
                // ServiceType is derived from this ID, so it is announced as well.
                OnPropertyChanged("ServiceType");
            }
        }

        [DataMember]
        public long FormID
        {
            get { return _formID; }
            set
            {
                _formID = value;
                OnPropertyChanged("FormID");
            }
        }

        [DataMember]
        public bool IsDefault
        {
            get { return _isDefault; }
            set { _isDefault = value; OnPropertyChanged("IsDefault"); }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public ServiceType ServiceType
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etServiceType, ServiceTypeID) as ServiceType;

                return null;
            }
        }

        [IgnoreDataMember]
        [XmlIgnore]
        public Form Form
        {
            get
            {
                if (Common.DatabaseHelper != null)
                    return Common.DatabaseHelper.GetEntity(EntityTypes.etForm, FormID) as Form;

                return null;
            }
            set
            {
                // A null or unsaved form is ignored and the current FormID stays; e.g. a form with
                // FormID 0 leaves an existing link to form 12 untouched.
                if (value == null || value.FormID <= 0)
                {
                    return;
                }

                // Goes through the FormID setter, which raises the FormID notification.
                FormID = value.FormID;
            }
        }
    }
}
