/*
 * One filter entry that can be switched on and off, wrapping a business enumeration value and
 * raising change notifications so bound controls update.
 */
using WWS.Common;

namespace OBMENO.SMART.Dispo
{
    public class FunctionFilterItem : PropertyNotifyBase
    {
        #region Filter
        bool _IsSet;
        public bool IsSet
        {
            get { return _IsSet; }
            set
            {
                _IsSet = value;
                OnPropertyChanged("IsSet");
            }
        }

        ElneRel.SmartDispo.BusinessObjects.Enumerations _Enumeration;
        public ElneRel.SmartDispo.BusinessObjects.Enumerations Enumeration
        {
            get { return _Enumeration; }
            set
            {
                _Enumeration = value;
                OnPropertyChanged("Enumeration");
                // Caption is derived from Enumeration, so its binding must be told to refresh here
                // too.
                OnPropertyChanged("Caption");
            }
        }
        #endregion
        #region Caption
        public string Caption
        {
            // Null when no enumeration is assigned.
            get { return Enumeration?.Caption; }
        }
        #endregion
    }
}
