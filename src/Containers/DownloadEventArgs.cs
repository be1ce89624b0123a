using System;

namespace GrapeCity.Installers.EvteVexWebInstaller.Containers
{
    /// <summary>
    /// class DownloadProgressArg
    /// </summary>
    public class DownloadProgressArg : EventArgs
    {

        /// <summary>
        /// Gets or sets the download progress.
        /// </summary>
        /// <value>
        /// The download progress.
        /// </value>
        public string DownloadProgress { get; set; }


        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>
        /// The destination.
        /// </value>
        public string Destination { get; set; }
    }

    /// <summary>
    /// class DownloadCompletedArg
    /// </summary>
    public class DownloadCompletedArg : EventArgs
    {
        /// <summary>
        /// Gets or sets a value indicating whether download was SUCCESSFUL.
        /// </summary>
        /// <value>
        ///   <c>true</c> if successful. otherwise, <c>false</c>.
        /// </value>
        public bool DownloadResult { get; set; }

        /// <summary>
        /// Gets or sets the destination.
        /// </summary>
        /// <value>
        /// The destination.
        /// </value>
        public string Destination { get; set; }
    }

    /// <summary>
    /// Class GacContainer.
    /// </summary>
    class GacContainer
    {
        /// <summary>
        /// Gets or sets the DLL path.
        /// </summary>
        /// <value>The DLL path.</value>
        internal string DllPath { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [completed].
        /// </summary>
        /// <value><c>true</c> if [completed]; otherwise, <c>false</c>.</value>
        internal bool Completed { get; set; }
    }

    /// <summary>
    /// Class InstallationUiMessage.
    /// </summary>
    class InstallationUiMessage
    {
        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        internal string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        internal string Message { get; set; }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>
        /// <value>The current step.</value>
        internal Int32 CurrentStep { get; set; }
    }

}
