/*
 * These are two WPF value converters. PercentConverter shows a number at 80 percent and maps it
 * back by dividing by 0.8. NegateBooleanConverter inverts a bool in both directions.
 */
using System;
using System.Windows.Data;

namespace GetRackInfoFinal
{
    public class PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return 0;
            string stringValue = value.ToString();
            double symbol;
            int doubleValue = 0;
            try
            {
                // Parsing uses the current culture. If it throws, the catch retries with dots
                // turned into commas, so "12.5" still reads under a comma-decimal culture.
                // Convert.ToInt32 then rounds, with halves going to the even number: 12.5 becomes
                // 12.
                symbol = System.Convert.ToDouble(stringValue);
                doubleValue = System.Convert.ToInt32(symbol);
            }
            catch
            {
                stringValue = stringValue.Replace(".", ",");
                symbol = System.Convert.ToDouble(stringValue);
                doubleValue = System.Convert.ToInt32(symbol);
            }

            // The cast truncates. 50 gives 40, and 12 gives 9.6, which is cut to 9.
            int intValue = (int)(doubleValue * 0.8);

            return intValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is parsed as an invariant integer, and the quotient is truncated: 40 gives
            // 50. Text that is not an integer makes int.Parse throw.
            int intValue = (int)(int.Parse(value.ToString(), System.Globalization.CultureInfo.InvariantCulture) / 0.8);
            return intValue;
        }
    }
    public class NegateBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed bool; null or any other type throws on the cast.
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
