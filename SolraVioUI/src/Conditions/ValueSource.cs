/*
 * Element holding one bindable Value; as a logical child of a condition it inherits its
 * DataContext, and ConditionBase re-evaluates whenever Value changes.
 */
using System.Windows;

namespace SolraVio.UI.Conditions
{
    public class ValueSource : FrameworkElement
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty
            .Register("Value", typeof(object), typeof(ValueSource), new UIPropertyMetadata(null));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
