/*
 * A WPF validation rule that accepts text only when it parses as a float in the binding's culture
 * and lies within an inclusive integer range, which defaults to 0 through 1. The error message
 * comes from a separate DependencyObject so that it can be set by binding.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using BoardUtilities.Globalization;

namespace EvvaRex.DB_Manager
{
    public class FloatRangeValidationRule : ValidationRule
    {
        /// <summary>
        /// Backs Minimum and defaults to 0.
        /// </summary>
        private int _minimumLength;

        public FloatRangeValidationRuleParams Params { get { return  mParams; } set { mParams = value; } }

        
        private FloatRangeValidationRuleParams mParams = new FloatRangeValidationRuleParams();

        public int Minimum { get { return _minimumLength; } set { _minimumLength = value; } }
        
        private int _maximumLength = 1;

        public int Maximum { get { return _maximumLength; } set { _maximumLength = value; } }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {

            ValidationResult result = new ValidationResult(true, null);

                
            string input = (value ?? string.Empty).ToString();
            float floatResult;

            // With en-US, "0.5" and "1" pass, "1.5" fails the range check, and an empty or
            // non-numeric input fails to parse. In every failing case the result carries
            // Params.ErrorMessage.
            bool parsed = Single.TryParse(input, System.Globalization.NumberStyles.Float, cultureInfo, out floatResult);
            if (!parsed || floatResult < Minimum || floatResult > Maximum)
            {
                result = new ValidationResult(false, Params.ErrorMessage);
            }
            
            return result;
        }
    }

    /// <summary>
    /// ErrorMessage is a dependency property, so it can be a binding target, which a plain property
    /// on the rule could not be.
    /// </summary>
    public class FloatRangeValidationRuleParams : DependencyObject
    {
        public static DependencyProperty ErrorMessageProperty = DependencyProperty.Register(
            "ErrorMessage", typeof(string), typeof(FloatRangeValidationRuleParams));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

    }
}
