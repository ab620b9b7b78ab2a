/*
 * Tests the program's start, either in this process through Module1.main or as a child process
 * through Harness.Start, and check against a local Harness server which movie path and query the
 * program fetched. Dialog handlers are registered through Ui.WhenShown before the call that shows
 * the dialog, so they are in place when it appears, and the asserts run only after main returns.
 * Each in-process test that opens the window points XDG_CONFIG_HOME at Harness.Home, so any
 * settings it writes stay in the test's folder.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static ObroRio.Tests.Harness;

namespace ObroRio.Tests
{
    /// <summary>
    /// The start with and without arguments, and the main window loading the movie.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void NoArguments_TheConfiguratorNeedsAValidAddress_ThenOkOpensItsWindow()
        {
            using (Harness server = new Harness())
            {
                // The movie reports ready and then calls ExitProgram, so the window closes by
                // itself once the movie has loaded, and main can return for the asserts.
                server.Serve("/DerivatoZALNEVEL/main.swf", Movie(Invoke("setSWFIsReady"), Invoke("ExitProgram")));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", server.Home);
                bool groupShown = false, invalidRefused = false, validAccepted = false;
                Ui.WhenShown<FSelectUI>(dialog =>
                {
                    TextBox address = Ui.Find<TextBox>(dialog, "textBoxIPAddress");
                    Button ok = Ui.Find<Button>(dialog, "buttonOk");
                    // Switching to porter and back checks that the address group shows again after
                    // the choice changed, not only on the first pick.
                    Ui.Find<RadioButton>(dialog, "radioConfiguratorUI").Checked = true;
                    Ui.Find<RadioButton>(dialog, "radioPorterUI").Checked = true;
                    Ui.Find<RadioButton>(dialog, "radioConfiguratorUI").Checked = true;
                    groupShown = Ui.Find<GroupBox>(dialog, "groupIpAddress").Visible && Ui.Find<RadioButton>(dialog, "radioButtonETIXIP").Visible;
                    // An octet of 300 is over 255, so the box should turn red and OK should be
                    // disabled.
                    address.Text = "300.1.1.1";
                    invalidRefused = address.BackColor == Color.Red && !ok.Enabled;
                    address.Text = "127.0.0.1";
                    // The port has to point at this harness, or the window would fetch the movie
                    // from somewhere the test cannot see.
                    Ui.Find<TextBox>(dialog, "textBoxIPPort").Text = server.Port.ToString();
                    validAccepted = address.BackColor == Color.LightGreen && ok.Enabled;
                    // Clicking OK with a valid address and port should open the main window, which
                    // fetches the served movie exactly once.
                    ok.PerformClick();
                });

                Assert.Equal(0, Module1.main(new string[0]));
                Assert.True(groupShown && invalidRefused && validAccepted);
                Assert.True(server.Requested(1, 1));
                Assert.StartsWith("/DerivatoZALNEVEL/main.swf", server.Requests.Single());
            }
        }

        [Fact]
        public void NoArguments_CancelEndsWithZeroAndNoWindow()
        {
            bool shown = false;
            Ui.WhenShown<FSelectUI>(dialog =>
            {
                // In the dialog's first state the porter HD box is shown while the receiver HD box
                // is disabled.
                shown = Ui.Find<CheckBox>(dialog, "checkBoxPorterHD").Visible && !Ui.Find<CheckBox>(dialog, "checkBoxReceiverHD").Enabled;
                Ui.Find<Button>(dialog, "buttonCancel").PerformClick();
            });

            Assert.Equal(0, Module1.main(new string[0]));
            Assert.True(shown);
            // Cancel returns 0 without leaving a main window open.
            Assert.Empty(Application.OpenForms.OfType<Form1>());
        }

        [Fact]
        public void CommandLine_TheReceiverPlaysItsMovie_AndAnUnknownNameStartsNothing()
        {
            using (Harness server = new Harness())
            {
                server.Serve("/DerivatoZALNEVEL2/main.swf", Movie(Invoke("setSWFIsReady"), Invoke("ExitProgram")));

                // An unknown console name has to exit with 0 without contacting the server at all.
                Process unknown = server.Start("runnothing", "127.0.0.1", server.Port.ToString());
                Assert.True(unknown.WaitForExit(20000));
                Assert.Equal(0, unknown.ExitCode);
                Assert.Empty(server.Requests);

                Process receiver = server.Start("runreceiver", "127.0.0.1", server.Port.ToString());
                Assert.True(receiver.WaitForExit(30000));
                Assert.Equal(0, receiver.ExitCode);
                // The receiver fetches the DerivatoZALNEVEL2 movie with theme=choice and
                // videores=vga first in its query.
                Assert.StartsWith("/DerivatoZALNEVEL2/main.swf?theme=choice&videores=vga&", server.Requests.Single());
            }
        }

        [Fact]
        public void CommandLine_TheConfiguratorAloneAsksForTheAddress_AndCancelOpensNothing()
        {
            bool asked = false;
            Ui.WhenShown<FSelectUIIP>(dialog =>
            {
                asked = true;
                Ui.Find<Button>(dialog, "buttonCancel").PerformClick();
            });

            // With the console name alone and no address, the configurator asks for one through
            // FSelectUIIP, and Cancel ends with 0.
            Assert.Equal(0, Module1.main(new[] { "runconfigurator" }));
            Assert.True(asked);
            Assert.Empty(Application.OpenForms.OfType<Form1>());
        }

        /// <summary>
        /// The refused cases are an octet over 255, a first octet of 0, only three octets, a port
        /// with a leading zero, a port over 65535 and an empty port; spaces inside the address are
        /// accepted.
        /// </summary>
        [Theory]
        [InlineData("127.0.0.1", "80", true)]
        [InlineData(" 10. 0.0.1 ", "65535", true)]
        [InlineData("300.1.1.1", "80", false)]
        [InlineData("0.1.1.1", "80", false)]
        [InlineData("10.0.0", "80", false)]
        [InlineData("127.0.0.1", "080", false)]
        [InlineData("127.0.0.1", "100000", false)]
        [InlineData("127.0.0.1", "", false)]
        public void TheAddressPromptTakesOnlyAValidAddressAndPort(string address, string port, bool accepted)
        {
            using (FSelectUIIP dialog = new FSelectUIIP())
            {
                Ui.Find<TextBox>(dialog, "textBoxIPAddress").Text = address;
                Ui.Find<TextBox>(dialog, "textBoxIPPort").Text = port;

                Assert.Equal(accepted, Ui.Find<Button>(dialog, "buttonOk").Enabled);
                Assert.Equal(address.Replace(" ", ""), dialog.IpAddress);
            }
        }

        [Fact]
        public void MainWindow_PlaysTheMovieAndAnswersReady_AndTheNextStartReusesTheUrl()
        {
            using (Harness server = new Harness())
            {
                server.Serve("/DerivatoZALNEVEL/main.swf", Movie(Invoke("isReady"), Invoke("setSWFIsReady"), Invoke("ExitProgram")));

                Process porter = server.Start("runporter", "127.0.0.1", server.Port.ToString());
                Assert.True(porter.WaitForExit(30000));
                Assert.Equal(0, porter.ExitCode);
                // The movie made three calls, and Answers reads one reply of "<true />" for each
                // from the output.
                Assert.Equal(new[] { "<true />", "<true />", "<true />" }, Answers(server.Output));
                Assert.StartsWith("/DerivatoZALNEVEL/main.swf?theme=choice&videores=vga&", server.Requests.Single());
                // The porter keeps the full movie URL, server port included, in porter.ini.
                Assert.Contains("swfurl=http://127.0.0.1:" + server.Port + "/DerivatoZALNEVEL/main.swf", File.ReadAllText(Path.Combine(server.Home, ".config/ObroRio/porter.ini")));

                // Started with no address, the porter reuses the saved URL, so the same server
                // sees a second request.
                Process again = server.Start("runporter");
                Assert.True(again.WaitForExit(30000));
                Assert.Equal(2, server.Requests.Count);
            }
        }
    }
}
