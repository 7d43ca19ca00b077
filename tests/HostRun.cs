using System;
using System.Diagnostics;
using System.IO;

// Runs the built game host as a user does: a script of input commands, in its own working directory.
public static class HostRun
{
    // The splash screens and the story skipped with C: the title is up.
    public const string ToTitle = "wait 30\npress C\nwait 100\npress C\nwait 100\npress C\nwait 150\n";

    public static string NewDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "program-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string Run(string script, string dir = null)
    {
        dir = dir ?? NewDir();
        string scriptfile = Path.Combine(dir, "script.txt");
        File.WriteAllText(scriptfile, script);
        string host = Path.Combine(AppContext.BaseDirectory, "Program.dll");
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = dir, RedirectStandardOutput = true, RedirectStandardError = true };
        info.ArgumentList.Add(host);
        info.ArgumentList.Add(scriptfile);
        using (Process p = Process.Start(info))
        {
            var err = p.StandardError.ReadToEndAsync();
            string output = p.StandardOutput.ReadToEnd();
            if (!p.WaitForExit(300000))
            {
                p.Kill(true);
                throw new TimeoutException("host did not end: " + output);
            }
            return output + "\nexit " + p.ExitCode + "\n" + err.Result;
        }
    }
}
