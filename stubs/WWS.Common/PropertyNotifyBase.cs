// Stand-in for the WWS.Common library (PropertyNotifyBase), written from the client's calls.
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace WWS.Common
{
    /// <summary>
    /// Base of the client's view models and data items. It is a DependencyObject, so subclasses
    /// can keep dependency properties (GetValue/SetValue) and use the Dispatcher of the thread
    /// that created them.
    /// </summary>
    public class PropertyNotifyBase : DependencyObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged. With directInvoke the handlers run at once on the calling
        /// thread; otherwise they run on the object's dispatcher thread, queued when the call
        /// comes from another thread.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null, bool directInvoke = false)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler == null)
                return;

            PropertyChangedEventArgs args = new PropertyChangedEventArgs(propertyName);
            if (directInvoke || Dispatcher.CheckAccess() || Dispatcher.HasShutdownStarted)
                handler(this, args);
            else
                Dispatcher.BeginInvoke(handler, this, args);
        }
    }
}
