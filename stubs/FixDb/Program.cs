// Stands in for the maker's sample-database path fixer, which no package registry serves.
// FixRDNW -dir "<folder>" -dbfile "<file name>" [-mydoc] -newpath "<folder>": in every text file under -dir, each path
// that ends with the database file name is replaced by <Documents (with -mydoc)>\<newpath>\<file name>. Exits 0.
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        string dir = null, db = null, newPath = "";
        bool myDoc = false;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i].ToLowerInvariant())
            {
                case "-dir": dir = args[++i]; break;
                case "-dbfile": db = args[++i]; break;
                case "-newpath": newPath = args[++i]; break;
                case "-mydoc": myDoc = true; break;
            }
        }
        if (dir == null || db == null || !Directory.Exists(dir)) return 0;

        string target = Path.Combine(Path.Combine(myDoc ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : "", newPath), db);
        var path = new Regex(@"[^""'<>;=|*?\r\n]*" + Regex.Escape(db), RegexOptions.IgnoreCase);
        foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
        {
            byte[] bytes = File.ReadAllBytes(file);
            if (Array.IndexOf(bytes, (byte)0) >= 0) continue; // not a text file
            string text;
            Encoding encoding;
            using (var reader = new StreamReader(new MemoryStream(bytes), new UTF8Encoding(false), true))
            {
                text = reader.ReadToEnd();
                encoding = reader.CurrentEncoding;
            }
            string fixedText = path.Replace(text, m => target);
            if (fixedText != text)
            {
                File.WriteAllText(file, fixedText, encoding);
                Console.WriteLine("Fixed " + file);
            }
        }
        return 0;
    }
}
