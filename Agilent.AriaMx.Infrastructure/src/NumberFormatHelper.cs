using System;
using System.Globalization;
using System.Text;
using Agilent.AriaMx.Util;

namespace Agilent.AriaMx.Infrastructure
{
    /// <summary>
    /// Static helper class used to convert a double value into a Scientific or Engineering notation as a string object.
    /// It does the following;
    /// Returns "0" if inputNumber is zero
    /// If the number is smaller than the defined limit, simply rounds up to 4 decimal places before returning result
    /// Else, builds mantissa exponent pair rounded to 3 decimal places or engineering notation style !
    /// Does not display exponent if exponent is zero
    /// Does not display number 1 if mantissa part is 1, example; 1x10^3 is displayed as 10^3
    /// </summary>
    public static class NumberFormatHelper
    {
        /// <summary>
        /// takes in a double values as input and returns a string - formatted as a Scientific/Exponential notation.
        /// The output text is formatted as a superscript using Unicode values, or with an "e" exponent if requested.
        /// Exponential notation format is the following; Sample can be -  1.234x10^3 or   2.001x10^-3
        /// Format used is such that there is one digit before the decimal point and three digits AFTER the decimal points.
        /// Exponent always preceded with a minus sign, plus sign is dropped if exponent is positive.
        /// </summary>
        /// <see cref="http://markmail.org/message/axgwmf6jpvxzv5tz"/>
        /// <param name="inputNumber"></param>
        /// <returns></returns>
        public static string ConvertToCustomizedScientificFormat(double inputNumber, int maxDigitCountToSkipFormat, string exponentSymbol)
        {
            string outputString = string.Empty;

            // A null symbol becomes empty, which selects the superscript form below.
            if (exponentSymbol == null)
            {
                exponentSymbol = string.Empty;
            }

            // This must run before Math.Log10 below. Zero would give an exponent of -Infinity, and
            // NaN or infinity give no usable exponent.
            if (CheckZeroNaNInfinity(inputNumber, ref outputString))
            {
                return outputString;
            }

            // Values short enough as plain text bypass the notation entirely; see CheckDigitCount.
            if (CheckDigitCount(inputNumber, maxDigitCountToSkipFormat, ref outputString))
            {
                return outputString;
            }

            double exponent;
            double mantissa;

            // Determine whether the number is a positive integer or a negative integer
            // Use this value later to set the sign right.
            double sign;
            if (inputNumber < 0)
            {
                sign = -1.0;
            }
            else
            {
                sign = 1.0;
            }

            // Take absolute value of input number and then proceed to calculate exponent/mantissa.
            inputNumber = System.Math.Abs(inputNumber);

            // Exponent indicates power of 10.
            exponent = System.Math.Floor(System.Math.Log10(inputNumber)) + 1;

            // Calculate mantissa accordingly.
            mantissa = inputNumber / System.Math.Pow(10, exponent);

            // Bring back original sign.
            mantissa = sign * mantissa;

            // Scale up so that one significant digit is to the left of the decimal point.
            mantissa = mantissa * 10.0;

            // Worked example: 1234 gives Log10 about 3.09, floor 3, plus 1 is 4. The mantissa is
            // 1234 / 10^4 = 0.1234, times 10 is 1.234, and the exponent drops back to 3. Likewise
            // 0.00256 ends as 2.56 with exponent -3.
            exponent = exponent - 1;

            // Round up to Three digits after decimal point as we need to show that much precision.
            mantissa = System.Math.Round(mantissa, 3, MidpointRounding.AwayFromZero);

            // ToLower means both "e" and "E" pick the e form, and the output always uses lowercase
            // e. Any other symbol, including empty, gives the superscript form, and the symbol
            // text itself is never printed.
            if (exponentSymbol.ToLower() == "e")
            {
                // Here exponent 0 prints the mantissa alone and positive exponents get a plus
                // sign. For example, 1234 becomes "1.234e+3" and 1000 becomes "1e+3".
                GetScientificStringE(exponent, mantissa, out outputString, true, true);
            }
            else
            {
                // Here exponent 0 still prints "x10⁰" and positive exponents have no plus sign. A
                // mantissa of exactly 1 is dropped, so 1000 becomes "10³".
                GetScientificString(exponent, mantissa, out outputString, false, true, false);
            }

            return outputString;
        }

        /// <summary>
        /// takes in a double values as input and returns a string - formatted as a Engineering notation.
        /// Engineering notation format is the following; Sample can be -  5.001e-9 or   500.4e+24
        /// Exponent is always a multiple of Three - Hence the name engineering notation!
        /// Format used is such that there are up to three digits before the decimal point and up to three digits AFTER the decimal points.
        /// </summary>
        /// <param name="inputNumber"></param>
        /// <returns></returns>
        public static string ConvertToCustomizedEngineeringFormat(double inputNumber, int maxDigitCountToSkipFormat)
        {
            string outputString = string.Empty;

            // Same guard order as the scientific form; it must precede Math.Log below.
            if (CheckZeroNaNInfinity(inputNumber, ref outputString))
            {
                return outputString;
            }

            if (CheckDigitCount(inputNumber, maxDigitCountToSkipFormat, ref outputString))
            {
                return outputString;
            }

            double exponent;
            double mantissa;

            // Determine whether the number is a positive integer or a negative integer
            // Use this value later to set the sign right.
            double sign;
            if (inputNumber < 0)
            {
                sign = -1.0;
            }
            else
            {
                sign = 1.0;
            }

            // Take absolute value of input number and then proceed to calculate exponent/mantissa.
            inputNumber = System.Math.Abs(inputNumber);

            // Exponent indicates power of 1000.
            exponent = System.Math.Floor(System.Math.Log(inputNumber) / System.Math.Log(1000.0)) + 1;

            // Calculate mantissa accordingly.
            mantissa = inputNumber / System.Math.Pow(1000.0, exponent);

            // Bring back original sign.
            mantissa = sign * mantissa;

            // Scale up so that up to three digits are to the left of the decimal point.
            mantissa = mantissa * 1000.0;

            // Worked example: 1234567 is about 2.03 powers of 1000, floor 2, plus 1 is 3. The
            // mantissa is 1234567 / 1000^3, times 1000 is 1.234567, and the exponent drops to 2.
            // Rounding gives 1.235, and multiplying the exponent by 3 gives 6.
            exponent = exponent - 1;

            // Round up to Three digits after decimal point as we need to show that much precision.
            mantissa = System.Math.Round(mantissa, 3, MidpointRounding.AwayFromZero);

            // Save as always exponent is a multiple of three...
            exponent = exponent * 3;

            // Exponent 0 prints the mantissa alone, so 12.5 gives "12.5"; otherwise 1234567 gives
            // "1.235e+6".
            GetEngineeringString(exponent, mantissa, out outputString, true, true);

            return outputString;
        }

        /// <summary>
        /// Returns Unicode encoded Superscript characters of the input single digit number
        /// </summary>
        /// <param name="digit"></param>
        /// <returns></returns>
        public static string SuperScriptCharsOfDigits(int digit)
        {
            StringBuilder superScriptBuilder = new StringBuilder("");

            // Superscript one, two and three sit in a different Unicode block from the other
            // superscript digits, so these codes cannot be computed by offset from zero.
            switch (digit)
            {
                case 0:
                    {
                        superScriptBuilder.Append("\u2070");
                        break;
                    }

                case 1:
                    {
                        superScriptBuilder.Append("\u00b9");
                        break;
                    }

                case 2:
                    {
                        superScriptBuilder.Append("\u00b2");
                        break;
                    }

                case 3:
                    {
                        superScriptBuilder.Append("\u00b3");
                        break;
                    }

                case 4:
                    {
                        superScriptBuilder.Append("\u2074");
                        break;
                    }

                case 5:
                    {
                        superScriptBuilder.Append("\u2075");
                        break;
                    }

                case 6:
                    {
                        superScriptBuilder.Append("\u2076");
                        break;
                    }

                case 7:
                    {
                        superScriptBuilder.Append("\u2077");
                        break;
                    }

                case 8:
                    {
                        superScriptBuilder.Append("\u2078");
                        break;
                    }

                case 9:
                    {
                        superScriptBuilder.Append("\u2079");
                        break;
                    }

                // Anything outside 0 to 9 yields an empty string, so callers must pass single
                // digits.
                default:
                    {
                        superScriptBuilder.Append(string.Empty);
                        break;
                    }
            }
            return superScriptBuilder.ToString();
        }

        /// <summary>
        /// Accepts input parameter as an integer and returns a string composed of 
        /// Unicode encoded Characters used to format a number into Superscript.
        /// includePlusSign parameter can be used to customize the output slightly.
        /// </summary>
        /// <param name="exponent"></param>
        /// <param name="includePlusSign"></param>
        /// <returns></returns>
        public static string ExponentNumberToSuperscript(int exponent, bool includePlusSign)
        {
            StringBuilder superScriptBuilder = new StringBuilder("");

            // The minus goes in before the digits. A positive exponent gets a plus only when
            // includePlusSign is set, and zero returns "⁰" with no sign.
            if (exponent < 0)
            {
                // \u207b --> sup showing "-"
                superScriptBuilder.Append("\u207b");

                // There is a corner case in case we have a negative number,
                // check for some values where there will be an overflow on diverting the sign
                if (exponent == int.MinValue)
                {
                    // This empty return also drops the minus appended above.
                    return "";
                }

                exponent *= -1;
            }
            else if (exponent > 0)
            {
                // \u207a --> sup showing "+"
                if (includePlusSign)
                {
                    superScriptBuilder.Append("\u207a");
                }
            }
            else
            {
                // Exponent is zero, Return value accordingly
                superScriptBuilder.Append(SuperScriptCharsOfDigits(0));
                return superScriptBuilder.ToString();
            }

            // Get floor power of 10
            int numOfDigits = (int)System.Math.Floor(System.Math.Log10(exponent)) + 1;

            // while iterating, we need to modify exponent...
            int modifiedExponent = exponent;
            // Peels digits from the most significant end. For example, 12 has 2 digits: 12 / 10
            // floors to 1 leaving 2, then 2 / 1 is 2, giving "¹²", or "⁻¹²" for -12.
            for (int ix = 1; ix <= numOfDigits; ix++)
            {
                int digit = (int)System.Math.Floor(modifiedExponent / (System.Math.Pow(10, numOfDigits - ix)));

                modifiedExponent = modifiedExponent - (digit * ((int)(System.Math.Pow(10, numOfDigits - ix))));

                superScriptBuilder.Append(SuperScriptCharsOfDigits(digit));
            }

            return superScriptBuilder.ToString();
        }

        /// <summary>
        /// Works on input double values and does the following:
        /// If output value is 0, ouput string "0" is returned
        /// If output value is double.NaN, output string "" string is returned
        /// If output value is double.PositiveInfinity, output string "∞" is returned
        /// If output value is double.NegativeInfinity, output string "-∞" is returned
        /// </summary>
        /// <param name="inputNumber"></param>
        /// <param name="outputString"></param>
        /// <returns></returns>
        private static bool CheckZeroNaNInfinity(double inputNumber, ref string outputString)
        {
            // Negative zero also equals 0 here and prints "0".
            if (inputNumber == 0)
            {
                outputString = "0";
                return true;
            }

            if (double.IsNaN(inputNumber))
            {
                // NaN prints as an empty string, not as the framework's NaN text.
                outputString = "";
                return true;
            }

            if (double.IsPositiveInfinity(inputNumber))
            {
                outputString = "∞";
                return true;
            }

            if (double.IsNegativeInfinity(inputNumber))
            {
                outputString = "-∞";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true and fills outputString when the invariant-culture text of the number is
        /// short enough to show as it is. maxDigitCount counts digits only; a leading minus, a
        /// leading 0 and the decimal point are allowed on top. Below 1 the shortcut is off.
        /// </summary>
        private static bool CheckDigitCount(double inputNumber, int maxDigitCount, ref string outputString)
        {
            if (maxDigitCount < 1)
            {
                return false;
            }

            int includeCount = maxDigitCount;
            string sampleString = inputNumber.ToString(CultureInfo.InvariantCulture);
            if (sampleString[0] == '-')
            {
                includeCount++;
                if (sampleString[1] == '0')
                {
                    includeCount++;
                }
            }
            else if (sampleString[0] == '0')
            {
                includeCount++;
            }
            if (sampleString.Contains("."))
            {
                includeCount++;
            }
            // With maxDigitCount 4, "12.5" (4 chars, limit 5) and "0.0025" (6 chars, limit 6)
            // pass. "12345" (5 over 4) and "0.00025" (7 over 6) go on to notation.
            if (sampleString.Length <= includeCount)
            {
                double sampleValueDouble = double.Parse(sampleString, CultureInfo.InvariantCulture);
                // Passing values are still rounded to 4 places, which matters for larger counts.
                // With 8, "0.123456" passes and shows 0.1235.
                var rounded = System.Math.Round(sampleValueDouble, 4
                  , MidpointRounding.AwayFromZero);
                outputString = rounded.ToString();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Helper method to build a superscript string based on exponent and mantissa values
        /// </summary>
        /// <param name="exponent"></param>
        /// <param name="mantissa"></param>
        /// <param name="outputString"></param>
        /// <param name="skipExponent"></param>
        /// <param name="skipMantissa"></param>
        /// <param name="showExponentPlusSign"></param>
        private static void GetScientificString(double exponent, double mantissa, out string outputString, bool skipExponent, bool skipMantissa, bool showExponentPlusSign)
        {
            // With skipExponent false, exponent 0 falls through and prints "x10⁰".
            if (exponent == 0)
            {
                if (skipExponent)
                {
                    outputString = mantissa.ToString();
                    return;
                }
            }

            // Only a mantissa of exactly 1 is dropped; -1 still prints "-1x10³".
            if (mantissa == 1)
            {
                if (skipMantissa)
                {
                    outputString = "10" + ExponentNumberToSuperscript((int)exponent, showExponentPlusSign);
                    return;
                }
            }

            outputString = mantissa.ToString() + "x" + "10" + ExponentNumberToSuperscript((int)exponent, showExponentPlusSign);
        }

        private static void GetScientificStringE(double exponent, double mantissa, out string outputString, bool skipExponent, bool showExponentPlusSign)
        {
            if (exponent == 0)
            {
                if (skipExponent)
                {
                    outputString = mantissa.ToString();
                    return;
                }
            }

            string plusSign = string.Empty;

            if (exponent > 0)
            {
                if (showExponentPlusSign)
                {
                    plusSign = "+";
                }
            }

            // A negative exponent carries its own minus from ToString, so 2.56 with -3 gives
            // "2.56e-3".
            outputString = mantissa.ToString() + "e" + plusSign + exponent.ToString();
        }

        /// <summary>
        /// Helper method to build a string with an "e" exponent based on exponent and mantissa values
        /// </summary>
        /// <param name="exponent"></param>
        /// <param name="mantissa"></param>
        /// <param name="outputString"></param>
        /// <param name="skipExponent"></param>
        /// <param name="showExponentPlusSign"></param>
        private static void GetEngineeringString(double exponent, double mantissa, out string outputString, bool skipExponent, bool showExponentPlusSign)
        {
            if (exponent == 0)
            {
                if (skipExponent)
                {
                    outputString = mantissa.ToString();
                    return;
                }
            }

            string plusSign = string.Empty;

            if (exponent > 0)
            {
                if (showExponentPlusSign)
                {
                    plusSign = "+";
                }
            }

            outputString = mantissa.ToString() + "e" + plusSign + exponent.ToString();
        }

        /// <summary>
        /// Rounds numeric text for display, parsing in the current culture. Unparsable text is
        /// returned unchanged, and infinity or NaN comes back as the framework's text. Both happen
        /// before decimalPlaces is checked, so a negative count only throws for finite numbers.
        /// </summary>
        private static string GetRoundedString(string inputNumber,
    int decimalPlaces, bool addTrailingZeroes = true)
        {
            double input;
            if (!double.TryParse(inputNumber, out input))
            {
                return inputNumber;
            }

            if (double.IsInfinity(input) || double.IsNaN(input))
            {
                return input.ToString();
            }

            if (decimalPlaces < 0)
            {
                throw new ArgumentException("Decimal places cannot be negative.", "decimalPlaces");
            }

            string output = string.Empty;
            // With trailing zeroes, "1.5" at 3 places gives "1.500"; without them, Math.Round
            // gives "1.5".
            if (addTrailingZeroes)
            {
                string formatString = GetFormatStringForRounding(
                    decimalPlaces);
                output = string.Format(formatString, input);
            }
            else
            {
                output = System.Math.Round(input, decimalPlaces,
                    MidpointRounding.AwayFromZero).ToString();
            }

            return output;
        }

        private static string GetFormatStringForRounding(int decimalPlaces,
            int paramPosition = 0)
        {
            if (decimalPlaces < 0)
            {
                throw new ArgumentException("Decimal places cannot be negative", "decimalPlaces");
            }

            if (paramPosition < 0)
            {
                throw new ArgumentException("Parameter position cannot be negative", "paramPosition");
            }

            string retVal = string.Empty;
            // For example, 3 places at position 0 gives "{0:0.000}".
            retVal = "{" + paramPosition.ToString() + ":0." +
                new string('0', decimalPlaces) + "}";
            return retVal;
        }

        /// <summary>
        /// takes in a double values as input and returns a string - formatted as a Scientific/Exponential notation.
        /// The output text is formatted as a superscript using Unicode values, or with an "e" exponent if requested.
        /// Exponential notation format is the following; Sample can be -  1.234x10^3 or   2.001x10^-3
        /// Format used is such that there is one digit before the decimal point and three digits AFTER the decimal points.
        /// Exponent always preceded with a minus sign, plus sign is dropped if exponent is positive.
        /// </summary>
        /// <see cref="http://markmail.org/message/axgwmf6jpvxzv5tz"/>
        /// <param name="inputNumber"></param>
        /// <returns></returns>
        public static String ToCustomizedScientificFormat(this double inputNumber, int maxDigitCountToSkipFormat, string exponentSymbol)
        {
            return NumberFormatHelper.ConvertToCustomizedScientificFormat(inputNumber, maxDigitCountToSkipFormat, exponentSymbol);
        }

        /// <summary>
        /// takes in a double values as input and returns a string - formatted as a Engineering notation.
        /// Engineering notation format is the following; Sample can be -  5.001e-9 or   500.4e+24
        /// Exponent is always a multiple of Three - Hence the name engineering notation!
        /// Format used is such that there are up to three digits before the decimal point and up to three digits AFTER the decimal points.
        /// </summary>
        /// <param name="inputNumber"></param>
        /// <returns></returns>
        public static String ToCustomizedEngineeringFormat(this double inputNumber, int maxDigitCountToSkipFormat)
        {
            return NumberFormatHelper.ConvertToCustomizedEngineeringFormat(inputNumber, maxDigitCountToSkipFormat);
        }

        /// <summary>
        /// Formats the value of a result data row field for display, according to the field name.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public static string FormatResultDataRowItemField(string value, string fieldName)
        {
            string newValue = string.Empty;

            try
            {
                // Field names are matched exactly. Any name not listed, such as RPre or Intercept,
                // falls to the default scientific form.
                switch (fieldName)
                {
                    // string
                    case "Well":
                    case "WellType":
                    case "Dye":
                    case "Target":
                    case "Replicate":
                    case "FinalCall":
                    case "MeltNormalization":
                    case "WellNamesToDisplay":
                    case "SampleName":
                    // Genotype 
                    case "Genotype":
                    // HRM
                    case "HRMManualCall":
                    case "BaselineStartCycle":
                    case "BaselineEndCycle":
                    case "PlateIndex":
                    case "PlateName":
                        // These pass through unchanged, including the integer cycle fields.
                        newValue = value;
                        break;

                    // round up - doubles with 0 decimal digits
                    case "RLast":
                    case "MeltSmoothingNumberofPoints":
                        newValue = GetRoundedString(value, 0);
                        break;

                    // round up - doubles with 1 decimal digit
                    case "Efficiency":
                        newValue = GetRoundedString(value, 1);
                        break;

                    // round up - doubles with 2 decimal digits
                    case "Tm1":
                    case "Tm2":
                    case "Tm3":
                    case "Tm4":
                    case "Tm5":
                    case "Tm6":
                    case "RQN_Cv":
                    case "RQC_Cv":
                    case "Ct":
                    case "CtAvgTreatInd":
                    case "CtSDTreatInd":
                        newValue = GetRoundedString(value, 2);
                        break;

                    // round up - doubles with 3 decimal digits
                    // standard deviations are exceptions - display in scientific
                    case "dRLast":
                    case "RnLast":
                    case "dRnLast":
                    case "RLastByRFirst":
                    case "Threshold":
                    case "RQN":
                    case "RQN_Avg":
                    case "RQC":
                    case "RQC_Avg":
                    case "FoldChangeToCalibrator":
                    case "RQC_Avg_Minus_1":
                    case "RQC_Avg_Plus_1":
                    case "DeltaDeltaCt":
                    case "RSq":
                    case "Slope":
                        newValue = GetRoundedString(value, 3);
                        break;

                    // display as scientific with two decimal digits
                    case "RQN_SD":
                    case "RQC_SD":
                    case "Quantity":
                    case "QuantityAverage":
                    case "QuantitySD":
                        double p;
                        if (double.TryParse(value, out p))
                        {
                            // The standard "e2" format keeps two decimals and at least three
                            // exponent digits, so 12345 gives "1.23e+004".
                            newValue = p.ToString("e2");
                        }
                        else
                        {
                            // Unparsable text is shown exactly as given.
                            newValue = value;
                        }
                        break;

                    // doubles - display in customized scientific format
                    default:
                        double res;
                        if (double.TryParse(value, out res))
                        {
                            // Up to four digits show as plain text, so 12.5 stays "12.5"; longer
                            // values such as 56789 become "5.679e+4".
                            newValue = res.ToCustomizedScientificFormat(4, "e");
                        }
                        else
                        {
                            newValue = value;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Any exception from formatting is logged, and the input text is returned
                // unchanged.
                Logger.Log(ex);
                newValue = value;
            }


            return newValue;
        }
    }
}
