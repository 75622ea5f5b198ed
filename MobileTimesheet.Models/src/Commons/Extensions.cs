using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MobileTimesheet.Commons.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Formats a time of day with a DateTime pattern such as "HHmm" or "HH.mm".
        /// </summary>
        public static string ToTimeString(this TimeSpan time, string format) =>
            DateTime.MinValue.Add(time).ToString(format, CultureInfo.InvariantCulture);

        /// <summary>
        /// An enum value's Description, else its name; any other value as text.
        /// </summary>
        public static string GetDescription(this IConvertible value)
        {
            if (value is Enum)
            {
                var field = value.GetType().GetField(value.ToString());
                var attributes = field?.GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attributes?.Length > 0)
                {
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }

            return value.ToString(CultureInfo.InvariantCulture);
        }

        public static DateTimeOffset FirstDayOfMonth(this DateTimeOffset date) =>
            new DateTimeOffset(date.Year, date.Month, 1, 0, 0, 0, date.Offset);

        public static Task DisplayError(this Page page, Exception exception) =>
            page.DisplayAlert("Error", exception.Message, "OK");
    }
}
