using System;
using Caltavex.Utils.Exceptions;

namespace Caltavex.Utils.PasswordChecker
{
    /// <summary>
    /// A password policy: a minimum length (0 for none) and the kinds of characters a password must
    /// hold. ValidatePassword refuses a password that breaks any rule.
    /// </summary>
    public class PasswordChecker
    {
        /// <summary>At least one letter.</summary>
        public bool RequireChars { get; set; }

        public bool RequireDigits { get; set; }

        public bool RequireUpperCase { get; set; }

        public bool RequireLowerCase { get; set; }

        /// <summary>At least one character that is neither a letter nor a digit.</summary>
        public bool RequireNonAlphaNumericChars { get; set; }

        public int MinimumLength { get; set; }

        /// <summary>
        /// Throws SOperationAbortedException (InvalidValue), naming the first rule broken, when the
        /// password does not meet the policy.
        /// </summary>
        public void ValidatePassword(string password)
        {
            password = password ?? string.Empty;
            if (password.Length < MinimumLength)
            {
                throw Broken_("shorter than {0} characters", MinimumLength);
            }
            if (RequireChars && !Array.Exists(password.ToCharArray(), char.IsLetter))
            {
                throw Broken_("without a letter");
            }
            if (RequireDigits && !Array.Exists(password.ToCharArray(), char.IsDigit))
            {
                throw Broken_("without a digit");
            }
            if (RequireUpperCase && !Array.Exists(password.ToCharArray(), char.IsUpper))
            {
                throw Broken_("without an upper-case letter");
            }
            if (RequireLowerCase && !Array.Exists(password.ToCharArray(), char.IsLower))
            {
                throw Broken_("without a lower-case letter");
            }
            if (RequireNonAlphaNumericChars && Array.TrueForAll(password.ToCharArray(), char.IsLetterOrDigit))
            {
                throw Broken_("without a character other than letters and digits");
            }
        }

        private static SOperationAbortedException Broken_(string rule, params object[] args)
        {
            return new SOperationAbortedException(Errors.InvalidValue, "The password is " + rule, args);
        }
    }
}
