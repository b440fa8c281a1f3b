/*
 * Fixes the output values by passing Visibility.Collapsed and then Visibility.Visible to the
 * generic BooleanConverter base.
 */
using System.Windows;

namespace ZALREBEX.Converters
{
    public sealed class InverseBooleanToVisibilityConverter : BooleanConverter<Visibility>
    {
        public InverseBooleanToVisibilityConverter() : 
            base(Visibility.Collapsed, Visibility.Visible) {}
    }
}
