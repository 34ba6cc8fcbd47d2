// Launcher stub: reads a JSON file (first argument) naming the kernel executable
// and its arguments, runs the kernel with those arguments and returns its exit code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

static class Program
{
    // Quote one argument for the Windows command line per MSVC CRT rules, so
    // it is read back as a single argv entry.
    static string Quote(string s)
    {
        if (s == null) s = "";
        // An empty string falls through and is written as "" so it still counts as one argument.
        if (s.Length > 0 && s.IndexOfAny(new[] { ' ', '\t', '"' }) < 0) return s;
        StringBuilder o = new StringBuilder();
        o.Append('"');
        int bs = 0;
        foreach (char c in s)
        {
            // Backslashes are only counted here, because they need doubling only when a quote
            // comes right after them.
            if (c == '\\') { bs++; o.Append(c); }
            else if (c == '"') { o.Append('\\', bs + 1); o.Append('"'); bs = 0; }
            else { bs = 0; o.Append(c); }
        }
        // Trailing backslashes are doubled because the closing quote follows them; for example, "a
        // b\" becomes "a b\\" wrapped in quotes.
        o.Append('\\', bs);
        o.Append('"');
        return o.ToString();
    }

    static int Main(string[] args)
    {
        // Exit codes: 2 means no argument, 3 unreadable JSON, 4 no kernel, 5 missing file, 6 and 7
        // start failure. Otherwise the kernel's own code is returned.
        if (args.Length < 1) return 2;
        Dictionary<string, object> cfg;
        try
        {
            var js = new JavaScriptSerializer();
            cfg = js.Deserialize<Dictionary<string, object>>(
                File.ReadAllText(args[0], Encoding.UTF8));
        }
        catch { return 3; }
        if (cfg == null || !cfg.ContainsKey("kernel")) return 4;
        string kernel = Convert.ToString(cfg["kernel"]);
        // If "args" is not an array, this gives null and the kernel runs with no arguments.
        IList kernelArgs = cfg.ContainsKey("args") ? cfg["args"] as IList : null;
        if (string.IsNullOrEmpty(kernel) || !File.Exists(kernel)) return 5;

        StringBuilder a = new StringBuilder();
        if (kernelArgs != null)
            foreach (object o in kernelArgs)
            {
                if (a.Length > 0) a.Append(' ');
                a.Append(Quote(Convert.ToString(o)));
            }

        ProcessStartInfo si = new ProcessStartInfo(kernel, a.ToString());
        si.WorkingDirectory = Path.GetDirectoryName(kernel);
        // CreateNoWindow takes effect only when UseShellExecute is false.
        si.UseShellExecute = false;
        si.CreateNoWindow = true;
        Process p;
        try
        {
            p = Process.Start(si);
            if (p == null) return 6;
            p.WaitForExit();
            return p.ExitCode;
        }
        catch { return 7; }
    }
}
