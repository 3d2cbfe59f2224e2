/*
 * Maps a bound value to a Visibility, either by testing a DataTable expression built from the
 * parameter or, without a parameter, by treating the value as an integer. The parameter has up to
 * three ';'-separated parts: a format string that receives the value as {0}, the Visibility for a
 * true result, and the one for a false result. Converting back is not supported.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Data;

namespace SyreFen.Utils
{
    /// <summary>
    /// Converts a integer value to visibility. Usefull for binding, when setting the right index on a listbox
    /// the visibility of some items (e.g. graphics, are collapsed).
    /// </summary>
    public class IntToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // With any non-null parameter the result always comes from the expression path; the
            // integer test at the end is reached only when parameter is null.
            if (parameter != null)
            {
                DataTable table = new DataTable();

                if (table != null)
                {
                    bool ret = false;
                    //split the parameter
                    string[] paramaters = parameter.ToString().Split(';');

                    try
                    {
                        // Example: parameter {0} > 2;Visible;Hidden with value 3 gives the
                        // expression 3 > 2, which Compute evaluates to True, so part two applies.
                        // A format error, a Compute error or a result that isn't a boolean counts
                        // as false.
                        string expression = String.Format(paramaters[0], value);
                        bool.TryParse(table.Compute(expression, "").ToString(), out ret);
                    }
                    catch (Exception)
                    {
                        ret = false;
                    }

                    // Missing parts default to Visible for a true result and Collapsed for a false
                    // one.
                    if (ret == true)
                    {
                        if (paramaters.Length > 1)
                        {
                            // Matching uses EndsWith, so both Visible and Visibility.Visible work;
                            // any other text throws ArgumentOutOfRangeException.
                            if (paramaters[1].EndsWith("Visible"))
                            {
                                return Visibility.Visible;
                            }
                            else if (paramaters[1].EndsWith("Collapsed"))
                            {
                                return Visibility.Collapsed;
                            }
                            else if (paramaters[1].EndsWith("Hidden"))
                            {
                                return Visibility.Hidden;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("Visibility");
                            }
                        }
                        return Visibility.Visible;

                    }
                    else
                    {
                        if (paramaters.Length > 2)
                        {
                            if (paramaters[2].EndsWith("Visible"))
                            {
                                return Visibility.Visible;
                            }
                            else if (paramaters[2].EndsWith("Collapsed"))
                            {
                                return Visibility.Collapsed;
                            }
                            else if (paramaters[2].EndsWith("Hidden"))
                            {
                                return Visibility.Hidden;
                            }
                            else
                            {
                                throw new ArgumentOutOfRangeException("Visibility");
                            }
                        }

                        return Visibility.Collapsed;
                    }
                }
            }

            // int.Parse throws for text that isn't an integer, so without a parameter the value
            // must be null or integer-like; null and 0 collapse, and any other integer shows.
            if (value == null || int.Parse(value.ToString()) == 0)
            {
                return Visibility.Collapsed;
            }
            else
            {
                return Visibility.Visible;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
