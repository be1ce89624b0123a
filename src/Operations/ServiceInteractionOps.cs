/*
 * Reaches the licensing service for the installer. CheckIfOnInternet sends a HEAD request to a
 * check link, first directly and then through the registry proxy with stored credentials, and when
 * the proxy works it stores the proxy address and credentials in Global. GetIPAddress,
 * GetClientToken and the two update methods read those Global values so that every WebClient goes
 * through the same proxy. GetClientToken caches the access token in Global, and the update methods
 * post JSON with that token as a bearer header. Network failures are swallowed or turned into
 * false instead of being thrown.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    static class ServiceInteractionOps
    {
        /// <summary>
        /// Returns true only when a HEAD request to the check link answers 200 OK, either directly
        /// or through the proxy. It first makes sure Newtonsoft.Json.dll sits beside the executing
        /// assembly, extracting it from an embedded resource if it is absent. If that extraction
        /// fails, the machine counts as offline.
        /// </summary>
        internal static bool CheckIfOnInternet()
        {
            string InternetCheckLink = Common.GetResourceString("InternetCheckLink");
            if (!File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Newtonsoft.Json.dll")))
            {
                if (!Xtraction
                    .ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                           "GrapeCity.Installers.EvteVexWebInstaller.dll.Newtonsoft.Json.dll", "Newtonsoft.Json.dll", false))
                {
                    return false;
                }
            }
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(InternetCheckLink);
                // A timeout of -1 means no time limit, so this call waits as long as the
                // connection stays open.
                request.Timeout = -1;
                request.KeepAlive = true;
                request.Method = "HEAD";
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    // A direct reply other than 200 that does not throw returns false here without
                    // trying the proxy. Only an exception, such as the WebException that
                    // GetResponse throws for error statuses, reaches the proxy path.
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch
            {
                string proxyHost = "";
                int port = 0;
                // No proxy from RegistryOps.CheckIfProxy, or no stored credential for that host
                // and port, ends the check as offline.
                if (!RegistryOps.CheckIfProxy(out proxyHost, out port))
                    return false;
                string user, password;
                if (!CredentialOps.GetCredential(proxyHost, port, out user, out password))
                    return false;
                WebProxy WebProxyObject = new WebProxy($"{proxyHost}:{port}", true) { Credentials = new NetworkCredential(user, password) };
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(InternetCheckLink);
                request.Proxy = WebProxyObject;
                request.Timeout = -1;
                request.KeepAlive = true;
                request.Method = "HEAD";
                try
                {
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode != HttpStatusCode.OK) return false;
                        // These Global values are set only after the proxied request returns 200.
                        // Every later request in both classes reuses them whenever ProxyUri is
                        // non-empty.
                        Global.ProxyUri = $"{proxyHost}:{port}";
                        Global.DomainUser = user;
                        Global.DomainUserPassword = password;
                        return true;
                    }
                }
                catch { return false; }
            }
        }

        /// <summary>
        /// Returns the cached Global.IPAddress if it is set. Otherwise, when online, it tries the
        /// IPLink, IPLink1, IPLink2 and IPLink3 resources in order, and a failing link falls
        /// through to the next. The first non-empty reply is kept after newlines are removed and it
        /// is trimmed. If none succeeds, the result may be empty or null, so a later call retries
        /// the whole sequence.
        /// </summary>
        internal static string GetIPAddress()
        {
            if(!string.IsNullOrEmpty(Global.IPAddress))
            {
                return Global.IPAddress;
            }
            try
            {
                if (CheckIfOnInternet())
                {
                    WebClient wc = new WebClient();
                    if (!string.IsNullOrEmpty(Global.ProxyUri))
                    {
                        WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                        {
                            Credentials = new NetworkCredential(Global.DomainUser,
                                                                Global.DomainUserPassword)
                        };
                        wc.Proxy = WebProxyObject;
                    }
                    try
                    {
                        Global.IPAddress =
                            wc.DownloadString(Common.GetResourceString("IPLink"))
                              .Replace("\n", "")
                              .Trim();
                        if (!string.IsNullOrEmpty(Global.IPAddress))
                        {
                            return Global.IPAddress;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    try
                    {
                        Global.IPAddress =
                            wc.DownloadString(Common.GetResourceString("IPLink1"))
                              .Replace("\n", "")
                              .Trim();
                        if (!string.IsNullOrEmpty(Global.IPAddress))
                        {
                            return Global.IPAddress;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    try
                    {
                        Global.IPAddress =
                            wc.DownloadString(Common.GetResourceString("IPLink2"))
                              .Replace("\n", "")
                              .Trim();
                        if (!string.IsNullOrEmpty(Global.IPAddress))
                        {
                            return Global.IPAddress;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                    try
                    {
                        Global.IPAddress =
                            wc.DownloadString(Common.GetResourceString("IPLink3"))
                              .Replace("\n", "")
                              .Trim();
                        if (!string.IsNullOrEmpty(Global.IPAddress))
                        {
                            return Global.IPAddress;
                        }
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }
            return Global.IPAddress;
        }

        /// <summary>
        /// The assembly version is stamped on mcInfo even when offline. The JSON post to
        /// api/UpdateUserMachine happens only after a successful online check and token request. On
        /// success, GetClientToken returns the token through tokenOrError, so the
        /// non-empty test gates the upload on having a token. Upload failures are ignored.
        /// </summary>
        internal static void UpdateMachineInfo(MachineInfo mcInfo)
        {
            mcInfo.SourceVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            if (!CheckIfOnInternet()) return;

            string tokenOrError = string.Empty;
            if (!GetClientToken(out tokenOrError)) return;
            if (!string.IsNullOrEmpty(tokenOrError))
            {
                string UrlString = $"{service1Url}/api/UpdateUserMachine";
                string serdata = JsonConvertOps.SerializeMachineInfo(mcInfo);
                WebClient wc = new WebClient();
                if (!string.IsNullOrEmpty(Global.ProxyUri))
                {
                    WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                    {
                        Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                    };
                    wc.Proxy = WebProxyObject;
                }
                wc.Headers.Add("authorization", "bearer " + tokenOrError);
                wc.Headers.Add("content-type", "application/json");
                try
                {
                    wc.UploadString(UrlString, serdata);
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// CheckIfOnInternet runs first because any proxy it finds is stored in Global and applied
        /// to the WebClient below. The post to the TransInfoUrl path happens only when the machine is
        /// online and GetClientToken succeeds with a non-empty token. Upload failures are swallowed.
        /// </summary>
        internal static void UpdateTransactionInfo(TransactionInfo transinfo)
        {
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            bool isOnInternet = CheckIfOnInternet();

            string tokenOrError = string.Empty;
            bool isAuthorized = GetClientToken(out tokenOrError);

            if (isOnInternet && isAuthorized && !string.IsNullOrEmpty(tokenOrError))
            {
                string UrlString = $"{service1Url}/{Common.GetResourceString("TransInfoUrl")}";
                string serdata = JsonConvertOps.SerializeTransInfo(transinfo);
                WebClient wc = new WebClient();
                if (!string.IsNullOrEmpty(Global.ProxyUri))
                {
                    WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                    {
                        Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                    };
                    wc.Proxy = WebProxyObject;
                }
                wc.Headers.Add("authorization", "bearer " + tokenOrError);
                wc.Headers.Add("content-type", "application/json");
                try
                {
                    wc.UploadString(UrlString, serdata);
                }
                catch { }
            }
        }
        /// <summary>
        /// Returns the cached Global.ClientToken when present. Otherwise it form-posts a
        /// client-credentials request to identity/connect/token, setting Global.TokenStartTime for
        /// any reply. A reply containing "access_token" is parsed by JsonConvertOps.GetToken,
        /// cached in Global and logged as success. Any other reply returns false with an empty
        /// clientToken. An exception returns false with clientToken holding the exception message,
        /// which callers pass on as their service message.
        /// </summary>
        internal static bool GetClientToken(out string clientToken)
        {
            clientToken = string.Empty;
            if(!string.IsNullOrEmpty(Global.ClientToken))
            {
                clientToken = Global.ClientToken;
                return true;
            }
            string UrlString = $"{service1Url}/identity/connect/token";
            NameValueCollection form = new NameValueCollection();
            form.Add("client_id", clientID);
            form.Add("client_secret", clientSecret);
            form.Add("grant_type", "client_credentials");
            form.Add("scope", scope);
            form.Add("Content-Length", "3495");

            WebClient wc = new WebClient();
            if (!string.IsNullOrEmpty(Global.ProxyUri))
            {
                WebProxy WebProxyObject = new WebProxy(Global.ProxyUri, true)
                {
                    Credentials = new NetworkCredential(Global.DomainUser, Global.DomainUserPassword)
                };
                wc.Proxy = WebProxyObject;
            }
            try
            {
                byte[] response = wc.UploadValues(UrlString, form);
                // Encoding.Default is the system ANSI code page on .NET Framework, so the reply is
                // decoded with that code page.
                string reply = Encoding.Default.GetString(response);
                Global.TokenStartTime = DateTime.Now;
                if (reply.Contains("access_token"))
                {
                    Global.ClientToken = JsonConvertOps.GetToken(reply);
                    clientToken = Global.ClientToken;
                    Global.AddToXmlLog("Getting Access Token", "true");
                    return true;
                }
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Getting Access Token", "false");
                Global.AddToXmlLog("Exception", ex.Message);
                clientToken = ex.Message;
            }
            return false;
        }
        /// <summary>
        /// ServiceOneCustomerInteractionOps keeps its own set of these constants, so changing them
        /// here does not affect that class.
        /// </summary>
        private const string service1Url = "https://service.example:44300";
        private const string clientID = "YOUR_CLIENT_ID";
        private const string clientSecret = "YOUR_CLIENT_SECRET";
        private const string scope = "SupportOne";
    }
}
