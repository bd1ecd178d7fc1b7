/*
 * Runs the console program as a separate Mono process from a private copy of its build output,
 * using the given colony.xml. Output lines arrive on another thread and are appended to a shared
 * buffer under a lock. WaitFor polls that buffer until a pattern appears or time runs out, and
 * Events reads the log files the process writes into the copy. Start must come before WaitFor can
 * find anything. Dispose kills the process and deletes the copy.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace PBACK.Tests
{
    /// <summary>
    /// PBACKConsoleを、出力フォルダのコピーからユーザと同じように実行する。
    /// イベントログはコピーの中のeventlog/に書かれる。
    /// </summary>
    sealed class Server : IDisposable
    {
        /// <summary>
        /// A fresh temporary directory per server, created with the object and deleted by Dispose.
        /// </summary>
        public readonly string Dir = TestPaths.TempDir();
        readonly StringBuilder output = new StringBuilder();
        Process process;

        public Server(string colony)
        {
            foreach (string file in Directory.GetFiles(TestPaths.Output("PBACKConsole")))
                File.Copy(file, Path.Combine(Dir, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Dir, "colony.xml"), colony);
        }

        public void Start(string arguments = "")
        {
            // The exe path is quoted so that a directory containing spaces stays one argument.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(Dir, "PBACKConsole.exe") + "\" " + arguments);
            psi.WorkingDirectory = Dir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            // Mono's local event log is pointed into the copy, so Events sees only this run's
            // entries.
            psi.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(Dir, "eventlog");
            process = Process.Start(psi);
            // The handler runs on another thread, and the lock stops it from appending while
            // WaitFor or Output read. It is attached before BeginOutputReadLine, so no line is
            // lost.
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.BeginOutputReadLine();
        }

        /// <summary>コンソールに出た行のうち、最初にpatternに合うもの</summary>
        public Match WaitFor(string pattern, int seconds = 90)
        {
            // Every half second the whole output so far is matched again, with Multiline so that ^
            // and $ work per line. On timeout, the exception carries everything printed.
            for (DateTime end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; Thread.Sleep(500))
            {
                Match m;
                lock (output)
                    m = Regex.Match(output.ToString(), pattern, RegexOptions.Multiline);
                if (m.Success)
                    return m;
            }
            throw new TimeoutException("no line like " + pattern + " in:\n" + Output);
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        /// <summary>so-tenのイベント（ファイルごとの全文）</summary>
        public List<string> Events()
        {
            List<string> events = new List<string>();
            string log = Path.Combine(Dir, "eventlog", "so-ten");
            if (Directory.Exists(log))
                foreach (string file in Directory.GetFiles(log, "*.log"))
                    events.Add(File.ReadAllText(file));
            return events;
        }

        public void Stop()
        {
            // Stop leaves a process that has already exited or never started alone, so calling it
            // twice is harmless.
            if (process != null && !process.HasExited)
            {
                process.Kill();
                process.WaitForExit();
            }
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Dir, true);
        }
    }
}
