using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Tests;

/// <summary>
/// One run of the example host, a fresh process in a game folder of its own (the plug-in keeps its
/// state in statics and patches once a process): the commands in, what it printed out.
/// </summary>
internal sealed class Run
{
    private static readonly string Built = AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
    private static readonly string Root = Path.GetFullPath(Path.Combine(Built, "..", "..", "..", ".."));
    /// <summary>The host as the build left it, beside its plug-in.</summary>
    internal static readonly string HostFolder = Path.Combine(Root, "example", "bin", Path.GetFileName(Path.GetDirectoryName(Built)), Path.GetFileName(Built));

    internal readonly string Folder = Directory.CreateTempSubdirectory("craftmenu").FullName;
    internal string Output { get; private set; }

    /// <summary>The commands, one a line; `cfg` is the settings file's text before the start.</summary>
    internal static Run Of(string commands, string args = "", string cfg = null, string host = null)
    {
        var run = new Run();
        if (cfg != null)
        {
            Directory.CreateDirectory(Path.Combine(run.Folder, "BepInEx", "config"));
            File.WriteAllText(run.CfgPath, cfg);
        }
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = run.Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(Path.Combine(host ?? HostFolder, "example.dll"));
        foreach (string arg in args.Split(' ', StringSplitOptions.RemoveEmptyEntries)) start.ArgumentList.Add(arg);
        using var process = Process.Start(start);
        var errors = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(commands.Replace("\r", "").Trim() + "\n");
        process.StandardInput.Close();
        run.Output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(60000)) process.Kill();
        run.Output += errors.Result;
        return run;
    }

    internal string CfgPath => Path.Combine(Folder, "BepInEx", "config", "welvotra.craftmenu.cfg");

    /// <summary>What the Nth `screen` printed (from 0; -1 the last).</summary>
    internal string Screen(int n = -1)
    {
        var screens = Output.Split("> screen\n").Skip(1).ToArray();
        return (n < 0 ? screens[^1] : screens[n]).Split("\n> ")[0];
    }
}
