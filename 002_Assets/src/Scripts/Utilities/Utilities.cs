using System.Text.RegularExpressions;

namespace Meldaren.Utilities
{
    public static class Utilities
    {
        // local-part@domain.tld: the local part of letters, digits and . ! # $ % & ' * + / = ? ^ _ ` { | } ~ -
        // with no dot at either end and no two dots together; the domain of dot-separated labels (letters, digits,
        // inner hyphens) ending in a top-level domain of two letters or more. No spaces anywhere.
        private static readonly Regex EmailPattern = new Regex(
            @"^(?!\.)(?!.*\.\.)[A-Za-z0-9!#$%&'*+/=?^_`{|}~.-]{1,64}(?<!\.)@(?:[A-Za-z0-9](?:[A-Za-z0-9-]{0,61}[A-Za-z0-9])?\.)+[A-Za-z]{2,63}$",
            RegexOptions.CultureInvariant);

        // Whether the text the player typed is an e-mail address the backend can use (registration, profile,
        // support and prize-claim forms).
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 254)
                return false;
            return EmailPattern.IsMatch(email);
        }
    }
}
