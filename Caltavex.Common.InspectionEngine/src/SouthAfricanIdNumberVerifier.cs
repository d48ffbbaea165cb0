/*
 * Checks a 13-digit South African ID number after delimiters are removed: the length, a month of
 * 01–12 and a day of 01–31 at positions 2–5, and a final check digit computed from the first
 * twelve digits.
 */
using System;
using Caltavex.Common.Policy.Inspector;

namespace Caltavex
{
    public class SouthAfricanIdNumberVerifier : IPatternVerifier
    {
        #region SouthAfricanIdNumberVerifier Members
        private const int VALID_LENGTH = 13;
        private const int CONTROL_DIGIT_LOCATION = 12;
        /// <summary>
        /// The check digit is 10 minus the digit total mod 10; a result of 10, above the exception
        /// value 9, is accepted when the check digit is 0.
        /// </summary>
        private const int CONTROL_DIGIT_CHECK_VALUE = 10;
        private const int CONTROL_DIGIT_CHECK_EXCEPTION_VALUE = 9;

        #endregion SouthAfricanIdNumberVerifier Members

        #region IPatternVerifier Members
        /// <summary>
        /// the string is verified
        /// </summary>
        /// <param name="str">string to be checked</param>
        /// <returns>true if string is valid, else false</returns>
        public Boolean Verify(String str)
        {
            str = PatternVerificationUtils.RemoveDeilimiters(str);

            return _IsValid(str);
        }

        const String REGEX_ID_PATTERN = "(?<Year>[0-9][0-9])" +
                                            "(?<Month>([0][1-9])|([1][0-2]))" +
                                            "(?<Day>([0-2][0-9])|([3][0-1]))" +
                                            "(?<Gender>[0-9])" +
                                            "(?<Series>[0-9]{3})" +
                                            "(?<Citizenship>[0-9])" +
                                            "(?<Uniform>[0-9])" +
                                            "(?<Control>[0-9])";

        public Boolean _IsValid(String id)
        {
            // check day and month
            if (id.Length != VALID_LENGTH)
            {
                return false;
            }

            // The month must be 01-12 and the day 01-31; the day is otherwise not checked against
            // the month.
            int month = int.Parse(id.Substring(2, 2));
            int day = int.Parse(id.Substring(4, 2));
            if (month < 1 || month > 12 || day < 1 || day > 31)
            {
                return false;
            }

            #region Add INT

            int evenTotal = 0;
            int oddTotal = 0;
            int summeryTotal = 0;
            int lastDigit = -1;
            int tempEvenTotal = 0;
            System.Text.StringBuilder num = new System.Text.StringBuilder();
            String odds = null;
            // Digits at even positions 0 to 10 are summed directly; the six odd-position digits 1
            // to 11 are read as one number, doubled, and the digits of the product are summed.
            for (int i = 0; i < CONTROL_DIGIT_LOCATION; i += 2)
            {
                evenTotal += int.Parse(id[i].ToString());
            }

            for (int j = 1; j < CONTROL_DIGIT_LOCATION; j += 2)
            {
                num.Append(id[j]);
            }
            tempEvenTotal = int.Parse(num.ToString()) * 2;
            odds = tempEvenTotal.ToString();

            for (int i = 0; i < odds.Length; i++)
            {
                oddTotal += int.Parse(odds[i].ToString());
            }
            summeryTotal = evenTotal + oddTotal;

            // Example 8001015009087: even digits 8,0,0,5,0,0 sum to 13; odd digits form "011098",
            // read as 11098 (the leading zero changes no digit sum), doubled to 22196, digit sum
            // 20. The total is 33, so lastDigit = 10 - 3 = 7, matching the last digit.
            lastDigit = CONTROL_DIGIT_CHECK_VALUE - (summeryTotal % 10);

            if (lastDigit == int.Parse(id[CONTROL_DIGIT_LOCATION].ToString()))
            {
                return true;
            }
            else
            {
                // lastDigit is 10 only when the total is a multiple of 10, and then the check
                // digit must be 0.
                if (lastDigit > CONTROL_DIGIT_CHECK_EXCEPTION_VALUE)
                {
                    if (int.Parse(id[CONTROL_DIGIT_LOCATION].ToString()) == 0)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

            }

            #endregion Add INT
        }

        #endregion IPatternVerifier Members
    }
}
