// Stand-in for the WmgCommonLib library (WmgCommonLib.ExtensionMethods), written from the
// client's calls.
using System.Windows;
using System.Windows.Data;

namespace WmgCommonLib.ExtensionMethods
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Binds a property of any DependencyObject (not only of a FrameworkElement), e.g. the
        /// Source of a CollectionViewSource.
        /// </summary>
        public static BindingExpressionBase SetBinding(this DependencyObject target, DependencyProperty property, BindingBase binding)
        {
            return BindingOperations.SetBinding(target, property, binding);
        }

        /// <summary>
        /// ToString() of the value, or null for null.
        /// </summary>
        public static string ToStringOrNull(this object value)
        {
            return value?.ToString();
        }
    }
}
