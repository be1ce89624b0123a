/*
 * Decides whether a registration field's validation marker is shown. values[0] names the field
 * being checked, and values[1] to values[4] hold first name, last name, phone number and company.
 * A failed rule throws and the catch returns Visible; a passing field, or a label matching no
 * case, returns Hidden. The form may be left entirely empty, because each field is only demanded
 * once some other field has text.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations.Convertors
{
    public class RegFormValConvertor : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                string param = values[0] != null ? values[0].ToString() : null;
                string fname = values[1] != null ? values[1].ToString() : null;
                string lname = values[2] != null ? values[2].ToString() : null;
                string phoneNumber = values[3] != null ? values[3].ToString() : null;
                string company = values[4] != null ? values[4].ToString() : null;

                switch (param)
                {
                    case "First Name*":
                        // First name passes when filled, or when last name, phone and company are
                        // all empty. For example, a filled company with an empty first name shows
                        // the marker.
                        if (((string.IsNullOrEmpty(lname) && string.IsNullOrEmpty(phoneNumber) && string.IsNullOrEmpty(company)) || !string.IsNullOrEmpty(fname))) { }
                        else
                            throw new Exception();
                        break;

                    case "Last Name*":
                        if (((string.IsNullOrEmpty(fname) && string.IsNullOrEmpty(phoneNumber) && string.IsNullOrEmpty(company)) || !string.IsNullOrEmpty(lname))) { }
                        else
                            throw new Exception();
                        break;
                    case "Phone Number*":
                        // A filled phone needs at least 10 characters that long.Parse accepts.
                        // "12345" fails on length and "555-123-4567" fails in parsing, so both
                        // give Visible.
                        if (!string.IsNullOrEmpty(phoneNumber))
                        {
                            if (phoneNumber.Length >= 10)
                                long.Parse(phoneNumber);
                            else
                                throw new Exception();
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(fname) || !string.IsNullOrEmpty(lname) || !string.IsNullOrEmpty(company))
                                throw new Exception();
                        }
                        break;
                    case "Company*":
                        // Company is required only when any other field has text; with every field
                        // empty it passes.
                        if (!string.IsNullOrEmpty(fname) || !string.IsNullOrEmpty(lname) || !string.IsNullOrEmpty(phoneNumber))
                        {
                            if (string.IsNullOrEmpty(company))
                                throw new Exception();
                        }
                        break;
                }
            }
            catch
            {
                return Visibility.Visible;
            }
            return Visibility.Hidden;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
