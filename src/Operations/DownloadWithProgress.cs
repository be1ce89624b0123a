/*
 * Starts one asynchronous WebClient download per call through Common.GetProxy. Progress is relayed
 * only when the whole percentage changes. On completion the client is disposed, any error goes to
 * the XML log, and success is reported as DownloadResult.
 */
using System;
using System.Net;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Downloads a file asynchronously through the proxy in Global, raising DownloadProgressArg and DownloadCompletedArg.
    /// </summary>
    internal class DownloadWithProgress
    {
        internal event EventHandler ProgressChanged;
        internal event EventHandler ProgressCompleted;

        /// <summary>
        /// Starts at -1 so that the first report, even 0%, is passed on.
        /// </summary>
        private int _lastPercent = -1;

        internal void DownloadFile(string url, string destination)
        {
            var client = new WebClient { Proxy = Common.GetProxy() };
            client.DownloadProgressChanged += (s, e) =>
            {
                if (e.ProgressPercentage == _lastPercent) return;
                _lastPercent = e.ProgressPercentage;
                ProgressChanged?.Invoke(this, new DownloadProgressArg { Destination = destination, DownloadProgress = e.ProgressPercentage.ToString() });
            };
            client.DownloadFileCompleted += (s, e) =>
            {
                // Disposed here because DownloadFileAsync returned long before the file finished.
                client.Dispose();
                if (e.Error != null)
                    Global.AddToXmlLog("Exception", e.Error.Message);
                // A cancelled download and a failed one both report false.
                ProgressCompleted?.Invoke(this, new DownloadCompletedArg { Destination = destination, DownloadResult = e.Error == null && !e.Cancelled });
            };
            client.DownloadFileAsync(new Uri(url), destination);
        }
    }
}
