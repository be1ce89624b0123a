/*
 * Describes one download: source URI, destination, file name, extract location, product name,
 * image, and a completion flag.
 */
using System;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    // 容器 URL
    internal class UrlContainer
    {
        internal Uri Source { get; set; }
        internal string Destination { get; set; }
        internal bool DownloadCompleted { get; set; }
        internal string FileName { get; set; }
        internal string ExtractLoc { get; set; }
        internal string ProductName { get; set; }
        internal string DownloadImage { get; set; }
    }
}
