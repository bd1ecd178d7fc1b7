/*
 * Test helpers that find the solution root by walking up from the test host folder to PBACK.slnx,
 * take the build configuration from that folder's name, and build project output paths from both.
 * They also run programs under mono and return their standard output, copy message.xml into
 * ExecPath, and create unique temporary folders.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// テストはExecPath（テストホストのフォルダ）を共有するので順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PBACK.Tests
{
    static class TestPaths
    {
        /// <summary>PBACK.slnxのあるフォルダ</summary>
        public static readonly string Root = FindRoot();

        /// <summary>bin/&lt;Configuration&gt;/net48</summary>
        public static readonly string Configuration = new DirectoryInfo(BaseDirectory()).Parent.Name;

        static string BaseDirectory()
        {
            // The trailing separator is trimmed so the path ends with the net48 folder name, and
            // DirectoryInfo's Parent and Name work from that folder.
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        }

        static string FindRoot()
        {
            DirectoryInfo d = new DirectoryInfo(BaseDirectory());
            // The search starts at the base directory itself and stops at the nearest ancestor
            // holding PBACK.slnx.
            while (!File.Exists(Path.Combine(d.FullName, "PBACK.slnx")))
                d = d.Parent;
            return d.FullName;
        }

        public static string Output(string project)
        {
            // For example, Output("PBACKConsole") with a Debug build gives
            // Root/PBACKConsole/bin/Debug/net48.
            return Path.Combine(Root, project, "bin", Configuration, "net48");
        }

        /// <summary>monoでプログラムを実行して標準出力を返す</summary>
        public static string RunMono(string exe, string arguments)
        {
            // Only the exe path is quoted, so a path with spaces stays one argument; arguments are
            // passed as given.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (Process p = Process.Start(psi))
            {
                // Reading all output before WaitForExit keeps a full pipe buffer from blocking the
                // child while this side waits.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        /// <summary>EventMessageが読むmessage.xml（PBACKConsoleのもの）をExecPathに置く</summary>
        public static void InstallMessages()
        {
            // Overwrite is on, so each run replaces a copy left by an earlier run.
            File.Copy(Path.Combine(Root, "PBACKConsole", "message.xml"),
                Path.Combine(IModule.StaticStrings.ExecPath, "message.xml"), true);
        }

        public static string TempDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call names a new folder.
            string dir = Path.Combine(Path.GetTempPath(), "pback-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
