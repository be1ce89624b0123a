/*
 * Logs a customer in and registers new customers with the licensing service, reporting results
 * through out parameters. Both methods first get a bearer token from
 * ServiceInteractionOps.GetClientToken, which shares its cached token and proxy settings through
 * Global. They then post JSON built by JsonConvertOps through a WebClient that uses the Global
 * proxy when one was found. Each method raises ProgressCompleted before returning, always with
 * empty event arguments, so listeners must read the outcome from the out parameters.
 */
using System;
using System.Net;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal class ServiceOneCustomerInteractionOps
    {
        internal event ProgressCompletedEventHandler ProgressCompleted;

        /// <summary>
        /// Every out parameter gets a default first, so on any failure callers see code "0", ID 0,
        /// empty names and loginSuccess false. Without a token, serviceMsg carries the token error.
        /// A reply whose Code is not 0 copies its Message into serviceMsg and is logged as a
        /// failure. Code 0 fills the customer ID and names from response.Value and sets
        /// loginSuccess. A null company name becomes an empty string. The code parameter stays "0".
        /// </summary>
        internal void GetCustomerID(string passWord, string userName, out string code, out int custID,
                                    out string custFName, out string custLName, out string custCName,
                                    out string serviceMsg, out bool loginSuccess)
        {
            code = "0";
            custID = 0;
            custFName = string.Empty;
            custLName = string.Empty;
            custCName = string.Empty;
            serviceMsg = string.Empty;
            loginSuccess = false;

            string tokenOrError = string.Empty;
            bool isAuthorized = ServiceInteractionOps.GetClientToken(out tokenOrError);
            if (!isAuthorized)
            {
                serviceMsg = tokenOrError;
                OnProgressCompleted(EventArgs.Empty);
                return;
            }
            string UrlString = $"{service1Url}/api/customer/loginforlicense";
            LoginRequest loginRequest = new LoginRequest { UserDetails = userName, Password = passWord };
            string serdata = JsonConvertOps.SerializeLoginInfo(loginRequest);
            using WebClient wc = new WebClient();
            if (!string.IsNullOrEmpty(Global.ProxyUri))
            {
                WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                {
                    Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                };
                wc.Proxy = WebProxyObject;
            }
            // When the token request succeeds, tokenOrError holds the access token,
            // which is why it forms the bearer header.
            wc.Headers.Add("authorization", "bearer " + tokenOrError);
            wc.Headers.Add("content-type", "application/json");

            try
            {
                string reply = wc.UploadString(UrlString, serdata);
                LoginResponse response = JsonConvertOps.DeserializeLoginInfo(reply);
                if (response.Code != 0)
                {
                    serviceMsg = response.Message;
                    Global.AddToXmlLog("Logging with passed credentials", "false");
                    Global.AddToXmlLog("Exception", serviceMsg);
                    OnProgressCompleted(EventArgs.Empty);
                    return;
                }
                custID = response.Value.CustomerId;
                custFName = response.Value.CustomerFirstName;
                custLName = response.Value.CustomerLastName;
                custCName = (response.Value.CustomerCompanyName == null) ? string.Empty: response.Value.CustomerCompanyName;
                serviceMsg = response.Message;
                loginSuccess = true;
                Global.AddToXmlLog("Logging with passed credentials", "true");
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Logging with passed credentials", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                serviceMsg = ex.Message;
                OnProgressCompleted(EventArgs.Empty);
                return;
            }

            OnProgressCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// Defaults are code "0", custID 0 and registered false. Here code is overwritten with the
        /// reply's Code as text, so a reply with Code 3 gives code "3" and puts its Message in
        /// serviceMsg. On code "0", the reply's Value string is parsed as the new customer ID. A
        /// non-numeric Value throws and lands in the catch, which logs a failure and leaves custID
        /// 0 and registered false.
        /// </summary>
        internal void RegisterUser(string fName, string lName, string phone, string company, string email, string password,
                                   out string code, out int custID, out string serviceMsg, out bool registered)
        {
            code = "0";
            serviceMsg = "";
            custID = 0;
            registered = false;

            string tokenOrError = "";
            bool isAuthorized = ServiceInteractionOps.GetClientToken(out tokenOrError);
            if (!isAuthorized)
            {
                serviceMsg = tokenOrError;
                OnProgressCompleted(EventArgs.Empty);
                return;
            }

            string UrlString = $"{service1Url}/api/customer/register";

            CustomerRegistrationRequest reqObj = new CustomerRegistrationRequest()
            {
                CompanyName = company,
                EmailAddress = email,
                FirstName = fName,
                LastName = lName,
                Password = password,
                TelephoneNumber = phone
            };
            string serdata = JsonConvertOps.SerializeCustomerInfo(reqObj);
            using WebClient wc = new WebClient();
            if (!string.IsNullOrEmpty(Global.ProxyUri))
            {
                WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                {
                    Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                };
                wc.Proxy = WebProxyObject;
            }
            wc.Headers.Add("Authorization", "Bearer " + tokenOrError);
            wc.Headers.Add("content-type", "application/json");
            try
            {
                string reply = wc.UploadString(UrlString, serdata);
                RegistrationResponse response = JsonConvertOps.DeserializeRegInfo(reply);
                code = response?.Code.ToString();
                if (string.IsNullOrEmpty(code) || code != "0")
                {
                    serviceMsg = response.Message;
                    Global.AddToXmlLog("Registering user", "false");
                    Global.AddToXmlLog("Exception", serviceMsg);
                    OnProgressCompleted(EventArgs.Empty);
                    return;
                }
                custID = int.Parse(response.Value);
                registered = true;
            }
            catch (Exception ex)
            {
                serviceMsg = ex.Message;
                Global.AddToXmlLog("Registering user", "false");
                Global.AddToXmlLog("Exception", serviceMsg);
                OnProgressCompleted(EventArgs.Empty);
                return;
            }
            Global.AddToXmlLog("Registering user", "true");
            OnProgressCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// The null-conditional call makes raising the event do nothing when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnProgressCompleted(EventArgs e)
        {
            ProgressCompleted?.Invoke(this, e);
        }

        internal delegate void ProgressCompletedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// These constants are separate from those in ServiceInteractionOps, but the token used by
        /// this class still comes from that class and its own constants.
        /// </summary>
        private const string service1Url = "https://service.example:443";
        private const string clientID = "YOUR_CLIENT_ID";
        private const string clientSecret = "YOUR_CLIENT_SECRET";
        private const string scope = "SupportOne";
    }
}
