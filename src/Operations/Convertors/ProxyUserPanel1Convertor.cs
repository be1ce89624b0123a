/*
 * Picks the proxy panel's button style from three bound values: an address in values[0] and two
 * more fields in values[1] and values[2]. An empty address gives the enabled style, so the panel
 * may be left blank. Otherwise the address must be a well-formed absolute URI and both other
 * fields must be non-empty.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class ProxyUserPanel1Convertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string serverAddress = values[0].ToString();
                if (string.IsNullOrEmpty(serverAddress))
                    return Application.Current.Resources["Wizard1BtnStyleEnabled"] as Style;
                else
                {
                    if (!Uri.IsWellFormedUriString(serverAddress, UriKind.Absolute))
                        throw new Exception();
                    else if (string.IsNullOrEmpty(values[1].ToString()))
                        throw new Exception();
                    else if (string.IsNullOrEmpty(values[2].ToString()))
                        throw new Exception();
                }
            }        
            catch
            {
                return Application.Current.Resources["Wizard1BtnStyleDisabled"] as Style;
            }
            return Application.Current.Resources["Wizard1BtnStyleEnabled"] as Style;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
