using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace GrapeCity.Installers.EvteVexWebInstaller.Threading
{
    /// <summary>
    /// A thread whose processor affinity is applied by the thread itself when it starts.
    /// </summary>
    internal class CustomThread
    {
        internal CustomThread(ThreadStart start)
        {
            ManagedThread = new Thread(() =>
            {
                Thread.BeginThreadAffinity();
                ApplyAffinity();
                start();
                Thread.EndThreadAffinity();
            });
        }

        internal Thread ManagedThread { get; }

        /// <summary>Bit mask of the processors the thread may run on; 0 leaves the default.</summary>
        internal int ProcessorAffinity { get; set; }

        internal DateTime StartTime { get; set; }

        internal void Start()
        {
            ManagedThread.Start();
        }

        private void ApplyAffinity()
        {
            if (ProcessorAffinity == 0) return;
            try
            {
#pragma warning disable CS0618 // the OS thread id is what ProcessThread.Id holds
                var id = AppDomain.GetCurrentThreadId();
#pragma warning restore CS0618
                var thread = Process.GetCurrentProcess().Threads.Cast<ProcessThread>().FirstOrDefault(t => t.Id == id);
                if (thread != null)
                    thread.ProcessorAffinity = (IntPtr)ProcessorAffinity;
            }
            catch (Exception)
            {
                // Affinity is only a scheduling hint; the thread runs on any processor without it.
            }
        }
    }
}
