/*
 * Runs the program as a child process against a local HTTP server. Harness picks a free loopback
 * port and creates a scratch home holding an empty inbox file. It serves queued answers per path
 * on a background thread and records each request. Start launches the program under mono with the
 * trace sent to standard output and collects both output streams into one buffer, which WaitFor,
 * Answers and Events read. Ui pumps WinForms messages in the test's own process and acts on a form
 * once it is visible. Dispose kills any started process still running, closes the listener and
 * deletes the scratch home.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObroRio.Tests
{
    /// <summary>
    /// An intercom server on 127.0.0.1 that serves what a test gives it (each path a queue of
    /// answers, the last one repeated; anything else is 404), a scratch home with the core's inbox
    /// file, and the program started from the command line with the trace on its output.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        public readonly int Port;
        public readonly string Home = Path.Combine(Path.GetTempPath(), "obrorio-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds the path and query of each request in arrival order; the listener thread writes
        /// it, so reads take its lock.
        /// </summary>
        public readonly List<string> Requests = new List<string>();
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Queue<string>> answers = new Dictionary<string, Queue<string>>();
        /// <summary>
        /// Both output streams append here from their own threads, so every access locks it.
        /// </summary>
        private readonly StringBuilder output = new StringBuilder();
        private readonly List<Process> processes = new List<Process>();

        public Harness()
        {
            // Binding to port 0 lets the system pick a free port, which is released at once and
            // then used for the HttpListener prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Home);
            // Created empty so tests can overwrite or append lines; Start passes this path to the
            // program in CORE_STUB_INBOX.
            File.WriteAllText(Inbox, "");
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            // Runs in the background so that a thread blocked in GetContext does not keep the test
            // process alive.
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string Inbox => Path.Combine(Home, "inbox");

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Serve(string path, params string[] bodies)
        {
            // Replaces any earlier queue for the path. With bodies a and b, the first request gets
            // a, and every later request gets b.
            lock (answers) answers[path] = new Queue<string>(bodies);
        }

        /// <summary>
        /// A movie: one ExternalInterface request a line, built with the program's own encoder.
        /// </summary>
        public static string Movie(params string[] invokes)
        {
            // The first line is not an invoke, so it is skipped when the movie is read; each
            // request follows on its own line.
            return "movie\n" + string.Join("\n", invokes) + "\n";
        }

        public static string Invoke(string name, params object[] properties)
        {
            Hashtable argument = new Hashtable();
            for (int i = 0; i < properties.Length; i += 2)
                argument[(string)properties[i]] = properties[i + 1];
            // With no properties the invoke has no arguments; otherwise its single argument is
            // that Hashtable.
            return ExternalInterfaceSerializer.EncodeInvoke(name, properties.Length == 0 ? new object[0] : new object[] { argument });
        }

        /// <summary>
        /// What the program answered the movie's requests, in order.
        /// </summary>
        public static string[] Answers(string output)
        {
            // A trailing \r is trimmed so CRLF output still matches; 15 is the length of
            // "SetReturnValue " with its space.
            return output.Split('\n').Select(l => l.TrimEnd('\r')).Where(l => l.StartsWith("SetReturnValue ", StringComparison.Ordinal)).Select(l => l.Substring(15)).ToArray();
        }

        /// <summary>
        /// The calls the program made into the movie, decoded.
        /// </summary>
        public static ExternalInterfaceCall[] Events(string output)
        {
            // 13 is the length of "CallFunction "; the rest of the line is the invoke that the
            // program sent to the movie.
            return output.Split('\n').Where(l => l.StartsWith("CallFunction ", StringComparison.Ordinal)).Select(l => ExternalInterfaceSerializer.DecodeInvoke(l.Substring(13))).ToArray();
        }

        public Process Start(params string[] args)
        {
            // The executable path is quoted so a base directory with spaces stays one argument;
            // args are joined with single spaces and are not quoted.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ObroRio.exe") + "\" " + string.Join(" ", args));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            // HOME points at the scratch directory and XDG_CONFIG_HOME is removed, so a settings
            // file the program writes lands under Home, where the registration test reads
            // .config/ObroRio/porter.ini.
            start.EnvironmentVariables["HOME"] = Home;
            start.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            start.EnvironmentVariables["CORE_STUB_INBOX"] = Inbox;
            // Mono's default trace listener then writes to standard output, which is how the
            // SetReturnValue and CallFunction lines reach the buffer.
            start.EnvironmentVariables["MONO_TRACE_LISTENER"] = "Console.Out";
            Process process = new Process { StartInfo = start };
            // e.Data is null when the stream ends, which AppendLine writes as an empty line.
            process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            // Reading can begin only after Start. Both streams are drained asynchronously, so a
            // full pipe cannot block the child.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            processes.Add(process);
            return process;
        }

        public bool WaitFor(string text, int seconds = 20)
        {
            // Polls every 50 ms until the deadline, then checks once more, so text that arrives at
            // the very end still counts.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Output.Contains(text) && DateTime.Now < end)
                Thread.Sleep(50);
            return Output.Contains(text);
        }

        public bool Requested(int count, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (RequestCount < count && DateTime.Now < end)
                Thread.Sleep(50);
            // True once at least count requests have arrived, for example Requested(2) after a
            // movie has been fetched twice.
            return RequestCount >= count;
        }

        private int RequestCount
        {
            get { lock (Requests) return Requests.Count; }
        }

        private void Listen()
        {
            // The loop ends when GetContext throws, which happens once Dispose closes the
            // listener.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath;
                string body = null;
                // The path with its query is recorded, but answers are matched on the path alone,
                // so a query string does not change which answer is served.
                lock (Requests) Requests.Add(context.Request.Url.PathAndQuery);
                lock (answers)
                    if (answers.ContainsKey(path))
                        body = answers[path].Count > 1 ? answers[path].Dequeue() : answers[path].Peek();
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "not found");
                // A path with no answers gets 404 and the text not found.
                context.Response.StatusCode = body == null ? 404 : 200;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            foreach (Process process in processes)
            {
                // Only processes still running are killed; ones that already exited are left
                // alone.
                if (!process.HasExited)
                    process.Kill();
            }
            listener.Close();
            try
            {
                // An IOException while deleting, such as a file still held open, is swallowed so
                // that cleanup does not fail the test.
                Directory.Delete(Home, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Drives windows inside the test's own process: pumps messages until a condition holds, and
    /// acts on a dialog once it is shown (a WinForms timer still ticks inside its modal loop).
    /// </summary>
    public static class Ui
    {
        public static bool Until(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            // DoEvents runs pending window messages, including the timer ticks that WhenShown sets
            // up, between checks.
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public static void WhenShown<T>(Action<T> act) where T : Form
        {
            WhenShown(form => form is T, form => act((T)form));
        }

        public static void WhenShown(Func<Form, bool> match, Action<Form> act)
        {
            // Polls every 100 ms. The first visible form that matches stops the timer before act
            // runs, so act is called at most once.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form != null)
                {
                    timer.Stop();
                    act(form);
                }
            };
            timer.Start();
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            // Single throws unless exactly one control with that name exists at any depth under
            // parent.
            return (T)parent.Controls.Find(name, true).Single();
        }
    }
}
