/*
 * Holds any object in a Data dependency property on a Freezable, so XAML bindings can set and read
 * it; Data starts as null.
 */
using System.Windows;

namespace WPF_Smart.Service
{
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this factory to clone the object; it returns an empty proxy.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return (object)GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(BindingProxy), new UIPropertyMetadata(null));
    }
}
