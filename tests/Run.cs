/*
 * Each Run starts the program under mono, with a library preloaded, in a fresh temporary copy of
 * the build output whose config is pointed at a free localhost port. A Python POS server on that
 * port serves the job.json files written by Queue and writes confirmations into Jobs. Printed jobs
 * land as PostScript files in one shared folder set up once by printers.sh; Prints tells this
 * run's jobs apart using the file list taken when the run was built, which is why tests run one at
 * a time. Process output is gathered into locked builders, and Pages, Lines and Picture turn a job
 * into text or an image with Ghostscript. Dispose kills every started process and deletes the
 * run's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintKOT.Tests
{
    /// <summary>
    /// One start of PrintKOT.exe as start.sh starts it (mono, console stand-in preloaded), in its own
    /// copy of the build output, against its own POS server stand-in; printed jobs come from the
    /// printer stand-in's queues Kitchen and Counter.
    /// </summary>
    public sealed class Run : IDisposable
    {
        /// <summary>
        /// The nearest folder at or above the build output that holds stubs/pos_server.py.
        /// </summary>
        public static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);
        /// <summary>
        /// Shared by every run and filled by the printer queues that the static constructor sets
        /// up.
        /// </summary>
        static readonly string Printed = Path.Combine(Path.GetTempPath(), "printkot-tests-printed");

        /// <summary>
        /// App holds the program copy, its settings and its logs; Jobs holds the queued work, the
        /// confirmation file and the images given at setup.
        /// </summary>
        public readonly string App, Jobs;
        readonly string dir;
        /// <summary>
        /// The job files already present before this run; Prints leaves them out.
        /// </summary>
        readonly List<string> printedBefore;
        /// <summary>
        /// Appended to from process output threads, so every read and write locks the builder
        /// itself.
        /// </summary>
        readonly StringBuilder console = new StringBuilder(), server = new StringBuilder();
        readonly List<Process> processes = new List<Process>();
        Process program;

        /// <summary>
        /// Runs printers.sh once, before the first Run is built, and asserts that it exits with
        /// zero.
        /// </summary>
        static Run()
        {
            Exec("bash", Path.Combine(Root, "stubs", "printers.sh") + " " + Printed);
        }

        public Run(bool withServer = true)
        {
            // A folder unique to this run, so runs never share settings, logs or queued work.
            dir = Path.Combine(Path.GetTempPath(), "printkot-test-" + Guid.NewGuid().ToString("N"));
            App = Path.Combine(dir, "app");
            Jobs = Path.Combine(dir, "jobs");
            Directory.CreateDirectory(App);
            Directory.CreateDirectory(Jobs);
            foreach (var name in new[] { "PrintKOT.exe", "PrintKOT.exe.config", "Newtonsoft.Json.dll" })
            {
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name), Path.Combine(App, name));
            }
            var port = FreePort();
            var config = Path.Combine(App, "PrintKOT.exe.config");
            File.WriteAllText(config, Regex.Replace(File.ReadAllText(config), "http://localhost:\\d+", "http://localhost:" + port));
            // Taken before the server or the program starts, so every later job counts as this
            // run's.
            printedBefore = Directory.GetFiles(Printed).ToList();
            if (withServer)
            {
                Start("python3", string.Format("{0} {1} {2}", Path.Combine(Root, "stubs", "pos_server.py"), port, Jobs), server);
                // Waits for the server's banner, so the program's first poll finds it listening.
                Wait(() => Server.Contains("POS server stand-in"), "the server to start");
            }
        }

        public string Console { get { lock (console) return console.ToString(); } }

        public string Server { get { lock (server) return server.ToString(); } }

        public string Log
        {
            // Joins every daily log file in the folder.
            get { return string.Concat(Directory.GetFiles(App, "log-*.txt").Select(File.ReadAllText)); }
        }

        public string Confirmed
        {
            // Empty until the server has written its first confirmation.
            get { var path = Path.Combine(Jobs, "printed-bills.txt"); return File.Exists(path) ? File.ReadAllText(path) : ""; }
        }

        /// <summary>
        /// One argument per line, in the order the setup asks for them: id, name, logo, QR code.
        /// </summary>
        public void Settings(params string[] lines)
        {
            File.WriteAllLines(Path.Combine(App, "settings.txt"), lines);
        }

        /// <summary>Queues print work for a restaurant (and so makes the server serve it).</summary>
        public void Queue(string restaurant, List<KOT> kots = null, List<Bill> bills = null, List<ThermalPrintContent> reports = null)
        {
            // The job goes into a folder named after the restaurant id, as job.json with KOT, Bill
            // and ReportContents lists; queuing again for the same id replaces it.
            var folder = Path.Combine(Jobs, restaurant);
            Directory.CreateDirectory(folder);
            var job = new { KOT = kots ?? new List<KOT>(), Bill = bills ?? new List<Bill>(), ReportContents = reports ?? new List<ThermalPrintContent>() };
            File.WriteAllText(Path.Combine(folder, "job.json"), JsonConvert.SerializeObject(job));
        }

        public void Start(string input = "")
        {
            // The working folder is App, so the program finds its settings and writes its logs
            // there.
            program = Start("mono", "PrintKOT.exe", console, App);
            Type(input);
        }

        public void Type(string input)
        {
            // Nothing is added to the text, so callers must include their own newlines.
            program.StandardInput.Write(input);
            program.StandardInput.Flush();
        }

        public bool Exited(int seconds)
        {
            // True only if the program exits within the given number of seconds.
            return program.WaitForExit(seconds * 1000);
        }

        /// <summary>
        /// Checks the condition every 200 ms and fails with the given description once the deadline
        /// passes.
        /// </summary>
        public static void Wait(Func<bool> condition, string what, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < until, "Timed out waiting for " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>Waits for this run's next printed jobs and gives them in job order.</summary>
        public List<string> Prints(int count)
        {
            // New .ps files sorted by the number between the last '-' and ".ps", compared as
            // numbers so that job 10 comes after job 9.
            Func<List<string>> news = () => Directory.GetFiles(Printed, "*.ps").Except(printedBefore)
                .OrderBy(f => int.Parse(Regex.Match(Path.GetFileName(f), "-(\\d+)\\.ps$").Groups[1].Value)).ToList();
            Wait(() => news().Count >= count, count + " printed jobs");
            // Lists the folder again, so it may return more than count jobs.
            return news();
        }

        /// <summary>The text of each page of a printed job, a list of lines, white space folded.</summary>
        public static List<List<string>> Pages(string job)
        {
            var folder = Path.Combine(Path.GetTempPath(), "printkot-pages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Ghostscript's txtwrite device writes one file per page, numbered with three digits,
            // so name order is page order.
            Exec("gs", string.Format("-q -dNOPAUSE -dBATCH -sDEVICE=txtwrite -sOutputFile={0}/%03d.txt {1}", folder, job));
            // Each line is NFKC-normalized, its runs of white space are folded to one space and
            // trimmed, and empty lines are dropped.
            var pages = Directory.GetFiles(folder).OrderBy(f => f).Select(f => File.ReadAllLines(f)
                .Select(l => Regex.Replace(l.Normalize(NormalizationForm.FormKC), "\\s+", " ").Trim())
                .Where(l => l.Length > 0).ToList()).ToList();
            Directory.Delete(folder, true);
            return pages;
        }

        public static List<string> Lines(string job)
        {
            return Pages(job).SelectMany(p => p).ToList();
        }

        /// <summary>The first page of a printed job as a picture.</summary>
        public static Bitmap Picture(string job)
        {
            var png = Path.Combine(Path.GetTempPath(), "printkot-" + Guid.NewGuid().ToString("N") + ".png");
            Exec("gs", string.Format("-q -dNOPAUSE -dBATCH -dLastPage=1 -sDEVICE=png16m -r30 -sOutputFile={0} {1}", png, job));
            // The bitmap is loaded from a copy of the bytes, so the file can be deleted while the
            // bitmap is still in use.
            var bitmap = new Bitmap(new MemoryStream(File.ReadAllBytes(png)));
            File.Delete(png);
            return bitmap;
        }

        public void Dispose()
        {
            foreach (var process in processes)
            {
                // Processes that have already exited throw InvalidOperationException, which is
                // ignored.
                try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
            }
            Directory.Delete(dir, true);
        }

        Process Start(string file, string arguments, StringBuilder output, string workingDirectory = null)
        {
            var info = new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                WorkingDirectory = workingDirectory ?? Root,
            };
            if (file == "mono")
            {
                // Only the program under test gets the preloaded library.
                info.EnvironmentVariables["LD_PRELOAD"] = Path.Combine(Root, "stubs", "libuser32.so");
            }
            var process = new Process { StartInfo = info };
            // Standard output and error go into one builder; a null line marks the end of a stream
            // and is skipped.
            DataReceivedEventHandler append = (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.OutputDataReceived += append;
            process.ErrorDataReceived += append;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes.Add(process);
            return process;
        }

        static void Exec(string file, string arguments)
        {
            // The command's output is not redirected, and its exit code must be zero.
            var process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false });
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + arguments + " failed");
        }

        static int FreePort()
        {
            // Port 0 lets the system pick a free port, which is released at once for the server to
            // bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRoot(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "stubs", "pos_server.py")))
            {
                // TrimEnd drops the trailing '/', so GetDirectoryName moves up one folder instead
                // of returning the same one.
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            }
            return folder;
        }
    }
}
