/*
 * Picks the proxy panel's button style from three bound values, as the sibling converter does, but
 * here the address in values[0] is required. The enabled style is returned only when the address
 * is a well-formed absolute URI and values[1] and values[2] are non-empty.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class ProxyUserPanelConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // An empty address, a failed check, a null value or a missing index each throws
                // into the empty catch, which falls through to the disabled style.
                string serverAddress = values[0].ToString();
                if (string.IsNullOrEmpty(serverAddress))
                    throw new Exception();
                if (!Uri.IsWellFormedUriString(serverAddress, UriKind.Absolute))
                    throw new Exception();
                if (string.IsNullOrEmpty(values[1].ToString()))
                    throw new Exception();
                if (string.IsNullOrEmpty(values[2].ToString()))
                    throw new Exception();
                return Application.Current.Resources["Wizard1BtnStyleEnabled"] as Style;
            }
            catch
            {
            }
            return Application.Current.Resources["Wizard1BtnStyleDisabled"] as Style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
