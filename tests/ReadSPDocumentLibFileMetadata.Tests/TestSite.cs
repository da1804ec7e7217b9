/*
 * TestSite builds one sample document library for both the Public and the Private site under a
 * fresh temp folder, once per test process. It points SHAREPOINT_STUB_ROOT there, starts the local
 * URL shortener and routes web requests to it as a proxy. It also makes AppBase/bin/Debug the
 * working directory and sets up logging, so the program's classes find their paths as in a real
 * run. Its helpers capture the console and read or clear the exported CSVs. ProgramRun runs the
 * built program in a terminal, from a separate copy with changed settings, and matches its output
 * in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Xunit;

// The program's classes share static state, the console and the working directory.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReadSPDocumentLibFileMetadata.Tests
{
    /// <summary>
    /// Lays out the same small library for the Public and the Private site of App.config, starts the
    /// URL-shortener stand-in, and runs the program's classes from AppBase/bin/Debug as the program runs.
    /// </summary>
    static class TestSite
    {
        /// <summary>
        /// The Guid in the folder name keeps each test process's files apart from other runs.
        /// </summary>
        public static readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "readspmeta-" + Guid.NewGuid().ToString("N"))).FullName;
        public static readonly string SiteRoot = Path.Combine(Root, "stub");
        public static readonly string AppBase = Path.Combine(Root, "app");
        public static readonly int ShortenerPort = FreePort();

        static TestSite()
        {
            foreach (string site in new[] { "Public", "Private" })
            {
                string library = Path.Combine(SiteRoot, "sites", site, "Documents");
                Write(Path.Combine(library, "Reports", "Sub1", "a.txt"), "a");
                // The Description value holds quotes and a comma to test CSV quoting.
                // Classification is the site name, which lets a row show which site it came from.
                Write(Path.Combine(library, "Reports", "Sub1", "a.txt.fields"), "Description=Say \"hi\", then go\nClassification=" + site);
                Write(Path.Combine(library, "Reports", "Sub1", "data.txt"), "data");
                // Sorted by ordinal comparison, "Q&A.txt" comes before "a.txt" and "data.txt",
                // because 'Q' (0x51) sorts below 'a' (0x61). So it is the first file read. Its '&'
                // tests that addresses are escaped.
                Write(Path.Combine(library, "Reports", "Sub1", "Q&A.txt"), "q");
                Write(Path.Combine(library, "Reports", "Sub2", "b.txt"), "b");
                Write(Path.Combine(library, "Other", "X", "c.txt"), "c");
            }
            // This variable is set for the classes that run in this process. ProgramRun sets it
            // again for the program it starts.
            Environment.SetEnvironmentVariable("SHAREPOINT_STUB_ROOT", SiteRoot);
            UrlShortener.Program.Start(ShortenerPort);
            WebRequest.DefaultWebProxy = new WebProxy("http://localhost:" + ShortenerPort, true);

            string bin = Directory.CreateDirectory(Path.Combine(AppBase, "bin", "Debug")).FullName;
            // Log4Net.config goes into AppBase, two levels above the working directory, before
            // Initialize runs. The log test then reads the log from AppBase/Output Files.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log4Net.config"), Path.Combine(AppBase, "Log4Net.config"));
            Directory.SetCurrentDirectory(bin);
            CustomLogging.Initialize();
        }

        /// <summary>
        /// Calling this empty method forces the static constructor to run first.
        /// </summary>
        public static void Ensure()
        {
        }

        /// <summary>
        /// Binding port 0 lets the system choose a free port. The port is read and then released
        /// for the caller to use.
        /// </summary>
        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs action with input as the console's input and returns what it wrote.
        /// </summary>
        public static string WithConsole(string input, Action action)
        {
            // The old reader and writer are restored in finally, even if action throws. In that
            // case the exception propagates and no output is returned.
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            // Each line of input is one console answer. Past the end, ReadLine gives null.
            Console.SetIn(new StringReader(input));
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        public static string[] CsvLines(string appBase, string folder)
        {
            // Single fails unless the folder holds exactly one CSV. This is why tests that count
            // rows call ClearCsv first.
            return File.ReadAllLines(Directory.GetFiles(Path.Combine(appBase, "Output Files", folder), "*.csv").Single());
        }

        public static void ClearCsv(string folder)
        {
            // Only .csv files are removed, and a missing folder is left alone.
            string csvFolder = Path.Combine(AppBase, "Output Files", folder);
            if (Directory.Exists(csvFolder))
                foreach (string csv in Directory.GetFiles(csvFolder, "*.csv"))
                    File.Delete(csv);
        }

        private static void Write(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }
    }

    /// <summary>
    /// The program itself, started in a terminal (script gives it one, so that Console.ReadKey reads
    /// real keys) from a copy of its build with the given settings changed.
    /// </summary>
    sealed class ProgramRun : IDisposable
    {
        private readonly Process process;
        private readonly StringBuilder output = new StringBuilder();
        private int seen;

        public ProgramRun(params string[] settings)
        {
            TestSite.Ensure();
            // Each run gets its own AppBase, so its CSVs and log are apart from those of other
            // runs and of the in-process tests.
            AppBase = Path.Combine(TestSite.Root, "run-" + Guid.NewGuid().ToString("N"));
            string bin = Directory.CreateDirectory(Path.Combine(AppBase, "bin", "Debug")).FullName;
            string built = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(built, "*.dll").Concat(new[] { Path.Combine(built, "ReadSPDocumentLibFileMetadata.exe") }))
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            File.Copy(Path.Combine(built, "Log4Net.config"), Path.Combine(AppBase, "Log4Net.config"));
            // The copy's settings start from this test assembly's own config file.
            XDocument config = XDocument.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            foreach (string setting in settings)
            {
                // Splitting into at most 2 parts keeps any '=' in the value. "PublicsiteUrl=" sets
                // the value to an empty string. Single throws for a key that is absent or
                // repeated.
                string[] pair = setting.Split(new[] { '=' }, 2);
                config.Descendants("add").Single(a => (string)a.Attribute("key") == pair[0]).SetAttributeValue("value", pair[1]);
            }
            config.Save(Path.Combine(bin, "ReadSPDocumentLibFileMetadata.exe.config"));

            // script runs the program in a terminal. -q keeps it quiet, -f flushes output at once,
            // -e returns the program's exit code, -c gives the command, and the typescript goes to
            // /dev/null.
            ProcessStartInfo start = new ProcessStartInfo("script", "-qfec \"mono ReadSPDocumentLibFileMetadata.exe\" /dev/null")
            {
                WorkingDirectory = bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            start.EnvironmentVariables["SHAREPOINT_STUB_ROOT"] = TestSite.SiteRoot;
            start.EnvironmentVariables["http_proxy"] = "http://localhost:" + TestSite.ShortenerPort;
            start.EnvironmentVariables["TERM"] = "xterm";
            process = Process.Start(start);
            new Thread(() =>
            {
                int c;
                // Output is read one character at a time, so a cursor query is answered as soon as
                // it arrives, while the program waits.
                while ((c = process.StandardOutput.Read()) >= 0)
                    lock (output)
                    {
                        output.Append((char)c);
                        // Mono asks the terminal where the cursor is before it reads a key, and
                        // would take the next key for the answer.
                        if (output.Length >= 4 && output.ToString(output.Length - 4, 4) == "\u001b[6n")
                            Send("\u001b[1;1R");
                    }
            }) { IsBackground = true }.Start();
        }

        public string AppBase { get; }

        /// <summary>
        /// Waits for text to be written after what was expected before.
        /// </summary>
        public void Expect(string text)
        {
            // This polls every 50 ms for up to 30 seconds. The search starts at seen, so two
            // Expects of the same text match two separate writes, as with the repeated specifier
            // question.
            for (DateTime end = DateTime.Now.AddSeconds(30); DateTime.Now < end; Thread.Sleep(50))
                lock (output)
                {
                    int at = output.ToString().IndexOf(text, seen, StringComparison.Ordinal);
                    if (at >= 0)
                    {
                        seen = at + text.Length;
                        return;
                    }
                }
            // On timeout, only the output after the last match is shown.
            lock (output)
                throw new Xunit.Sdk.XunitException("Expected \"" + text + "\" after:\n" + output.ToString().Substring(seen));
        }

        public void Send(string keys)
        {
            // Straight to the stream: the writer would put a byte order mark before the first key.
            byte[] bytes = Encoding.ASCII.GetBytes(keys);
            // The lock keeps a key sent by the test from interleaving with a cursor reply sent by
            // the reader thread.
            lock (process)
            {
                process.StandardInput.BaseStream.Write(bytes, 0, bytes.Length);
                process.StandardInput.BaseStream.Flush();
            }
        }

        public void ExpectExit()
        {
            // Exit code 0 is the program's own, passed through by script -e.
            Assert.True(process.WaitForExit(30000), "the program did not end");
            Assert.Equal(0, process.ExitCode);
        }

        public void Dispose()
        {
            // This kills a run that is still waiting for keys after a failed test.
            if (!process.HasExited)
                process.Kill();
        }
    }
}
