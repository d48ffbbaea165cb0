/*
 * Key strings for an email action's property set: recipients, sender, SMTP endpoint, and optional
 * login credentials.
 */
namespace Caltavex.Common.Events
{
    /// <summary>
    /// Email Event Actions property names
    /// </summary>
    public static class EmailEventActionProperties
    {
        public const string To = "to";
        public const string From = "from";
        /// <summary>
        /// The key string "smtpServer" differs from the member name; lookups use the string.
        /// </summary>
        public const string SmtpServer = "smtpServer";
        /// <summary>
        /// The member is SmtpPort, but the key it stands for is "smtpServerPort".
        /// </summary>
        public const string SmtpPort = "smtpServerPort";
        public const string Authenticate = "auth";
        public const string UserName = "user";
        public const string UserPassword = "password";
    }
}
