using System.Collections.Generic;
using System.Linq;

namespace LoginGui.ViewModels.Helpers
{
    /// <summary>
    /// Keeps the names of the fields whose input is invalid in a view model's validation errors.
    /// </summary>
    internal static class InputValidation
    {
        /// <summary>
        /// A verification code from an authenticator app: digits only.
        /// </summary>
        public static bool IsValidToken(string token)
        {
            return !string.IsNullOrWhiteSpace(token) && token.All(char.IsDigit);
        }

        public static void SetError(ICollection<string> validationErrors, string propertyName, bool isValid)
        {
            if (isValid)
            {
                validationErrors.Remove(propertyName);
            }
            else if (!validationErrors.Contains(propertyName))
            {
                validationErrors.Add(propertyName);
            }
        }
    }
}
