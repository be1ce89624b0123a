/*
 * Multi-value converter that returns a bool for the login form with proxy fields: address,
 * password, use-proxy flag, proxy URI, domain user and domain password. It returns false at the
 * first rule that fails and true otherwise.
 */
using System;
using System.Windows.Data;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class TextConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var address = values[0]?.ToString();
            var pass = values[1]?.ToString();
            // Anything but a true bool, such as null or the placeholder of an unresolved binding,
            // skips the proxy checks.
            var useproxy = values[2] is bool b && b;
            var uri = values[3]?.ToString();
            var domainUser = values[4]?.ToString();
            var domainPassword = values[5]?.ToString();

            if (address == null || pass == null)
            { return false; }

            if (string.IsNullOrEmpty(address) || string.IsNullOrEmpty(pass))
            { return false; }

            if (pass.Length < 6)
            { return false; }

            if (useproxy)
            {
                if (uri == null || domainUser == null || domainPassword == null)
                { return false; }

                if (string.IsNullOrEmpty(uri) || string.IsNullOrEmpty(domainUser) || string.IsNullOrEmpty(domainPassword))
                { return false; }

                if (!Uri.IsWellFormedUriString(uri, UriKind.Absolute))
                { return false; }
            }

            return true;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        { throw new NotSupportedException(); }
    }
}
