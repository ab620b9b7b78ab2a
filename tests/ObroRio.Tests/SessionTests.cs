/*
 * End-to-end tests that start the program with runporter and the loopback server's address and
 * port. Each test serves the program a movie of ExternalInterface requests and checks the trace
 * afterwards. Answers gives the program's replies to the requests in order, and Events gives the
 * calls it made into the movie. Names reduces each event to its function name and callid. Some
 * tests also write lines to the inbox file to raise events from the far end.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;
using static ObroRio.Tests.Harness;

namespace ObroRio.Tests
{
    /// <summary>
    /// The movie's requests reach the core, the core's events reach the movie, and
    /// the program closes, each through a porter started from the command line.
    /// </summary>
    public class SessionTests
    {
        /// <summary>
        /// Each field is one encoded invoke line. Wait sends isReady, which is answered true, and
        /// only places one more request between steps.
        /// </summary>
        private static readonly string Ready = Invoke("setSWFIsReady");
        private static readonly string Wait = Invoke("isReady");
        private static readonly string Exit = Invoke("ExitProgram");
        private static readonly string Register = Invoke("Startup", "username", "alice", "password", "secret", "domain", "127.0.0.1");

        /// <summary>
        /// Serves the movie at the path the program fetches, then requires the program to exit
        /// within 60 seconds with code 0, showing the collected output if it does not.
        /// </summary>
        private static string Run(Harness server, params string[] movie)
        {
            server.Serve("/DerivatoZALNEVEL/main.swf", Movie(movie));
            Process porter = server.Start("runporter", "127.0.0.1", server.Port.ToString());
            Assert.True(porter.WaitForExit(60000), server.Output);
            Assert.Equal(0, porter.ExitCode);
            return server.Output;
        }

        private static string[] Names(string output)
        {
            // Each event's first argument is a Hashtable. A missing callid reads as null and
            // concatenates as an empty string, which is why registration appears as
            // "RegistrationResult " with a trailing space.
            return Events(output).Select(e => e.FunctionName + " " + ((Hashtable)e.Arguments[0])["callid"]).ToArray();
        }

        private static Hashtable Registration(string output)
        {
            // Single fails unless exactly one RegistrationResult event was sent.
            return (Hashtable)Events(output).Single(e => e.FunctionName == "RegistrationResult").Arguments[0];
        }

        [Fact]
        public void Registration_SavesAndGivesTheLogin_RegistersAndDeregisters()
        {
            using (Harness server = new Harness())
            {
                // Nine requests give nine answers. The third, GetUserData, returns the stored
                // login as an object, and all the others answer true.
                string output = Run(server, Ready, Invoke("SetUserData", "username", "alice", "password", "secret"), Invoke("GetUserData"),
                    Register, Wait, Wait, Invoke("Deregistration"), Wait, Exit);

                string[] answers = Answers(output);
                Hashtable login = (Hashtable)ExternalInterfaceSerializer.DecodeResult(answers[2]);
                Assert.Equal(new[] { "alice", "secret" }, new[] { login["username"], login["password"] });
                Assert.Equal(9, answers.Length);
                // An empty element prints as "<true />" with a space, so every answer except index
                // 2 must be that exact text.
                Assert.All(answers.Where((answer, i) => i != 2), answer => Assert.Equal("<true />", answer));
                Assert.Equal(true, Registration(output)["result"]);
                // The settings file is read from the scratch home, which Start set as HOME.
                Assert.Contains("username=alice", File.ReadAllText(Path.Combine(server.Home, ".config/ObroRio/porter.ini")));
            }
        }

        [Fact]
        public void Registration_AnEmptyPasswordFailsWith401_AndAStartupErrorIsReported()
        {
            using (Harness server = new Harness())
            {
                // The first Startup has an empty username and the second an empty password. The
                // first is answered false at once, and its RegistrationResult carries the start-up
                // error. The second is answered true but reported as failed with 401.
                string output = Run(server, Ready, Invoke("Startup", "username", "", "password", "x", "domain", "d"), Wait,
                    Invoke("Startup", "username", "bob", "password", "", "domain", "d"), Wait, Wait, Invoke("Deregistration"), Exit);

                // Deregistration answers false once neither attempt has registered.
                Assert.Equal(new[] { "<true />", "<false />", "<true />", "<true />", "<true />", "<true />", "<false />", "<true />" }, Answers(output));
                Hashtable[] results = Events(output).Select(e => (Hashtable)e.Arguments[0]).ToArray();
                Assert.Equal(new object[] { false, "The connection to the intercom could not be started." }, new[] { results[0]["result"], results[0]["error"] });
                Assert.Equal(new object[] { false, "401" }, new[] { results[1]["result"], results[1]["error"] });
            }
        }

        [Fact]
        public void Calls_EveryRequestReachesTheCore_AndTheCallEventsComeBack()
        {
            using (Harness server = new Harness())
            {
                // There are 23 requests. Answer 17 belongs to GetVideoLayout, and PlaySound is
                // given the inbox path, a file that exists.
                string output = Run(server, Ready, Register, Wait,
                    Invoke("NewCall", "to", "Door", "address", "sip:door@127.0.0.1"), Invoke("NewCall", "to", "Gate", "address", "sip:gate@127.0.0.1"), Wait,
                    Invoke("HoldCall", "callid", "1"), Invoke("ReleaseCall", "callid", "1"), Invoke("MuteCall", "callid", "1"), Invoke("UnmuteCall", "callid", "1"),
                    Invoke("SendCommand", "callid", "1", "to", "door", "type", "open"),
                    Invoke("StartMonitoring", "callidfrom", "1", "callidto", "2"), Invoke("StopMonitoring", "callidfrom", "1", "callidto", "2"),
                    Invoke("PlaySound", "soundid", server.Inbox), Invoke("SetPrivacy", "privacy", true), Invoke("SetRedirect", "to", "sip:desk@127.0.0.1"),
                    Invoke("SetVideoLayout", "x", "10", "y", "20", "width", "320", "height", "240", "visible", true), Invoke("GetVideoLayout"),
                    Invoke("TransferCall", "callidfrom", "1", "from", "Porter", "addressfrom", "sip:p@h", "callidto", "2", "to", "Gate", "addressto", "sip:g@h"),
                    Invoke("AutoInsertion", "to", "Door", "address", "sip:door@127.0.0.1"), Wait, Invoke("CloseCall", "callid", "3"), Exit);

                string[] answers = Answers(output);
                // The strings sent to SetVideoLayout come back from GetVideoLayout as numbers,
                // which decode as double.
                Hashtable layout = (Hashtable)ExternalInterfaceSerializer.DecodeResult(answers[17]);
                Assert.Equal(new object[] { true, 10.0, 20.0, 320.0, 240.0 }, new[] { layout["visible"], layout["x"], layout["y"], layout["width"], layout["height"] });
                Assert.Equal(23, answers.Length);
                Assert.All(answers.Where((answer, i) => i != 17), answer => Assert.Equal("<true />", answer));
                // The transfer ends call 1 and replaces it with call 2, which then ends.
                // AutoInsertion opens call 3, and CloseCall 3 ends it.
                Assert.Equal(new[] { "RegistrationResult ", "OutgoingCall 1", "CallConnected 1", "OutgoingCall 2", "CallConnected 2", "CallEnded 1", "CallReplaced 2",
                    "CallEnded 2", "OutgoingCall 3", "CallConnected 3", "CallEnded 3" }, Names(output));
                // Event 6 is CallReplaced 2; its replacedid names the ended call 1.
                Assert.Equal("1", ((Hashtable)Events(output)[6].Arguments[0])["replacedid"]);
            }
        }

        [Fact]
        public void Calls_UnknownOrEndedIdsAnswerFalse_AndAnEmptyIdMeansTheLatestCall()
        {
            using (Harness server = new Harness())
            {
                // The unknown id 9 and the missing sound file answer false. An empty callid acts
                // on the latest call, so CloseCall with an empty id ends call 1, and the later
                // CloseCall 1 answers false.
                string output = Run(server, Ready, Register, Wait, Invoke("NewCall", "to", "Door", "address", "sip:door@127.0.0.1"), Wait,
                    Invoke("HoldCall", "callid", "9"), Invoke("AcceptCall", "callid", "1"), Invoke("PlaySound", "soundid", "/no/such/sound.mp3"),
                    Invoke("CloseCall", "callid", ""), Invoke("CloseCall", "callid", "1"), Invoke("AcceptCall", "callid", ""), Exit);

                Assert.Equal(new[] { "<true />", "<true />", "<true />", "<true />", "<true />", "<false />", "<false />", "<false />", "<true />", "<false />", "<true />" }, Answers(output));
                // At least one of the failing requests writes an exception message to the output.
                Assert.Contains("Exception: ", output);
                Assert.Equal(new[] { "RegistrationResult ", "OutgoingCall 1", "CallConnected 1", "CallEnded 1" }, Names(output));
            }
        }

        [Fact]
        public void CoreEvents_TheFarEndsCallsAndCommandsReachTheMovie()
        {
            using (Harness server = new Harness())
            {
                // The inbox is filled before the program starts, so the incoming calls, the
                // command and the rejection reach the movie before RegistrationResult.
                File.WriteAllText(server.Inbox, "incoming Lobby sip:lobby@127.0.0.1\ncommand 1 Lobby open\nincoming Gate sip:gate@127.0.0.1\nreject 2 busy\n");
                // The run of Waits keeps the movie going while the hangup is appended below, so
                // the hangup arrives before Exit.
                server.Serve("/DerivatoZALNEVEL/main.swf", Movie(Ready, Register, Wait, Invoke("AcceptCall", "callid", "1"), Wait, Wait, Wait, Wait, Wait, Wait, Wait, Wait, Exit));

                Process porter = server.Start("runporter", "127.0.0.1", server.Port.ToString());
                // AcceptCall 1 answers the first incoming call. Once CallConnected is traced,
                // hangup 1 is appended to the inbox and must produce CallEnded 1.
                Assert.True(server.WaitFor("CallConnected"));
                File.AppendAllText(server.Inbox, "hangup 1\n");
                Assert.True(porter.WaitForExit(60000));

                Assert.Equal(new[] { "IncomingCall 1", "CommandReceived 1", "IncomingCall 2", "CallFailure 2", "RegistrationResult ", "CallConnected 1", "CallEnded 1" }, Names(server.Output));
                ExternalInterfaceCall[] events = Events(server.Output);
                Assert.Equal(new[] { "Lobby", "sip:lobby@127.0.0.1" }, new[] { ((Hashtable)events[0].Arguments[0])["from"], ((Hashtable)events[0].Arguments[0])["address"] });
                Assert.Equal(new[] { "Lobby", "open" }, new[] { ((Hashtable)events[1].Arguments[0])["from"], ((Hashtable)events[1].Arguments[0])["type"] });
                Assert.Equal("busy", ((Hashtable)events[3].Arguments[0])["error"]);
            }
        }

        [Fact]
        public void Closing_WhileRegisteredStopsTheRegistrationAndEnds()
        {
            using (Harness server = new Harness())
            {
                // The only checks are Run's: the program, still registered when Exit arrives, must
                // end within 60 seconds with code 0.
                Run(server, Ready, Register, Wait, Wait, Exit);
            }
        }

        [Fact]
        public void DisconnectClient_ShowsItsMessageThenStartsTheProgramAgain()
        {
            using (Harness server = new Harness())
            {
                // The first movie ends after DisconnectClient. The path's queue then serves the
                // second movie, which only exits, to the restarted program.
                server.Serve("/DerivatoZALNEVEL/main.swf", Movie(Ready, Register, Wait, Invoke("DisconnectClient", "reason", "network"), Wait), Movie(Ready, Exit));

                Process porter = server.Start("runporter", "127.0.0.1", server.Port.ToString());
                Assert.True(porter.WaitForExit(60000));
                Assert.Equal(0, porter.ExitCode);
                // Only the first four answers are checked, and each of them must be true.
                Assert.Equal(new[] { "<true />", "<true />", "<true />", "<true />" }, Answers(server.Output).Take(4));
                // A second request to the server shows that the program fetched the movie again
                // after the disconnect message.
                Assert.True(server.Requested(2), server.Output);
            }
        }
    }
}
