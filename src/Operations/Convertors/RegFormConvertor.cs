/*
 * Multi-value converter that picks the enabled or disabled wizard button style from the
 * registration form's eight bound values. Each rule throws when it fails, and one catch maps every
 * exception to the disabled style, including parse errors and null values. The proxy details come
 * from Global, not from the bound values, so changing only them does not rerun the converter.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class RegFormConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (string.IsNullOrEmpty(values[0].ToString()))
                {
                    throw new Exception();
                }
                if (string.IsNullOrEmpty(values[1].ToString()))
                {
                    throw new Exception();
                }

                var serialNumber = values[2].ToString();
                if (string.IsNullOrEmpty(serialNumber))
                {
                    throw new Exception();
                }

                // The serial must have at least ten characters before it is parsed.
                if (serialNumber.Length < 10)
                {
                    throw new Exception();
                }

                // Parsing throws unless the text is a whole number within the long range, so
                // "1234567890" passes and "12345abcde" disables the button.
                var serialnum = long.Parse(serialNumber);

                if (string.IsNullOrEmpty(values[3].ToString()))
                {
                    throw new Exception();
                }

                // Index 4 holds the email address, while index 3 only has to be non-empty.
                if (!MiscOps.IsEmailValid(values[4].ToString()))
                {
                    throw new Exception();
                }

                var pass = values[5].ToString();
                if (string.IsNullOrEmpty(pass))
                {
                    throw new Exception();
                }
                if (pass.Length < 6)
                {
                    throw new Exception();
                }

                var confirmPass = values[6].ToString();
                if (string.IsNullOrEmpty(confirmPass))
                {
                    throw new Exception();
                }
                // The comparison is ordinal and case-sensitive, so "Secret1" and "secret1" do not
                // match.
                if (pass != confirmPass)
                {
                    throw new Exception();
                }

                bool isProxy = System.Convert.ToBoolean(values[7]);
                // The proxy settings count only when the flag at index 7 is true; then the URI
                // must be absolute and well formed, and both domain fields must be non-empty.
                if (isProxy)
                {
                    if (string.IsNullOrEmpty(Global.ProxyUri))
                    {
                        throw new Exception();
                    }

                    if (!Uri.IsWellFormedUriString(Global.ProxyUri, UriKind.Absolute))
                    {
                        throw new Exception();
                    }

                    if (string.IsNullOrEmpty(Global.DomainUser) ||
                        string.IsNullOrEmpty(Global.DomainUserPassword))
                    {
                        throw new Exception();
                    }
                }
            }
            catch (Exception)
            {
                return Application.Current.Resources["Wizard1BtnStyleDisabled"] as System.Windows.Style;
            }

            return Application.Current.Resources["Wizard1BtnStyleEnabled"] as System.Windows.Style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
