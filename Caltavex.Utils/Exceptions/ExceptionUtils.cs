using System;
using System.Text;

namespace Caltavex.Utils.Exceptions
{
    /// <summary>Texts of exceptions for the user.</summary>
    public static class ExceptionUtils
    {
        /// <summary>The exception's message, then the messages of its inner exceptions, one a line.</summary>
        public static string GetMessage(Exception ex)
        {
            ArgumentGuard.NotNull(ex, "ex");
            StringBuilder text = new StringBuilder(ex.Message);
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
            {
                text.Append(Environment.NewLine).Append(inner.Message);
            }
            return text.ToString();
        }
    }
}
