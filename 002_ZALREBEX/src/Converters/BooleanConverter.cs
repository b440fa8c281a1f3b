using System;
using System.Globalization;
using System.Windows.Data;

namespace ZALREBEX.Converters
{
    /// <summary>
    /// Convierte un bool en uno de dos valores de tipo T, y de vuelta.
    /// </summary>
    public class BooleanConverter<T> : IValueConverter
    {
        public T True { get; set; }
        public T False { get; set; }

        public BooleanConverter(T trueValue, T falseValue)
        {
            True = trueValue;
            False = falseValue;
        }

        public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool Valor && Valor ? True : False;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T Valor && Equals(Valor, True);
        }
    }
}
