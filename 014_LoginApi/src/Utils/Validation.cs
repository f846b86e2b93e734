using System;
using System.Net.Mail;
using System.Runtime.CompilerServices;

// The login window (015) checks the e-mail that a user types by this same rule.
[assembly: InternalsVisibleTo("LoginGui")]

namespace LoginApi.Utils
{
    /// <summary>
    /// Checks of the values that a user types before they are sent anywhere.
    /// </summary>
    internal static class Validation
    {
        /// <summary>
        /// Tells whether the text is one plain e-mail address (no display name, no list).
        /// </summary>
        internal static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return false;
            }

            try
            {
                return new MailAddress(email).Address == email;
            }
            catch (FormatException)
            {
                return false;
            }
        }
    }
}
