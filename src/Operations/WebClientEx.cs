using System;
using System.Collections.Specialized;
using System.Net;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    internal class WebClientEx : WebClient
    {
        /// <summary>
        /// Posts "name=value" fields as an application/x-www-form-urlencoded form, through the proxy in Global.
        /// </summary>
        internal static void SendRequest(string url, string[] postFields)
        {
            var values = new NameValueCollection();
            foreach (var field in postFields)
            {
                var parts = field.Split(new[] { '=' }, 2);
                values.Add(parts[0], parts.Length > 1 ? parts[1] : "");
            }
            using (var client = new WebClientEx { Proxy = Common.GetProxy() })
            {
                try
                {
                    client.UploadValues(url, "POST", values);
                }
                catch (Exception ex)
                {
                    Global.AddToXmlLog("Sending request to " + url, "false");
                    Global.AddToXmlLog("Exception", ex.Message);
                }
            }
        }
    }
}
