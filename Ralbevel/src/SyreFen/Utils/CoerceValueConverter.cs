/*
 * Keeps a WPF Slider's value and its text in step through a multi-binding. Convert takes the
 * value, minimum, maximum and tick frequency, plus the Slider and a TextBox. It writes the
 * MathHelpers result for those numbers into the slider and returns the slider's value as text.
 * ConvertBack rebuilds the four source values from the text, reading range and frequency from the
 * slider that Convert stored, so Convert must have run before ConvertBack.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SyreFen.Utils
{
    public class CoerceValueConverter : IMultiValueConverter
    {
        private Slider slider;
        private TextBox textBox;

        /// <summary>
        /// Set only while Convert writes slider.Value; a Convert that runs meanwhile returns the
        /// slider's current text instead of coercing again.
        /// </summary>
        private bool internalUpdate = false;

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (internalUpdate == true)
                return slider.Value.ToString();

            double tempValue;
            double tempMinimum;
            double tempMaximum;
            double tempFrequency = 0;

            // Any null number or a non-Slider at index 4 yields the text 0.0 without touching the
            // slider.
            if (values[0] == null || values[1] == null || values[2] == null || values[3] == null || !(values[4] is Slider))
                return "0.0";             

            slider = (values[4] as Slider);
            textBox = (values[5] as TextBox);
            
            if (!double.TryParse(values[0].ToString(), out tempValue)
                || !double.TryParse(values[1].ToString(), out tempMinimum)
                || !double.TryParse(values[2].ToString(), out tempMaximum)
                || !double.TryParse(values[3].ToString(), out tempFrequency))
            {
                return "0.0";
            }

            internalUpdate = true;
            slider.Value = MathHelpers.ValueInTickFrequencyAndRange(tempValue, tempMinimum, tempMaximum, tempFrequency);
            internalUpdate = false;

            return slider.Value.ToString(); // set text to the value in slider
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // Needs at least four target types, and slots past index 3 stay null. Index 0 gets the
            // typed number, or the slider's own value when the text is null or not a number, each
            // passed through MathHelpers with the slider's range and tick frequency.
            object[] convertedValues = new object[targetTypes.Count()];

            convertedValues[1] = slider.Minimum;
            convertedValues[2] = slider.Maximum;
            convertedValues[3] = slider.TickFrequency;

            double tempValue;
            if (value != null && double.TryParse(value.ToString(), out tempValue))
            {
                convertedValues[0] =  MathHelpers.ValueInTickFrequencyAndRange(tempValue, slider.Minimum, slider.Maximum, slider.TickFrequency);
            }
            else
            { 
                convertedValues[0] = MathHelpers.ValueInTickFrequencyAndRange(slider.Value, slider.Minimum, slider.Maximum, slider.TickFrequency);
            }

            return convertedValues;
        }

        #endregion
    }
}
