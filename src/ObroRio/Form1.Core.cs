/*
 * Connects the form to the native core and to the server that serves the movie. The constructor
 * picks a UI mode (1 to 4) from the first argument and hands the core a per-mode configuration
 * file in the user's application-data folder. Form1_Shown then chooses where to play the movie
 * from. Startup creates the core on demand and registers an account. ProcessEvents turns the
 * core's numbered events into movie messages, and its type 3 clears Module1.core so the next
 * Startup builds a new core. The log and configuration menu items fetch files from
 * _configuratorIPAddr and _configuratorIPPort and hand the raw bytes to SaveFetched.
 */
using System;
using System.Collections;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ObroRio
{
    /// <summary>
    /// Set by DisconnectClient; error holds the key of the message that timerError_Tick shows.
    /// </summary>
    public struct DisconnectStatus
    {
        public bool disconnected;
        public string error;
    }

    /// <summary>
    /// The error of the last failed Startup, sent to Flash as "RegistrationResult" by timerError_Tick.
    /// </summary>
    public struct StartupError
    {
        public string error;
    }

    public partial class Form1
    {
        /// <summary>
        /// args: the console's name, then the server's address, port and type when given. The
        /// configuration folder and the console's file are handed to the core before it starts.
        /// </summary>
        public unsafe Form1(string[] args)
        {
            InitializeComponent();

            // Maps runconfigurator to 1, runreceiver to 3 and runreceiverhd to 4; any other first
            // argument gives 2. args must hold at least one element, or args[0] throws.
            if (args[0] == "runconfigurator")
                _UIRunning = 1;
            else if (args[0] == "runreceiver")
                _UIRunning = 3;
            else if (args[0] == "runreceiverhd")
                _UIRunning = 4;
            else
                _UIRunning = 2;

            // Only mode 3 takes the second folder, so runreceiver plays
            // "/DerivatoZALNEVEL2/main.swf" while runreceiverhd plays
            // "/DerivatoZALNEVEL/main.swf".
            if (_UIRunning == 3)
                _ZalnevelSubfolderSwf = "DerivatoZALNEVEL2";
            else
                _ZalnevelSubfolderSwf = "DerivatoZALNEVEL";
            _ZalnevelServerSwf = "/" + _ZalnevelSubfolderSwf + "/main.swf";

            // A missing argument leaves an empty string, which Form1_Shown treats as not given.
            // Address and port are trimmed; the server type is not.
            _configuratorIPAddr = args.Length > 1 ? args[1].Trim() : "";
            _configuratorIPPort = args.Length > 2 ? args[2].Trim() : "";
            _configuratorServerType = args.Length > 3 ? args[3] : "";

            _configDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ObroRio");
            // Indexed by _UIRunning, so slot 0 is never picked; for example, runreceiver (3) gives
            // receiver.ini.
            _configFile = new string[] { "", "configurator.ini", "porter.ini", "receiver.ini", "receiverhd.ini" }[_UIRunning];
            // Does nothing when the folder already exists.
            Directory.CreateDirectory(_configDir);
            // The folder and the file name go to the core before core_am_init, which receives the
            // program's folder and the mode.
            Module1.core_set_config_dir((sbyte*)Marshal.StringToHGlobalAnsi(_configDir).ToPointer());
            Module1.core_set_config_file((sbyte*)Marshal.StringToHGlobalAnsi(_configFile).ToPointer());
            Module1.core_am_init((sbyte*)Marshal.StringToHGlobalAnsi(Application.StartupPath).ToPointer(), _UIRunning);

            // Kept by setWindowMode across its restart.
            videores = StringConfig("video", "videores");
            // An empty setting falls back to "vga".
            if (videores == "")
                videores = "vga";

            StringsResource = new ResourceManager("ObroRio.Strings", typeof(Form1).Assembly);
            // The logs menu is shown only in configurator mode (1).
            logsMenuStrip.Visible = _UIRunning == 1;
            notifyIcon.Icon = Icon;
            timer.Start();
        }

        /// <summary>
        /// Plays the movie from the address of the arguments, else from the URL the core keeps;
        /// with neither, Setup asks for the server.
        /// </summary>
        private unsafe void Form1_Shown(object sender, EventArgs e)
        {
            string swfUrl;

            appReady = true;
            // The address and the port must both be given; otherwise the URL stored by the core is
            // used.
            if (_configuratorIPAddr != "" && _configuratorIPPort != "")
                swfUrl = SetSwfUrl("http://", _configuratorIPAddr, _configuratorIPPort);
            else
                swfUrl = Marshal.PtrToStringAnsi((IntPtr)Module1.core_get_swfurl());

            // PtrToStringAnsi gives null when the core returns a null pointer, so both null and
            // empty open the setup dialog.
            if (swfUrl == null || swfUrl == "")
                setupToolStripMenuItem.PerformClick();
            else
                PlaySwf(swfUrl);
        }

        /// <summary>
        /// Reads one key of one section through the core, from the file set in the constructor;
        /// yields null when the core returns a null pointer.
        /// </summary>
        private unsafe string StringConfig(string section, string key)
        {
            IntPtr key_ptr = Marshal.StringToHGlobalAnsi(key);
            IntPtr section_ptr = Marshal.StringToHGlobalAnsi(section);

            return Marshal.PtrToStringAnsi((IntPtr)Module1.core_GetPrivateProfileString((sbyte*)section_ptr.ToPointer(), (sbyte*)key_ptr.ToPointer()));
        }

        /// <summary>
        /// Writes one key of one section through the core into the same configuration file that
        /// StringConfig reads.
        /// </summary>
        private unsafe void WriteConfig(string section, string key, string value)
        {
            IntPtr key_ptr = Marshal.StringToHGlobalAnsi(key);
            IntPtr section_ptr = Marshal.StringToHGlobalAnsi(section);
            IntPtr value_ptr = Marshal.StringToHGlobalAnsi(value);

            Module1.core_WritePrivateProfileString((sbyte*)section_ptr.ToPointer(), (sbyte*)key_ptr.ToPointer(), (sbyte*)value_ptr.ToPointer());
        }

        /// <summary>
        /// Registers the account of the movie's object (username, password, domain), creating the
        /// core first when none exists. Returns 0 on success, the core's positive error number,
        /// or -1 when the object holds no username.
        /// </summary>
        private unsafe int Startup(ExternalInterfaceCallEventArgs e)
        {
            Hashtable properties = null;
            int result;

            // A call with no arguments is refused with -1, the same as a missing username.
            if (e.FunctionCall.Arguments.Length == 0)
                return -1;
            properties = (Hashtable)e.FunctionCall.Arguments[0];
            // A Hashtable gives null for a missing key, so an absent username and an empty one
            // both return -1.
            if ((string)properties["username"] == null || (string)properties["username"] == "")
                return -1;

            // The core is created only once; it is created again only after ProcessEvents has
            // cleared it on event type 3.
            if (Module1.core == null)
            {
                result = Module1.core_new(_UIRunning);
                // A nonzero result from core_new is returned as is, and Module1.core stays null.
                if (result != 0)
                    return result;
                Module1.core = Module1.get_core();
            }

            IntPtr username_ptr = Marshal.StringToHGlobalAnsi((string)properties["username"]);
            IntPtr password_ptr = Marshal.StringToHGlobalAnsi((string)properties["password"]);
            IntPtr domain_ptr = Marshal.StringToHGlobalAnsi((string)properties["domain"]);
            IntPtr empty_ptr = Marshal.StringToHGlobalAnsi("");

            // The username is passed as both the first and the second argument, and an empty
            // string as the fourth.
            result = Module1.auth_info_new((sbyte*)username_ptr.ToPointer(), (sbyte*)username_ptr.ToPointer(), (sbyte*)password_ptr.ToPointer(), (sbyte*)empty_ptr.ToPointer(), (sbyte*)domain_ptr.ToPointer());
            if (result != 0)
                return result;

            // The result of this call becomes Startup's result.
            return Module1.proxy_config_write((sbyte*)username_ptr.ToPointer(), 1, (sbyte*)domain_ptr.ToPointer(), (sbyte*)empty_ptr.ToPointer(), 3600);
        }

        /// <summary>
        /// The login that SetUserData saved, as username and password.
        /// </summary>
        private unsafe object GetUserData()
        {
            Hashtable properties = new Hashtable();

            // Fixed to these two keys; a key the core has no value for gets null.
            foreach (string key in new string[] { "username", "password" })
            {
                IntPtr key_ptr = Marshal.StringToHGlobalAnsi(key);
                properties.Add(key, Marshal.PtrToStringAnsi((IntPtr)Module1.Login_get_info((sbyte*)key_ptr.ToPointer())));
            }
            return properties;
        }

        /// <summary>
        /// Passes one event of the core to the movie.
        /// </summary>
        private unsafe void ProcessEvents(events_log_data* events)
        {
            string from = Marshal.PtrToStringAnsi((IntPtr)events->from);
            string address = Marshal.PtrToStringAnsi((IntPtr)events->address);
            string error = Marshal.PtrToStringAnsi((IntPtr)events->error);
            string callid = events->callid.ToString();

            // Event types outside 1 to 10 are ignored.
            switch (events->type)
            {
                case 1:
                    SendResult("RegistrationResult", true, error);
                    break;
                case 2:
                    // Registration failed, so the user can reach Setup again to pick another
                    // server.
                    setupToolStripMenuItem.Enabled = true;
                    SendResult("RegistrationResult", false, error);
                    break;
                case 3:
                    // The core is destroyed and the reference cleared, so the next Startup builds
                    // a fresh core.
                    Module1.core_destroy();
                    Module1.core = null;
                    break;
                case 4:
                    // The window is woken before the movie hears of the incoming call.
                    WakeUp();
                    SendCallEvents("IncomingCall", from, address, callid);
                    break;
                case 5:
                    SendCallEvents("OutgoingCall", from, address, callid);
                    break;
                case 6:
                    SendCallEvents("CallConnected", from, address, callid);
                    break;
                case 7:
                    SendCallEvents("CallEnded", from, address, callid);
                    break;
                case 8:
                    SendCallFailure("CallFailure", from, address, callid, error);
                    break;
                case 9:
                    // Also passes the id of the call being replaced.
                    SendReplacesEvents("CallReplaced", from, address, callid, events->replacedid.ToString());
                    break;
                case 10:
                    // Unlike the call events, the call id goes before the sender here.
                    SendMessageEvents("CommandReceived", callid, from, Marshal.PtrToStringAnsi((IntPtr)events->command));
                    break;
            }
        }

        /// <summary>
        /// Shows the window, no longer minimised, in front of the others.
        /// </summary>
        private void WindowRestore()
        {
            this.Show();
            // Show alone leaves a minimised window minimised.
            if (this.WindowState == FormWindowState.Minimized)
                this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        /// <summary>
        /// Asks for the server's address and port and plays the movie from there. The configurator's
        /// logs and its watchdog reloads use them from then on.
        /// </summary>
        private void setupToolStripMenuItem_Click(object sender, EventArgs e)
        {
            FSelectUIIP addressForm = new FSelectUIIP();

            // On cancel the previous address and port are kept.
            if (addressForm.ShowDialog() == DialogResult.OK)
            {
                _configuratorIPAddr = addressForm.IpAddress;
                _configuratorIPPort = addressForm.IpPort;
                PlaySwf(SetSwfUrl("http://", addressForm.IpAddress, addressForm.IpPort));
            }
            // Disposed whether or not the user confirmed.
            addressForm.Dispose();
        }

        private void systemLogsMenuItem_Click(object sender, EventArgs e)
        {
            SaveLog("system");
        }

        private void pabxLogsMenuItem_Click(object sender, EventArgs e)
        {
            SaveLog("pabx");
        }

        private void webServerLogsMenuItem_Click(object sender, EventArgs e)
        {
            SaveLog("webserver");
        }

        private void cdrLogsMenuItem_Click(object sender, EventArgs e)
        {
            SaveLog("cdr");
        }

        private unsafe void getSystemConfigurationMenuItem_Click(object sender, EventArgs e)
        {
            IntPtr host_ptr = Marshal.StringToHGlobalAnsi(_configuratorIPAddr);
            IntPtr path_ptr = Marshal.StringToHGlobalAnsi("/config/system.xml");

            // Convert.ToUInt16 turns "8080" into 8080; an empty port throws FormatException, and
            // one above 65535 throws OverflowException.
            SaveFetched(Module1.readhtmlfromurl((sbyte*)host_ptr.ToPointer(), Convert.ToUInt16(_configuratorIPPort, 10), (sbyte*)path_ptr.ToPointer()), "system.xml");
        }

        /// <summary>
        /// Fetches the log of one kind for the date the user picks, from /logs/kind/yyyyMMdd.csv.
        /// </summary>
        private unsafe void SaveLog(string kind)
        {
            FSelectDateLog dateForm = new FSelectDateLog();

            if (dateForm.ShowDialog() == DialogResult.OK)
            {
                // For kind "pabx" the path becomes /logs/pabx/ followed by the date and .csv, and
                // the suggested file name becomes pabx_ followed by the date and .csv.
                string date = ((DateTime)dateForm.selectedDate).ToString("yyyyMMdd");
                IntPtr host_ptr = Marshal.StringToHGlobalAnsi(_configuratorIPAddr);
                IntPtr path_ptr = Marshal.StringToHGlobalAnsi("/logs/" + kind + "/" + date + ".csv");

                SaveFetched(Module1.getcsv((sbyte*)host_ptr.ToPointer(), Convert.ToUInt16(_configuratorIPPort, 10), (sbyte*)path_ptr.ToPointer()), kind + "_" + date + ".csv");
            }
            dateForm.Dispose();
        }

        /// <summary>
        /// Saves what a fetch returned where the user says; a failed fetch (null) saves nothing.
        /// </summary>
        private unsafe void SaveFetched(sbyte* data, string fileName)
        {
            // A null from readhtmlfromurl or getcsv means the fetch failed; only a warning is
            // shown.
            if (data == null)
            {
                MessageBox.Show(StringsResource.GetString("fetch_err.Text"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            int length = 0;
            // The data must end in a zero byte, which is not copied; for "ab" followed by zero,
            // length is 2.
            while (data[length] != 0)
                length++;
            byte[] bytes = new byte[length];
            Marshal.Copy((IntPtr)data, bytes, 0, length);

            SaveFileDialog saveDialog = new SaveFileDialog();
            saveDialog.FileName = fileName;
            // On cancel the fetched bytes are dropped.
            if (saveDialog.ShowDialog() == DialogResult.OK)
                File.WriteAllBytes(saveDialog.FileName, bytes);
            saveDialog.Dispose();
        }
    }
}
