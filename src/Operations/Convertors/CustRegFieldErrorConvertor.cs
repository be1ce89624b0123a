/*
 * Multi-value converter that turns the registration fields into a Visibility, reading email,
 * password, confirmation and a fourth value in that order. Every failed check throws, and so does
 * a null value whose ToString is called; the catch turns all of these into Hidden.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Data;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class CustRegFieldErrorConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string address = values[0].ToString();

                if (string.IsNullOrEmpty(address))
                {
                    throw new Exception();
                }
                if (!MiscOps.IsEmailValid(address))
                {
                    throw new Exception();
                }

                var pass = values[1].ToString();
                // Six characters is the minimum, so "abcde" fails here and "abcdef" continues.
                if (pass.Length < 6)
                {
                    throw new Exception();
                }

                var confirmPass = values[2].ToString();
                if (pass != confirmPass)
                {
                    throw new Exception();
                }

                // Visible comes back only when every earlier check passes and this fourth value is
                // empty; a non-empty value falls through to Hidden.
                var mac = values[3].ToString();
                if (string.IsNullOrEmpty(mac))
                {
                    return Visibility.Visible;
                }
            }
            catch
            {
                return Visibility.Hidden;
            }

            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
