using System.Linq;
using ElneRel.SmartDispo.DBLogic;
using WWS.Common;

namespace WPF_Smart
{
    /// <summary>
    /// The class provides a basic view model.
    /// 
    /// The class is the basis for all PropertyNotifyBase derived view models.
    /// Classes implementing a view model can derive from this class in order to use some class structure.
    /// The view models are common
    /// for all views in the system (WPF, MagMaxX).
    /// Class provides access to thw view model reller objects like model, configuration and so one, as wall
    /// communication with other elements out of the ViewModels.
    /// </summary>
    public abstract class ViewModelBase : PropertyNotifyBase
    {
        /// <summary>
        /// get the model.
        /// </summary>
        public Model AppModel
        {
            get
            {
                return Model.Instance;
            }
        }

        /// <summary>
        /// get the static configuration, controlled by config file.
        /// </summary>
        public Config Config
        {
            get
            {
                return Model.Instance.Config;
            }
        }

        /// <summary>
        /// get the user configuration.
        /// </summary>
        public UserConfig UserConfig
        {
            get
            {
                return Model.Instance.UserConfig;
            }
        }

        /// <summary>
        /// get the application controller.
        /// </summary>
        public AppController  AppController
        {
            get
            {
                return Model.Instance.Controller;
            }
        }

        /// <summary>
        /// get the application settings - backed by application settings in .settings file.
        /// </summary>
        public AppSettings Settings
        {
            get
            {
                return Model.Instance.Settings;
            }
        }

        /// <summary>
        /// The event uses explicit accessors over this field so RaiseCloseDialog can test and
        /// invoke the delegate directly.
        /// </summary>
        private CloseDialogHandler _closeDialogHandler;

        /// <summary>
        /// Get a localized string from the localization dictionary handled by the model.
        /// </summary>
        /// <param name="key">Name of the string to get.</param>
        /// <returns>requested localized string, or the name in case of the lookup failed.</returns>
        public string GetSR(string key)
        {
            // Lookups that fail return the key itself rather than null.
            return Model.GetSR(key);
        }

        /// <summary>
        /// Get the data model from the lib -> easy access to dataset tables.
        /// </summary>
        public DataModel DataModel
        {
            get
            {
                return DataModel.Instance;
            }
        }

        /// <summary>
        /// easy access to the WWS client.
        /// </summary>
        public CachedClient Client
        {
            get
            {
                return DataModel.Instance.Client;
            }
        }

        /// <summary>
        /// a view needs to register a handler to be able to close on a view model request.
        /// </summary>
        public event CloseDialogHandler CloseDialogHandler
        {
            add
            {
                _closeDialogHandler += value;
            }

            remove
            {
                _closeDialogHandler -= value;
            }
        }

        /// <summary>
        /// the view model can call the registered views close handler.
        /// </summary>
        /// <param name="dialogResult">Values to return as DialogResult.</param>
        protected void RaiseCloseDialog(bool dialogResult)
        {
            // Nothing happens when no view has registered, so a view model can ask to close
            // without a view attached.
            if (_closeDialogHandler != null)
            {
                // The handler is called through the dispatcher helper, so view code runs through
                // the dispatcher even when the request comes from another thread.
                Helper.callDispatcherDelegate(_closeDialogHandler, this, dialogResult);
            }
        }
    }
}
