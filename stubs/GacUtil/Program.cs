// Stands in for gacutil.exe of the .NET Framework SDK, which no package registry serves. Does what the installer asks,
// /i "<dll>" and /u "<assembly name>", through the Framework's own GAC API; prints messages from gacutlrc.dll beside it.
using System;
using System.Collections.Generic;
using System.EnterpriseServices.Internal;
using System.IO;
using System.Reflection;
using System.Resources;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || (args[0] != "/i" && args[0] != "/u"))
        {
            Say("Usage", "");
            return 1;
        }
        try
        {
            var publish = new Publish();
            if (args[0] == "/i")
            {
                string path = Path.GetFullPath(args[1]);
                publish.GacInstall(path);
                bool done = FindInGac(AssemblyName.GetAssemblyName(path).Name).Count > 0;
                Say(done ? "Installed" : "NotInstalled", args[1]);
                return done ? 0 : 1;
            }
            List<string> files = FindInGac(args[1]);
            foreach (string file in files)
                publish.GacRemove(file);
            bool removed = FindInGac(args[1]).Count == 0;
            Say(files.Count == 0 ? "NotFound" : removed ? "Removed" : "NotRemoved", args[1]);
            return removed ? 0 : 1;
        }
        catch (Exception ex)
        {
            Say("Failed", ex.Message);
            return 1;
        }
    }

    /// <summary>The GAC files of every version of an assembly, by its simple name.</summary>
    static List<string> FindInGac(string name)
    {
        name = name.Split(',')[0].Trim();
        var files = new List<string>();
        string windir = Environment.GetEnvironmentVariable("windir");
        foreach (string root in new[] { @"Microsoft.NET\assembly", "assembly" })
            foreach (string gac in new[] { "GAC_MSIL", "GAC_32", "GAC_64", "GAC" })
            {
                string dir = Path.Combine(Path.Combine(Path.Combine(windir, root), gac), name);
                if (!Directory.Exists(dir)) continue;
                foreach (string version in Directory.GetDirectories(dir))
                    if (File.Exists(Path.Combine(version, name + ".dll")))
                        files.Add(Path.Combine(version, name + ".dll"));
            }
        return files;
    }

    /// <summary>Prints the message named by key from gacutlrc.dll, or the key itself when that is absent.</summary>
    static void Say(string key, string arg)
    {
        string format = key + " {0}";
        try
        {
            var dll = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "gacutlrc.dll"));
            format = new ResourceManager("gacutlrc.Messages", dll).GetString(key) ?? format;
        }
        catch (Exception)
        {
        }
        Console.WriteLine(format, arg);
    }
}
