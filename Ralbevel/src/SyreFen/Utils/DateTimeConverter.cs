/*
 * Formats TimeSpan and DateTime values as text, using a format passed as the binding parameter,
 * and parses text back into a TimeSpan below one day or into a DateTime. Any other source type
 * makes Convert throw InvalidCastException. ConvertBack answers the integer 0 for failed parses
 * and for other target types.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;

namespace SyreFen.Utils
{
    public class DateTimeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Without a parameter the empty format gives the value's default text.
            string lFormat = "";
            string lReturnValue = "";

            // Every colon in the format ends up escaped exactly once: \: is first unescaped and
            // then all colons are escaped. So both hh:mm and hh\:mm become hh\:mm, which TimeSpan
            // custom formats need for a literal colon.
            if (parameter != null)
                lFormat = parameter as string;

            // this replaces a specific format to be usable
            string lNewFormat = lFormat.Replace(@"\:", ":").Replace(":", @"\:");

            // timespan
            if (value.GetType() == typeof(TimeSpan))
            {
                try
                {
                    // Example: 1 hour 30 minutes with parameter hh:mm gives 01:30.
                    lReturnValue = ((TimeSpan)value).ToString(lNewFormat);
                }
                catch (Exception e)
                {
                    // Any formatting exception is traced and then rethrown to the binding.
                    Trace.WriteLine(e);
                    throw;
                }
            }
            // datetime
            else if (value.GetType() == typeof(DateTime))
            {
                lReturnValue = ((DateTime)value).ToString(lNewFormat);
            }
            else
            {
                throw new InvalidCastException();
            }

            return lReturnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string lFormat = "{0}";

            if (parameter != null)
            {
                lFormat = parameter as string;
            }

            // this replaces a specific format to be usable
            string lNewFormat = lFormat.Replace(@"\:", ":").Replace(":", @"\:");

            // check back to time 
            if (targetType.GUID == typeof(TimeSpan).GUID)
            {
                TimeSpan lReturnTimeSpan;
                DateTime lReturnDateTime;

                DateTime.TryParseExact(value.ToString(), lNewFormat, culture, DateTimeStyles.AssumeLocal, out lReturnDateTime);

                // TimeSpan.TryParse reads the raw text; 23:59 gives 23 hours 59 minutes, while
                // 1.00:00:00 reaches one day and is answered with 0.
                if (TimeSpan.TryParse(value.ToString(), out lReturnTimeSpan))
                {
                    if (lReturnTimeSpan >= TimeSpan.FromDays(1.0))
                    {
                        return 0;
                    }

                    return lReturnTimeSpan;
                }
                else
                {
                    return 0;
                }
            }
            // check back to datetime
            else if (targetType.GUID == typeof(DateTime).GUID)
            {
                DateTime lReturnDateTime;
                // A DateTime target is parsed with DateTime.TryParse, without using the format
                // parameter.
                if (DateTime.TryParse(value.ToString(), out lReturnDateTime))
                {
                    return lReturnDateTime;
                }
                else
                {
                    return 0;
                }
            }
            // return as 0
            else
            {
                return 0;
            }
        }

        #endregion
    }
}
