using System.Collections.Generic;
using System.Linq;
using ElneRel.SmartDispo.BusinessObjects;
using ElneRel.SmartDispo.DBLogic;

namespace WPF_Smart
{
    /// <summary>
    /// Forms: the form selected in the form list and the copy being edited.
    /// </summary>
    public partial class Model
    {
        public Form SelectedForm
        {
            get { return DataModel.Instance.SelectedForm; }
            set
            {
                DataModel.Instance.SelectedForm = value;
                OnPropertyChanged(nameof(SelectedForm));
            }
        }

        private Form _editForm;

        /// <summary>
        /// The copy of a form in the form editor; null while none is edited.
        /// </summary>
        public Form EditForm
        {
            get { return _editForm; }
            set
            {
                _editForm = value;
                OnPropertyChanged(nameof(EditForm));
            }
        }

        /// <summary>
        /// The anonymous attribute types of an entity type: those the form fields keep their
        /// values in.
        /// </summary>
        public List<AttributeType> GetAnonymAttributeTypes(EntityTypes type)
        {
            return DataModel.Instance.GetAttributeTypes(type).Where(a => a.IsAnonym).ToList();
        }
    }
}
