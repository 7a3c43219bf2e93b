/*
 * Markup extension that supplies every value of an enum type as a binding source, such as a list
 * of choices in XAML. EnumType can be set through the constructor or the property, and it must be
 * an enum or a nullable enum. ProvideValue returns Enum.GetValues for a plain enum; for a nullable
 * enum it returns an array with one extra leading element.
 */
using System;
using System.Windows.Markup;

namespace WPF_Smart
{ 
    public class EnumBindingSourceExtension : MarkupExtension
    {
        public EnumBindingSourceExtension() { }

        public EnumBindingSourceExtension(Type enumType)
        {
            EnumType = enumType; 
        }

        public Type EnumType
        {
            get { return _enumType; }
            set
            {
                if (value != _enumType)
                {
                    if (null != value)
                    {
                        var enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    _enumType = value;
                }
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == _enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            var actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
            var enumValues = Enum.GetValues(actualEnumType);

            if (actualEnumType == _enumType)
                return enumValues;

            // For Nullable<T> the array is one element longer and the values are copied starting
            // at index 1, so index 0 holds the enum's default value; an enum with three values
            // gives four elements.
            var tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }

        private Type _enumType = null;
    }
}
