/*
 * Checks a digit string against a weighted checksum. Delimiters are removed first. Digits are then
 * weighted from right to left by the tail of the multiplication vector, and a product above 9 can
 * optionally be replaced by its digit sum. The total must be positive and divisible by the
 * divisor.
 */
namespace Caltavex
{
    public class LuhnVerifier : IPatternVerifier
    {
        private int[] _multiplicationVector;
        private int _divisionNumber;
        private bool _sumTwoDigitMultiplicationResult;

        public LuhnVerifier(int[] multiplicationVector, int devisionNumber, bool sumTwoDigitMultiplicationResult)
        {
            _multiplicationVector = multiplicationVector;
            _divisionNumber = devisionNumber;
            _sumTwoDigitMultiplicationResult = sumTwoDigitMultiplicationResult;
        }

        public bool Verify(string str)
        {
            str = PatternVerificationUtils.RemoveDeilimiters(str);
            // A string longer than the vector cannot be fully weighted, so it fails; a shorter one
            // uses only the vector's last entries.
            if (str.Length > _multiplicationVector.Length)
            {
                return false;
            }

            int result = 0;
            int ml = _multiplicationVector.Length - 1;
            // Example with weights {2,1}, summing on and divisor 10: for "59", 9*1=9 and 5*2=10
            // becomes 1+0=1, so the total is 10 and the string passes.
            for (int i = str.Length - 1; i >= 0; i--)
            {
                int res;
                try
                {
                    res = (str[i] - '0');
                    // Any non-digit character rejects the whole string.
                    if (res < 0 || res > 9)
                    {
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                res *= _multiplicationVector[ml];
                if (_sumTwoDigitMultiplicationResult)
                {
                    if (res > 9)
                    {
                        res = res % 10 + res / 10;        
                    }
                }
                result += res;
                ml--;
            }

            // A zero total, as from an empty string or all zeros, fails.
            if (result > 0)
            {
                return (result % _divisionNumber) == 0;
            }

            return false;
        }
    }
}
