/*
 * Multi-value converter that returns the enabled wizard button style only for a well-formed email
 * at index 0 and a password of at least six characters at index 1. Otherwise it returns the
 * disabled style.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class LoginFormConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var address = values[0].ToString();
            if (string.IsNullOrEmpty(address))
            {
                return Application.Current.Resources["Wizard1BtnStyleDisabled"] as System.Windows.Style;
            }
            try
            {
                // The MailAddress constructor throws on a malformed address, which sends control
                // to the catch.
                MailAddress m = new MailAddress(address);
                var parts = address.Split(new char[] { '@' });

                if (m.Address != address || !parts[1].Contains(".") || parts[1].EndsWith("."))
                {
                    throw new Exception();
                }
                var pass = values[1].ToString();
                if (pass.Length < 6)
                {
                    return Application.Current.Resources["Wizard1BtnStyleDisabled"] as System.Windows.Style;
                }
            }
            catch //address validation is failed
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
