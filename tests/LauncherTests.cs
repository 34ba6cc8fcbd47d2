/*
 * Runs the built launcher under mono in a fresh temp folder and checks both its exit code and what
 * the launched kernel received. The success theory writes a shell kernel that records its working
 * directory and arguments, plus a JSON config naming it. The refusal theory expects a distinct
 * exit code for each bad input.
 */
using System.Diagnostics;
using System.Text.Json;
using Xunit;

// Starts the built launcher under mono, as a user does, with files made in a temp folder.
[System.Runtime.Versioning.SupportedOSPlatform("linux")]
public class LauncherTests
{
    static readonly string Exe = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
        "../../../../src/bin/Debug/net48/Program.exe"));
    /// <summary>
    /// Each entry stresses argument quoting: an embedded space, an empty string, embedded quotes
    /// and a trailing backslash.
    /// </summary>
    static readonly string[] Args = { "a b", "", "say \"hi\"", "c d\\", "7" };

    static int Run(string dir, params string[] args)
    {
        var si = new ProcessStartInfo("mono") { WorkingDirectory = dir };
        si.ArgumentList.Add(Exe);
        // ArgumentList hands each string over as its own argument, so none of them needs manual
        // quoting.
        foreach (string a in args) si.ArgumentList.Add(a);
        using Process p = Process.Start(si)!;
        p.WaitForExit();
        return p.ExitCode;
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void LaunchesKernelInItsFolderWithEachArgumentIntact(bool argsIsArray)
    {
        string dir = Directory.CreateTempSubdirectory().FullName, k = Path.Combine(dir, "k");
        string kernel = Path.Combine(Directory.CreateDirectory(k).FullName, "kernel.sh");
        // The kernel writes its working directory, then each argument on its own line, to k/out,
        // and exits 42 so Run's result can be checked.
        File.WriteAllText(kernel, $"#!/bin/sh\nprintf '%s\\n' \"$PWD\" \"$@\" > '{k}/out'\nexit 42\n");
        File.SetUnixFileMode(kernel, UnixFileMode.UserRead | UnixFileMode.UserExecute);
        object args = argsIsArray ? Args : "a b";
        File.WriteAllText(Path.Combine(dir, "cfg.json"), JsonSerializer.Serialize(new { kernel, args }));

        Assert.Equal(42, Run(dir, "cfg.json"));
        // With args as the plain string "a b", only the directory line is expected, so no
        // arguments reach the kernel.
        Assert.Equal(argsIsArray ? Args.Prepend(k) : new[] { k }, File.ReadAllLines(Path.Combine(k, "out")));
    }

    [Theory]
    [InlineData(null, null, 2)]
    [InlineData("none.json", null, 3)]
    [InlineData("cfg.json", "{\"kernel\": }", 3)]
    [InlineData("cfg.json", "{\"args\": []}", 4)]
    [InlineData("cfg.json", "{\"kernel\": \"DIR/none\"}", 5)]
    [InlineData("cfg.json", "{\"kernel\": \"DIR/cfg.json\"}", 7)]
    public void RefusesWithItsOwnExitCode(string? file, string? config, int code)
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // DIR becomes the temp folder, so the last case points kernel at the config file itself.
        if (config != null) File.WriteAllText(Path.Combine(dir, "cfg.json"), config.Replace("DIR", dir));
        Assert.Equal(code, file == null ? Run(dir) : Run(dir, file));
    }
}
