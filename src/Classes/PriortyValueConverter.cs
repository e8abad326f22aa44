using System;
using System.Globalization;
using System.Windows.Data;

namespace ReminderInbox.Classes
{
    /// <summary>
    /// Shows an issue's stored Priority as the text the issue page uses for it.
    /// </summary>
    class PriortyValueConverter : IValueConverter
    {
        /// <summary>
        /// 1, 2 and 3 are Low, Medium and High; any other value shows nothing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as int?)
            {
                case 1:
                    return "Low";
                case 2:
                    return "Medium";
                case 3:
                    return "High";
                default:
                    return "";
            }
        }

        /// <summary>
        /// The column is bound OneTime, so nothing is ever converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
