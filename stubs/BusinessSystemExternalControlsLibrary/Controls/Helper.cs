// Stand-in for the host's BusinessSystemExternalControlsLibrary: small checks on user input. Touches no WPF type.
using System;
using System.Net.Mail;

namespace BusinessSystemExternalControlsLibrary.Controls
{
    public static class Helper
    {
        #region Methods

        /// <summary>
        /// True when the text is one plain e-mail address (local part, "@", a domain with a dot).
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            string trimmed = email.Trim();
            try
            {
                var address = new MailAddress(trimmed);
                if (address.Address != trimmed || !string.IsNullOrEmpty(address.DisplayName))
                    return false;

                string host = address.Host;
                return host.Contains(".") && !host.StartsWith(".") && !host.EndsWith(".");
            }
            catch (FormatException)
            {
                return false;
            }
        }

        #endregion
    }
}
