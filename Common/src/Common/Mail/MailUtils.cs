/*
 * Checks e-mail address strings against two regular expressions: a strict pattern that must match
 * the whole string and a looser one that may match only part of it.
 */
using System.Text.RegularExpressions;

namespace Caltavex.Common.Mail
{
	public class MailUtils
	{
        /// <summary>
        /// The local part is dot-separated unquoted atoms or a quoted string. The domain is a
        /// bracketed four-part numeric literal or dotted labels ending in two or more letters.
        /// </summary>
        private const string mailPatternStrict = @"^(([^<>()[\]\\.,;:\s@\""]+"
                                            + @"(\.[^<>()[\]\\.,;:\s@\""]+)*)|(\"".+\""))@"
                                            + @"((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\])"
                                            + @"|(([a-zA-Z\-0-9]+\.)+[a-zA-Z]{2,}))$";
        private const string mailPatternLenient = @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*";

        public static bool ValidateEmailAddressStrict(string address)
        {
            Regex regex = new Regex(mailPatternStrict);
            return regex.IsMatch(address);
        }

        public static bool ValidateEmailAddressLenient(string address)
        {
            Regex regex = new Regex(mailPatternLenient);
            return regex.IsMatch(address);
        }
    }
}
