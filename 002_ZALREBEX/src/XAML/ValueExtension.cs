/*
 * Markup extension that gives a dependency property a fixed value, or DesignValue when shown in a
 * designer, converted to the property's type when needed.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace ZALREBEX.XAML
{
    public class ValueExtension : MarkupExtension
    {
        public ValueExtension() { }
        public ValueExtension(object value)
        {
            Value = value;
        }

        [ConstructorArgument("value")]
        public object Value { get; set; } = DependencyProperty.UnsetValue;

        public object DesignValue { get; set; } = DependencyProperty.UnsetValue;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var target = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));
            var property = target.TargetProperty as DependencyProperty;
            var targetobj = target.TargetObject as DependencyObject;
            // When the target is not yet a dependency property on a DependencyObject, as inside a
            // template, returning the extension itself defers evaluation until it is applied to a
            // real target.
            if (targetobj == null || property == null)
                return this;
            object value = (DesignerProperties.GetIsInDesignMode(targetobj) && DesignValue != DependencyProperty.UnsetValue) ? DesignValue : Value;
            if (value == DependencyProperty.UnsetValue || value == null)
                return value;
            // A nested markup extension is resolved and its result returned. A value of any other
            // type goes through the property type's TypeConverter, so the string "Red" becomes a
            // Brush for a Background property.
            if (value is MarkupExtension)
                return ((MarkupExtension)value).ProvideValue(serviceProvider);
            //if property type can accept the value directly, return it
            if (property.PropertyType.IsInstanceOfType(value))
                return value;
            //else try to convert it before returning
            return TypeDescriptor.GetConverter(property.PropertyType).ConvertFrom(value);
        }
    }
}
