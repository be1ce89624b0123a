/*
 * Copies an embedded resource to disk in fixed-size chunks on the caller's thread. ProgressChanged
 * is raised each time the whole percentage rises, and ProgressCompleted is raised once at the end,
 * whether the copy worked or not. The events carry no data, so handlers read Progress and Success.
 */
using System;
using System.IO;
using System.Reflection;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    /// <summary>
    /// Copies an embedded resource ("file://" + manifest name) to a file, reporting the percentage done.
    /// </summary>
    internal class ExtractionWithProgress
    {
        internal event EventHandler ProgressChanged;
        internal event EventHandler ProgressCompleted;

        internal decimal Progress { get; private set; }
        internal bool Success { get; private set; }

        internal void Extract(string sourcePath, string destination)
        {
            var name = sourcePath.Replace("file://", "").Trim();
            try
            {
                using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
                {
                    // A missing resource becomes an exception, so it is logged and Success is set
                    // to false.
                    if (input == null) throw new FileNotFoundException("The stream is null", name);
                    using (var output = new FileStream(destination, FileMode.Create))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            output.Write(buffer, 0, read);
                            done += read;
                            // For example, 40,960 of 1,000,000 bytes gives Truncate(4.096) = 4.
                            // Progress starts at 0, so 0% is never raised. An empty resource skips
                            // the loop, so no division by zero occurs.
                            var percent = Math.Truncate(done * 100m / input.Length);
                            if (percent == Progress) continue;
                            Progress = percent;
                            ProgressChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
                Success = true;
            }
            catch (Exception ex)
            {
                Global.AddToXmlLog("Extracting " + name + " to " + destination, "false");
                Global.AddToXmlLog("Exception", ex.Message);
                Success = false;
            }
            // Raised after either outcome, so handlers must check Success.
            ProgressCompleted?.Invoke(this, EventArgs.Empty);
        }
    }
}
