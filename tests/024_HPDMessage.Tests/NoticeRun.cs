/*
 * Each NoticeRun owns a fresh temp folder and writes the installed-package list into it. It starts
 * the program under Mono with environment variables that send the package list, toast log,
 * messaging queue and application data into that folder. Tests read queue.log and toasts.log
 * through Lines. Const and Text read private constants and resources from the program's assembly.
 * Dispose deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Resources;
using HPDMessage;
using Xunit;

/// <summary>Runs HPDMessage.exe under Mono in a temp folder, with the stand-ins' files there.</summary>
internal sealed class NoticeRun : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "hpd-" + Guid.NewGuid());

    public NoticeRun(params string[] installedPackages)
    {
        Directory.CreateDirectory(Dir);
        // One package per line. With no arguments the file is empty, which means no packages are
        // installed.
        File.WriteAllLines(Path.Combine(Dir, "packages.txt"), installedPackages);
    }

    public string Queue => Path.Combine(Dir, "queue.log");
    public string Toasts => Path.Combine(Dir, "toasts.log");
    public string StartMenu => Path.Combine(Dir, "Microsoft", "Windows", "Start Menu", "Programs");

    public static string Const(string name)
    {
        // GetRawConstantValue reads the literal of a const field. GetField returns null for an
        // unknown name, so a misspelt name throws here.
        return (string)typeof(HPDToastMessage).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
    }

    public static string Text(string name)
    {
        return new ResourceManager("HPDToast.Properties.Resources", typeof(HPDToastMessage).Assembly).GetString(name);
    }

    public Process Start(params string[] args)
    {
        // Arguments are joined with spaces and not quoted, so each one must be free of spaces.
        var info = new ProcessStartInfo("mono", "\"" + typeof(HPDToastMessage).Assembly.Location + "\" " + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            WorkingDirectory = Dir,
        };
        info.EnvironmentVariables["WINRT_PACKAGES"] = Path.Combine(Dir, "packages.txt");
        info.EnvironmentVariables["WINRT_TOAST_LOG"] = Toasts;
        info.EnvironmentVariables["MESSAGING_QUEUE"] = Queue;
        info.EnvironmentVariables["XDG_CONFIG_HOME"] = Dir;     // Mono's ApplicationData
        var process = Process.Start(info);
        // Drains the redirected output in the background so the child cannot block on a full pipe.
        // The result is not awaited.
        process.StandardOutput.ReadToEndAsync();
        return process;
    }

    public void Run(params string[] args)
    {
        using (var process = Start(args))
            Assert.True(process.WaitForExit(60000), "HPDMessage did not end");
    }

    public static string[] Lines(string path)
    {
        // A missing file reads as no lines, so "never written" and "written empty" look the same.
        return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
    }

    public void Dispose()
    {
        Directory.Delete(Dir, true);
    }
}
