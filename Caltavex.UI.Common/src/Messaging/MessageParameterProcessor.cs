/*
 * Fills message text templates by replacing each @@name@@ token with the matching item of one
 * UserMessage. Tokens that name no item are removed.
 */
using System;
using System.Text.RegularExpressions;
using Caltavex.UI.Common.Utils;

namespace Caltavex.UI.Common.Messaging
{
    public class MessageParameterProcessor
    {
        /// <summary>
        /// Matches two @ signs, one or more word characters, and two more @ signs; a name with
        /// spaces or dashes is not a token.
        /// </summary>
        public static readonly Regex ParameterRegex = new Regex(@"\@\@\w+\@\@");
        private readonly UserMessage msg_;

        public MessageParameterProcessor(UserMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException("msg");
            }

            msg_ = msg;
        }

        public string Process(string text)
        {
            return ParameterRegex.Replace(text, ProvideContextItemValues_);
        }

        private string ProvideContextItemValues_(Match match)
        {
            // Removes the two @ signs on each side, so "@@user@@" gives "user".
            string itemId = match.Value.Substring(2, match.Value.Length - 4);

            if (!msg_.ContainsItem(itemId))
            {
                // An unknown item turns its token into an empty string rather than leaving it in
                // place.
                return string.Empty;
            }

            object item = msg_[itemId];
            return item.ToString();
        }
    }
}
