// Stands in for the licence-activation program and the licence server behind it, which cannot be had:
// it reports no installed keys and refuses every activation, deactivation and evaluation licence.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace C1LicenseActivation
{
    /// <summary>The installer's ApplicationExitCode values this program ends with.</summary>
    enum ExitCode { BadOrMissingParameters = 2, FailedToDeactivate = 4, ActivationDenied = 11, EvalLicenseFailed = 13 }

    public class QueryKeys
    {
        /// <summary>Licence keys installed on this machine, as "key;product": none.</summary>
        public static string[] GetInstalledKeys()
        {
            return new string[0];
        }
    }

    public class Form1
    {
        /// <summary>The authorization number of this machine (digits of a hash of its name).</summary>
        public static string GetAuthCode()
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                return (BitConverter.ToUInt32(hash, 0) % 100000000).ToString("D8");
            }
        }
    }

    static class Program
    {
        /// <summary>/as:key /u:name /c:company [/au:authnum:code] | /s:key | /eval</summary>
        static int Main(string[] args)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string last = null;
            foreach (string arg in args)
            {
                if (arg.StartsWith("/"))
                {
                    int colon = arg.IndexOf(':');
                    last = colon < 0 ? arg.Substring(1) : arg.Substring(1, colon - 1);
                    options[last] = colon < 0 ? "" : arg.Substring(colon + 1);
                }
                else if (last != null)
                    options[last] += " " + arg; // an unquoted value with spaces
                else
                    return Refuse(ExitCode.BadOrMissingParameters, "Bad or missing parameters.");
            }

            string key;
            if (options.Count == 1 && options.ContainsKey("eval"))
                return Refuse(ExitCode.EvalLicenseFailed, "Evaluation licence refused: no licence server is available.");
            if (options.Count == 1 && options.TryGetValue("s", out key) && key.Length > 0)
                return Refuse(ExitCode.FailedToDeactivate, "Deactivation refused: no licence server is available.");
            if (options.TryGetValue("as", out key) && key.Length > 0 && options.ContainsKey("u") && options.ContainsKey("c")
                && options.Count == (options.ContainsKey("au") ? 4 : 3))
                return Refuse(ExitCode.ActivationDenied, "Activation refused: no licence server is available.");
            return Refuse(ExitCode.BadOrMissingParameters, "Bad or missing parameters.");
        }

        static int Refuse(ExitCode code, string reason)
        {
            Console.Error.WriteLine(reason);
            return (int)code;
        }
    }
}
