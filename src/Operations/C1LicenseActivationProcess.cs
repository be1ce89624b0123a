/*
 * Wraps an external activation executable from the common files folder in two ways. It loads the
 * executable as a managed assembly and calls its public static methods through reflection to read
 * installed keys or produce an authorization code. It also runs the executable as a child process
 * with caller-supplied arguments. StartProcess blocks until the child exits, stores the exit code
 * in AppExitCode and reports success for three codes. GetErrorMessageString then maps that stored
 * code to a resource string, so it only means something after StartProcess. The child's exit,
 * output and error events are forwarded to the public events of the same kind.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System.Windows;
using System.Security.Principal;

namespace GrapeCity.Installers.EvteVexWebInstaller.Operations
{
    public class C1LicenseActivationProcess
    {
        /// <summary>
        /// Created anew by each StartProcess call; only the most recent child process is held.
        /// </summary>
        Process _actProc;
        /// <summary>
        /// Backing field for AuthorizationNumber; CreateAuthorizationNumber also overwrites it,
        /// with null when its lookup fails.
        /// </summary>
        string _sAuthCode;

        public event DataReceivedEventHandler ActivationOutputDataReceived;
        public event DataReceivedEventHandler ActivationErrorDataReceived;
        public event EventHandler ActivationExited;

        /// <summary>
        /// Computed once per instance by the static helper, before any constructor body runs; both
        /// the reflection loads and the child process use this path.
        /// </summary>
        string _c1LicxExePath = GetLicenseActivationExePath();

        /// <summary>
        /// Returns null, not an empty array, in four cases: the type or the method is missing, the
        /// result is not a string array, or any step throws (the catch discards every exception).
        /// Callers must handle null.
        /// </summary>
        public string[] GetInstalledKeyList()
        {
            string[] keyList = null;

            try
            {
                // Assembly.LoadFrom loads the executable into the current application domain, and
                // a later call with the same path reuses the loaded assembly.
                Assembly licxAssembly = Assembly.LoadFrom(this._c1LicxExePath);
                if (null != licxAssembly)
                {
                    Type classType = licxAssembly.GetType("C1LicenseActivation.QueryKeys");
                    if (null != classType)
                    {
                        BindingFlags mBindingFlags = BindingFlags.Static | BindingFlags.Public;
                        MethodInfo mInfo = classType.GetMethod("GetInstalledKeys", mBindingFlags);

                        if (null != mInfo)
                        {
                            // A null target and null arguments fit only a static, parameterless
                            // method; "as" gives null instead of throwing when the return type
                            // differs.
                            keyList = mInfo.Invoke(null, null) as string[];
                        }
                    }
                }
            }
            catch
            {
            }

            return keyList;
        }

        /// <summary>
        /// Joins the common files folder with a fixed relative path without checking that the file
        /// exists.
        /// </summary>
        public static string GetLicenseActivationExePath()
        {
            return System.IO.Path.Combine(
                        Misc.GetCommonFilesPath(), @"ComponentOne Shared\C1LicenseActivation.exe");
        }

        //string AuthorizationNumber
        public string AuthorizationNumber
        {
            set
            {
                this._sAuthCode = value;
            }

            get
            {
                return this._sAuthCode;
            }
        }


        //string ActivationCode
        public string ActivationCode { set; get; }


        //PersonalDetail UserDetail
        internal PersonalDetail UserDetail { set; get; }

        public ApplicationExitCode AppExitCode { set; get; }

        public ActivationAction Action { set; get; }

        /// <summary>
        /// Handlers are attached before Start, and EnableRaisingEvents is set so that Exited is
        /// raised at all. WaitForExit blocks the calling thread for the whole activation run.
        /// </summary>
        public Boolean StartProcess(string args)
        {
            _actProc = new Process();

            _actProc.EnableRaisingEvents = true;
            _actProc.OutputDataReceived += new DataReceivedEventHandler(ProcessActivation_OutputDataReceived);
            _actProc.ErrorDataReceived += new DataReceivedEventHandler(ProcessActivation_ErrorDataReceived);
            _actProc.Exited += new EventHandler(ProcessActivation_Exited);

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = _c1LicxExePath;
            startInfo.CreateNoWindow = true;
            // UseShellExecute must be false to run the file directly, and CreateNoWindow only
            // takes effect in that mode.
            startInfo.UseShellExecute = false;
            startInfo.Arguments = args;
            _actProc.StartInfo = startInfo;

            _actProc.Start();
            _actProc.WaitForExit();

            // The raw exit code is cast without a range check; an undefined value stays as is and
            // falls to the default branch of GetErrorMessageString.
            AppExitCode = (ApplicationExitCode)(_actProc.ExitCode);
            // Deactivation also counts as success, so false means the code is something other than
            // LicenseActivated, LicenseDeactivated or EvalLicenseActivated.
            if (AppExitCode != ApplicationExitCode.LicenseActivated &&
                AppExitCode != ApplicationExitCode.LicenseDeactivated &&
                AppExitCode != ApplicationExitCode.EvalLicenseActivated)
            {
                return false;
            }
            else
            {

                return true;
            }
        }



        /// <summary>
        /// Reads the code left by the last StartProcess. LicenseActivated and EvalLicenseActivated
        /// give an empty string. Codes without a case, LicenseDeactivated among them, get the
        /// FailedToActivate text. Each lookup needs Application.Current and the resource key; a
        /// missing key makes ToString throw.
        /// </summary>
        public string GetErrorMessageString()
        {
            String sErrorString = string.Empty;

            switch (this.AppExitCode)
            {
                case ApplicationExitCode.WininetError:
                    sErrorString = System.Windows.Application.Current.Resources["WininetError"].ToString();
                    break;
                case ApplicationExitCode.BadOrMissingParameters:
                    sErrorString = System.Windows.Application.Current.Resources["BadOrMissingParameters"].ToString();
                    break;
                case ApplicationExitCode.LicenseActivated:
                    sErrorString = string.Empty;
                    break;
                case ApplicationExitCode.OutOfMemory:
                    sErrorString = System.Windows.Application.Current.Resources["OutOfMemory"].ToString();
                    break;
                case ApplicationExitCode.ActivationServerError:
                    sErrorString = System.Windows.Application.Current.Resources["ActivationServerError"].ToString();
                    break;
                case ApplicationExitCode.InvalidSerialNumber:
                    sErrorString = System.Windows.Application.Current.Resources["InvalidSerialNumber"].ToString();
                    break;
                case ApplicationExitCode.ActivationDenied:
                    sErrorString = System.Windows.Application.Current.Resources["ActivationDenied"].ToString();
                    break;
                case ApplicationExitCode.EvalLicenseActivated:
                    sErrorString = string.Empty;
                    break;
                case ApplicationExitCode.EvalLicenseFailed:
                    sErrorString = System.Windows.Application.Current.Resources["EvalLicenseFailed"].ToString();
                    break;
                default:
                    sErrorString = System.Windows.Application.Current.Resources["FailedToActivate"].ToString();
                    break;
            }

            return sErrorString;
        }




        /// <summary>
        /// These forwarders pass on the Process as the sender and raise nothing when no subscriber
        /// exists. Exited arrives on a thread-pool thread, not on the caller's thread.
        /// </summary>
        void ProcessActivation_Exited(object sender, EventArgs e)
        {
            if (ActivationExited != null)
            {
                ActivationExited(sender, e);
            }
        }

        void ProcessActivation_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (ActivationErrorDataReceived != null)
            {
                ActivationErrorDataReceived(sender, e);
            }
        }

        void ProcessActivation_OutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (ActivationOutputDataReceived != null)
            {
                ActivationOutputDataReceived(sender, e);
            }
        }

        /// <summary>
        /// Uses the same reflection pattern as GetInstalledKeyList, against a static GetAuthCode.
        /// The result replaces AuthorizationNumber unconditionally, so any failure leaves it null.
        /// </summary>
        public void CreateAuthorizationNumber()
        {
            string co = null;

            try
            {
                Assembly licxAssembly = Assembly.LoadFrom(_c1LicxExePath);
                if (null != licxAssembly)
                {
                    Type cls = licxAssembly.GetType("C1LicenseActivation.Form1");
                    if (null != cls)
                    {
                        BindingFlags mBindingFlags = BindingFlags.Static | BindingFlags.Public;
                        MethodInfo mInfo = cls.GetMethod("GetAuthCode", mBindingFlags);

                        if (null != mInfo)
                        {
                            co = mInfo.Invoke(null, null) as string;
                        }
                    }
                }
            }
            catch
            {
            }

            this._sAuthCode = co;
        }



    }
}
