/*
 * Runs the main window Form1 inside the test's own process against local Harness servers. Each
 * dialog is answered by a handler given to Ui.WhenShown before the step that opens it, and
 * Ui.Until waits for a condition and reports whether it held. The tests cover Setup switching the
 * movie to a second server, an inbox line bringing the hidden window back, menu downloads of a log
 * and the system configuration saved through the file dialog, a download that fails, and a
 * resolution change kept across a restart run in a separate AppDomain.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;
using static ObroRio.Tests.Harness;

namespace ObroRio.Tests
{
    /// <summary>
    /// The main window in the test's own process: Setup and the window coming
    /// back, the configurator's logs, and the video resolution across a restart.
    /// </summary>
    public class WindowTests
    {
        private const string Swf = "/DerivatoZALNEVEL/main.swf";

        /// <summary>
        /// Both variables are set before Form1 is built, so the window uses the harness's config
        /// folder and inbox; the arguments are console name, address and port, as on the command
        /// line.
        /// </summary>
        private static Form1 Show(Harness server, string console, int port)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", server.Home);
            Environment.SetEnvironmentVariable("CORE_STUB_INBOX", server.Inbox);
            Form1 form = new Form1(new[] { console, "127.0.0.1", port.ToString() });
            form.Show();
            return form;
        }

        /// <summary>
        /// Saves what the file dialog offers as the given file, and gives the name it offered.
        /// </summary>
        private static void SaveAs(string path, Action<string> offered)
        {
            // A dialog holding any ComboBox is taken as the file dialog, and the name box is the
            // combo whose text contains a dot, such as "system.xml".
            Ui.WhenShown(form => FindAll<ComboBox>(form).Any(), dialog =>
            {
                ComboBox fileName = FindAll<ComboBox>(dialog).First(box => box.Text.Contains("."));
                offered(fileName.Text);
                fileName.Text = path;
                // Single throws unless exactly one button reads "Save", which fails the test
                // instead of clicking the wrong one.
                FindAll<Button>(dialog).Single(button => button.Text == "Save").PerformClick();
            });
        }

        private static T[] FindAll<T>(Control parent) where T : Control
        {
            // Walks the tree depth first, putting a matching control ahead of its own matching
            // descendants.
            return parent.Controls.Cast<Control>().SelectMany(c => (c is T ? new[] { (T)c } : new T[0]).Concat(FindAll<T>(c))).ToArray();
        }

        private static void PickDate(DateTime date)
        {
            Ui.WhenShown<FSelectDateLog>(dialog =>
            {
                Ui.Find<DateTimePicker>(dialog, "dateLogTimePicker").Value = date;
                Ui.Find<Button>(dialog, "buttonOk").PerformClick();
            });
        }

        /// <summary>
        /// Answers the Setup dialog, once it is shown, with the server on this machine at the port.
        /// </summary>
        private static void SetupTo(int port)
        {
            Ui.WhenShown<FSelectUIIP>(dialog =>
            {
                Ui.Find<TextBox>(dialog, "textBoxIPAddress").Text = "127.0.0.1";
                Ui.Find<TextBox>(dialog, "textBoxIPPort").Text = port.ToString();
                Ui.Find<Button>(dialog, "buttonOk").PerformClick();
            });
        }

        private static void Click(Form1 form, string item)
        {
            ((ToolStripMenuItem)Ui.Find<MenuStrip>(form, "logsMenuStrip").Items[0]).DropDownItems[item].PerformClick();
        }

        [Fact]
        public void Setup_ReloadsTheMovieFromTheNewServer_AndAnIncomingCallBringsTheWindowBack()
        {
            using (Harness first = new Harness())
            using (Harness second = new Harness())
            {
                // The first server's movie calls OpenSetup, which shows the Setup dialog that
                // SetupTo answers with the second server's port.
                first.Serve(Swf, Movie(Invoke("setSWFIsReady"), Invoke("OpenSetup")));
                // The second movie calls Startup with user, password and domain pairs once it is
                // loaded.
                second.Serve(Swf, Movie(Invoke("setSWFIsReady"), Invoke("Startup", "username", "alice", "password", "secret", "domain", "d")));
                SetupTo(second.Port);

                using (Form1 form = Show(first, "runporter", first.Port))
                {
                    // A first request reaching the second server shows the movie was reloaded from
                    // the address given in Setup.
                    Assert.True(Ui.Until(() => second.Requests.Count == 1));
                    form.Hide();
                    // An incoming line written to the inbox should make the hidden window visible
                    // again.
                    File.AppendAllText(first.Inbox, "incoming Lobby sip:lobby@127.0.0.1\n");
                    Assert.True(Ui.Until(() => form.Visible));
                }
                // XDG_CONFIG_HOME points straight at Home here, so porter.ini sits in Home/ObroRio
                // and holds the second server's URL.
                Assert.Contains("swfurl=http://127.0.0.1:" + second.Port + Swf, File.ReadAllText(Path.Combine(first.Home, "ObroRio/porter.ini")));
            }
        }

        [Fact]
        public void Logs_SaveTheLogOfThePickedDate_AndTheSystemConfiguration_FromTheServerSetupChose()
        {
            using (Harness first = new Harness())
            using (Harness server = new Harness())
            {
                DateTime date = DateTime.Today.AddDays(-3);
                // The date is written as yyyyMMdd, eight digits of year, month and day, which is
                // how the served log path and the offered file name are built.
                string day = date.ToString("yyyyMMdd");
                first.Serve(Swf, Movie(Invoke("setSWFIsReady"), Invoke("OpenSetup")));
                server.Serve(Swf, Movie(Invoke("setSWFIsReady")));
                server.Serve("/logs/pabx/" + day + ".csv", "time;event\n08:00;door open\n");
                server.Serve("/config/system.xml", "<system><porter>1</porter></system>\n");
                // Both targets lie in server.Home so the test can read the saved files back.
                string log = Path.Combine(server.Home, "log.csv"), config = Path.Combine(server.Home, "config.xml");
                string logOffered = null, configOffered = null;

                SetupTo(server.Port);

                using (Form1 form = Show(first, "runconfigurator", first.Port))
                {
                    Assert.True(Ui.Find<MenuStrip>(form, "logsMenuStrip").Visible);
                    Assert.True(Ui.Until(() => server.Requests.Count == 1));
                    // The handlers are queued before the clicks: the log item shows the date
                    // picker and then the file dialog, while the configuration item shows only the
                    // file dialog.
                    PickDate(date);
                    SaveAs(log, name => logOffered = name);
                    Click(form, "pabxLogsMenuItem");
                    SaveAs(config, name => configOffered = name);
                    Click(form, "getSystemConfigurationMenuItem");
                }

                Assert.Equal("time;event\n08:00;door open\n", File.ReadAllText(log));
                Assert.Equal("<system><porter>1</porter></system>\n", File.ReadAllText(config));
                // The file dialog offers "pabx_" plus the day plus ".csv" for the log and
                // "system.xml" for the configuration.
                Assert.Equal(new[] { "pabx_" + day + ".csv", "system.xml" }, new[] { logOffered, configOffered });
            }
        }

        [Fact]
        public void Logs_AFetchThatFailsTellsTheUserAndSavesNothing()
        {
            using (Harness server = new Harness())
            {
                server.Serve(Swf, Movie(Invoke("setSWFIsReady")));
                string shown = null;

                using (Form1 form = Show(server, "runconfigurator", server.Port))
                {
                    PickDate(DateTime.Today);
                    // The filter skips the main window and the date picker, so the handler catches
                    // the next other dialog, which should be the message box.
                    Ui.WhenShown(dialog => !(dialog is Form1) && !(dialog is FSelectDateLog), dialog =>
                    {
                        shown = dialog.GetType().Name;
                        dialog.Close();
                    });
                    Click(form, "systemLogsMenuItem");
                }

                Assert.Equal("MessageBoxForm", shown);
                // Nothing is served at today's system log path, so the one /logs request fails and
                // no other log is fetched.
                Assert.Equal(new[] { "/logs/system/" + DateTime.Today.ToString("yyyyMMdd") + ".csv" }, server.Requests.Where(r => r.StartsWith("/logs", StringComparison.Ordinal)));
            }
        }

        [Fact]
        public void SetWindowMode_TheNewResolutionReachesTheReloadedMovie()
        {
            using (Harness server = new Harness())
            {
                // The first movie reports ready and then asks for svga through setWindowMode, and
                // the second only reports ready; the two requests are checked in that order below.
                server.Serve(Swf, Movie(Invoke("setSWFIsReady"), ExternalInterfaceSerializer.EncodeInvoke("setWindowMode", new object[] { "svga" })), Movie(Invoke("setSWFIsReady")));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", server.Home);
                // The restart runs the program again; in a domain that started no program it is
                // refused, after the new resolution is kept, and the test starts the window again.
                AppDomain domain = AppDomain.CreateDomain("restart", null, AppDomain.CurrentDomain.SetupInformation);
                try
                {
                    // The callback is a parameterless static method that runs in the other domain,
                    // so the arguments travel through the domain's data.
                    domain.SetData("args", new[] { "runporter", "127.0.0.1", server.Port.ToString() });
                    domain.DoCallBack(ChangeModeThenStartAgain);
                }
                finally
                {
                    AppDomain.Unload(domain);
                }

                // The first load asks with videores=vga and the reload after the restart with
                // videores=svga.
                Assert.Equal(2, server.Requests.Count);
                Assert.Contains("videores=vga&", server.Requests[0]);
                Assert.Contains("videores=svga&", server.Requests[1]);
            }
        }

        private static void ChangeModeThenStartAgain()
        {
            string[] args = (string[])AppDomain.CurrentDomain.GetData("args");
            string ini = Path.Combine(Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"), "ObroRio/porter.ini");
            using (Form1 form = new Form1(args))
            {
                form.Show();
                // The first window is disposed only once porter.ini holds svga, so the second
                // window starts from the saved resolution.
                Assert.True(Ui.Until(() => File.Exists(ini) && File.ReadAllText(ini).Contains("videores=svga")));
            }
            using (Form1 form = new Form1(args))
            {
                form.Show();
                // The condition never holds, so Until only waits out its limit of 1, giving the
                // second window time to request the movie before it is disposed.
                Ui.Until(() => false, 1);
            }
        }
    }
}
