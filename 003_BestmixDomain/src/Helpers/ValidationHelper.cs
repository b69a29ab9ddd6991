using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Extracted the email validation logic from User.cs into this regular helperclass, 
    /// because we need it in the FE test project as well.
    /// </summary>
    public static class ValidationHelper
    {
        /// <summary>
        /// Requires non-whitespace before '@' and a dot with text on both sides after it, so "a@b"
        /// fails here even if the attribute accepts it.
        /// </summary>
        private static readonly Regex _emailRegex = new Regex("^\\S+@\\S+\\.\\S+$");

        public static bool IsEmailValid(string email)
        {
            // Null is mapped to empty so that the regex does not throw; both checks must pass.
            return _emailRegex.IsMatch(email ?? string.Empty) && new EmailAddressAttribute().IsValid(email);
        }
    }
}
