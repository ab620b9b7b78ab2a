/*
 * Hosts a Flash ActiveX movie as the user interface and connects it to a native core reached
 * through Module1. Calls from the movie arrive through FlashCall, are decoded and dispatched by
 * name in OnExternalInterfaceCall, and each handler turns its Hashtable arguments into core calls
 * and returns a value that is encoded back to the movie. Results and events go the other way
 * through Call. A 55 ms timer runs core_iterate and passes each queued core event to
 * ProcessEvents. Closing is coordinated through the static flags swfReady and appCanClose: while
 * the movie is ready, the first close request only sends it ClientClose, and later closes release
 * the core and quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Diagnostics;
using System.Resources;
using System.Collections;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace ObroRio
{
    public partial class Form1 : Form
    {
        #region Variables

        /// <summary>
        /// Returned to the movie as the answer to its isReady call.
        /// </summary>
        private static bool appReady = false;
        /// <summary>
        /// Becomes true when the movie calls setSWFIsReady and is reset by every PlaySwf. While it
        /// is true, close requests ask the movie first by sending ClientClose, and the
        /// timerSwf_Tick reload check stops.
        /// </summary>
        private static bool swfReady = false;
        private static int registrationFails = 0;
        private static int requestFails = 0;
        /// <summary>
        /// Once true, Form1_FormClosing runs the core teardown instead of asking the movie or
        /// hiding the window. Static, so it survives for the whole process, including the restart
        /// path in RestartFlash.
        /// </summary>
        private static bool appCanClose = false;
        public bool isLogged = false;
        public unsafe sbyte* sessionID;

        /// <summary>
        /// Windows message ids. The two session-end messages are intercepted in WndProc; the
        /// system-command pair is posted by ScreenOn to power the monitor.
        /// </summary>
        private const int WM_QUERYENDSESSION = 0x0011;
        private const int WM_ENDSESSION = 0x0016;
        private const uint WM_SYSCOMMAND = 0x0112;
        private const uint SC_MONITORPOWER = 0xF170;
        #endregion


        /// <summary>
        /// FlushMemory calls this with -1 for both sizes, which in Win32 asks the system to trim
        /// the process working set as far as it can.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);  

        /// <summary>
        /// When the session is ending and the movie is ready but closing has not been allowed, the
        /// message is consumed after sending ClientClose. If the movie is not ready, the form
        /// closes immediately. In every other case the message goes on to the default handling.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            switch (m.Msg)
            {
                case WM_QUERYENDSESSION:
                case WM_ENDSESSION:

                    if (swfReady)
                    {
                        if (appCanClose == false)
                        {
                            // The early return skips base.WndProc, so the default handling never
                            // sees this session-end message.
                            SendResult("ClientClose", true, "");
                            return;
                        }
                    }
                    else
                    {
                        appCanClose = true;
                        // With appCanClose already set, the FormClosing raised by Close takes the
                        // teardown branch.
                        Close();
                    }
                    break;
            }

            base.WndProc(ref m);
        }

        /// <summary>
        /// Maps a resolution name to a size, stores it in the configuration and restarts the
        /// application. Only all-lowercase or all-uppercase names match; any other input, such as
        /// "Svga" or null, falls back to the vga defaults. For example, "XGA" gives xga with a size
        /// of 1024x768.
        /// </summary>
        public void setWindowMode(string resolution)
        {
            string videoresLocal = null;
            int videoWidth, videoHeight;
            
            // Defaults apply when no branch below matches.
            videoresLocal = "vga";
            videoWidth = 640;
            videoHeight = 480;

            if (resolution == "vga" || resolution == "VGA")
            {
                videoresLocal = "vga";
                videoWidth = 640;
                videoHeight = 480;
           }
            else if (resolution == "svga" || resolution == "SVGA")
            {
                videoresLocal = "svga";
                videoWidth = 800;
                videoHeight = 600;
            }
            else if (resolution == "xga" || resolution == "XGA")
            {
                videoresLocal = "xga";
                videoWidth = 1024;
                videoHeight = 768;
            }
            else if (resolution == "720p" || resolution == "720P")
            {
                videoresLocal = "720p";
                videoWidth = 1280;
                videoHeight = 720;
            }

            // String comparison by value. The fields change only when the name differs, but the
            // configuration is written and the application restarts either way.
            if (videoresLocal != videores)
			{
                videores = videoresLocal;
                videoH = videoHeight;
                videoW = videoWidth;
			}   
            WriteConfig("video", "videores", videores);
            
           // Restarts the whole application; the constructor reads videores back from the
           // configuration, so it reaches the Flash URL built in PlaySwf.
           RestartFlash();
        }
        /// <summary>
        /// This overload ignores the resolution: it sets a fixed 1024x724 normal window and resizes
        /// the Flash control to the new client area.
        /// </summary>
        public void setWindowMode()
        {
            Height = 724;
            Width = 1024;
            WindowState = FormWindowState.Normal;
            this.axShockwaveFlash.Size = this.ClientSize;
        }

        #region InitializeComponent

        /// <summary>
        /// Builds the controls from localized resources and wires their handlers. The core timer
        /// ticks every 55 ms and timerSwf every 30 s, while timerError keeps the default WinForms
        /// interval of 100 ms. Controls added earlier sit higher in z-order, so the menu strip and
        /// the picture box, whose handle SetVideoLayout gives to the core, are drawn above the
        /// Flash control. The tray icon shows contextMenuStrip on right click.
        /// </summary>
        private void InitializeComponent()
        {



            #region Variables
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            #endregion
            

            #region Components
            this.components = new System.ComponentModel.Container();
            this.axShockwaveFlash = new AxShockwaveFlashObjects.AxShockwaveFlash();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.setupToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.timerSwf = new System.Windows.Forms.Timer(this.components);
            this.timerError = new System.Windows.Forms.Timer(this.components);
            this.logsMenuStrip = new System.Windows.Forms.MenuStrip();
            this.logsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.systemLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pabxLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.webServerLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.eventsLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cdrLogsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.getSystemConfigurationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.contextMenuStrip.SuspendLayout();
            this.logsMenuStrip.SuspendLayout();
            this.SuspendLayout();
            #endregion
                    

            #region axShockwaveFlash
            resources.ApplyResources(this.axShockwaveFlash, "axShockwaveFlash");
            this.axShockwaveFlash.Name = "axShockwaveFlash";
            this.axShockwaveFlash.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("axShockwaveFlash.OcxState")));
            this.axShockwaveFlash.FlashCall += new AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEventHandler(axShockwaveFlash_FlashCall);
            #endregion

            #region pictureBox
            Color color = SystemColors.Control;
            pictureBox.BackColor = color;
            resources.ApplyResources(pictureBox, "pictureBox");
            pictureBox.Name = "pictureBox";
            pictureBox.TabStop = false;
            pictureBox.MouseDoubleClick += new MouseEventHandler(pictureBox_MouseDoubleClick);
            #endregion

            #region Timer
            this.timer.Interval = 55;
            this.timer.Tick += new EventHandler(timer_Tick);
            #endregion

            #region notifyIcon
            this.notifyIcon.ContextMenuStrip = this.contextMenuStrip;
            resources.ApplyResources(this.notifyIcon, "notifyIcon");
            this.notifyIcon.MouseClick += new MouseEventHandler(notifyIcon_MouseClick);
            #endregion

            #region contextMenuStrip
            resources.ApplyResources(this.contextMenuStrip, "contextMenuStrip");
            this.contextMenuStrip.Items.AddRange(new ToolStripItem[] {
            this.setupToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.contextMenuStrip.Name = "contextMenuStrip";
            #endregion

            #region setupToolStripMenuItem
            this.setupToolStripMenuItem.Name = "setupToolStripMenuItem";
            resources.ApplyResources(this.setupToolStripMenuItem, "setupToolStripMenuItem");
            this.setupToolStripMenuItem.Click += new System.EventHandler(this.setupToolStripMenuItem_Click);
            #endregion

            #region exitToolStripMenuItem
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            resources.ApplyResources(this.exitToolStripMenuItem, "exitToolStripMenuItem");
            this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
            #endregion

            #region timerSwf
            this.timerSwf.Interval = 30000;
            this.timerSwf.Tick += new System.EventHandler(this.timerSwf_Tick);
            #endregion

            #region timerError
            this.timerError.Tick += new System.EventHandler(this.timerError_Tick);
            #endregion

            #region logsMenuStrip
            this.logsMenuStrip.Items.AddRange(new ToolStripItem[]{ this.logsMenuItem });
            resources.ApplyResources(this.logsMenuStrip, "logsMenuStrip");
            this.logsMenuStrip.Name = "logsMenuStrip";
            #endregion

            #region logsMenuItem
            this.logsMenuItem.DropDownItems.AddRange(new ToolStripItem[] { 
                                                    this.systemLogsMenuItem,
                                                    this.pabxLogsMenuItem,
                                                    this.webServerLogsMenuItem,
                                                    this.eventsLogsMenuItem,
                                                    this.cdrLogsMenuItem,
                                                    this.getSystemConfigurationMenuItem
            });

            this.logsMenuItem.Name = "logsMenuItem";
            resources.ApplyResources(this.logsMenuItem, "logsMenuItem");
            #endregion

            #region systemLogsMenuItem
            this.systemLogsMenuItem.Name = "systemLogsMenuItem";
            resources.ApplyResources(this.systemLogsMenuItem, "systemLogsMenuItem");
            this.systemLogsMenuItem.Click += new System.EventHandler(this.systemLogsMenuItem_Click);
            #endregion

            #region pabxLogsMenuItem
            this.pabxLogsMenuItem.Name = "pabxLogsMenuItem";
            resources.ApplyResources(this.pabxLogsMenuItem, "pabxLogsMenuItem");
            this.pabxLogsMenuItem.Click += new System.EventHandler(this.pabxLogsMenuItem_Click);
            #endregion

            #region webServerLogsMenuItem
            this.webServerLogsMenuItem.Name = "webServerLogsMenuItem";
            resources.ApplyResources(this.webServerLogsMenuItem, "webServerLogsMenuItem");
            this.webServerLogsMenuItem.Click += new System.EventHandler(this.webServerLogsMenuItem_Click);
            #endregion

            #region eventsLogsMenuItem
            resources.ApplyResources(this.eventsLogsMenuItem, "eventsLogsMenuItem");
            this.eventsLogsMenuItem.Name = "eventsLogsMenuItem";
            this.eventsLogsMenuItem.Click += new System.EventHandler(this.eventsLogsMenuItem_Click);
            #endregion

            #region cdrLogsMenuItem
            this.cdrLogsMenuItem.Name = "cdrLogsMenuItem";
            resources.ApplyResources(this.cdrLogsMenuItem, "cdrLogsMenuItem");
            this.cdrLogsMenuItem.Click += new System.EventHandler(this.cdrLogsMenuItem_Click);
            #endregion

            #region getSystemConfigurationMenuItem
            this.getSystemConfigurationMenuItem.Name = "getSystemConfigurationMenuItem";
            resources.ApplyResources(this.getSystemConfigurationMenuItem, "getSystemConfigurationMenuItem");
            this.getSystemConfigurationMenuItem.Click += new System.EventHandler(this.getSystemConfigurationMenuItem_Click);
            #endregion

            #region Form1
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.logsMenuStrip);
            this.Controls.Add(this.pictureBox);
            this.Controls.Add(this.axShockwaveFlash);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.MainMenuStrip = this.logsMenuStrip;
            this.MaximizeBox = false;
            this.Name = "Form1";
            this.Shown += new EventHandler(this.Form1_Shown);
            this.Resize += new EventHandler(this.Form1_Resize);
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.axShockwaveFlash)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.contextMenuStrip.ResumeLayout(false);
            this.logsMenuStrip.ResumeLayout(false);
            this.logsMenuStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
            #endregion
        }

        #endregion

        /// <summary>
        /// Disposes the components container, which owns the designer timers, the tray icon, the
        /// context menu and the timers that ExitProgram, ControlExitProgram and OpenSetup create on
        /// demand.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                }
                finally
                {
                    // Placed in finally so that the base form is disposed even if disposing a
                    // component throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        #region Events
        /// <summary>
        /// Handles three cases. On the first user close, the movie is asked through ClientClose and
        /// the close is cancelled; if the movie is not ready, the form closes outright. Once
        /// closing is allowed, or Windows is shutting down, registration is stopped, the core is
        /// released and the process quits. Any other close reason while closing is not allowed only
        /// hides the window, leaving the tray icon.
        /// </summary>
        private unsafe void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (appCanClose == false && e.CloseReason == CloseReason.UserClosing)
            {
                if (swfReady)
                {
                    // Set before the request goes out, so the next close attempt, for example from
                    // timerExit_Tick, passes straight to teardown.
                    appCanClose = true;
                    e.Cancel = true;
                    SendResult("ClientClose", true, "");
                }
                else
                {
                    appCanClose = true;
                    // The nested Close raises FormClosing again, and with appCanClose now true it
                    // takes the teardown branch.
                    Close();
                }
            }
            else if (appCanClose == true || e.CloseReason == CloseReason.WindowsShutDown)
            {
                if (Module1.core != null)
                {
                    // A zero return is success here. The core is then pumped until it clears
                    // itself; on failure it is destroyed directly instead.
                    if (Module1.register_stop() == 0)
                    {
                        // The loop ends only when Module1.core becomes null. Calling timer_Tick
                        // directly keeps the core iterating and its events processed while
                        // unregistration completes, because the form's timer cannot tick inside
                        // this handler.
                        while (Module1.core != null)
                        {
                            timer_Tick(sender, e);
                        }
                    }
                    else
                    {
                        Module1.core_destroy();
                    }
                }
                // Hides the tray icon before quitting so that it is removed from the notification
                // area.
                notifyIcon.Visible = false;
                Module1.core_am_quit();
            }
            else
            {
                e.Cancel = true;
                this.Visible = false;
            }
        }

        /// <summary>
        /// Runs one step of the core, then drains the core's event log. Exceptions from
        /// core_iterate are only traced, so one failing step does not stop the event processing
        /// after it.
        /// </summary>
        private unsafe void timer_Tick(object sender, EventArgs e)
        {
            _MSList* item;
            events_log_data* events;

            try
            {
                Module1.core_iterate();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
            }

            // The log is a linked list; each node's data points to an events_log_data record.
            item = Module1.events_log_get();
            // The core is checked on every step because an event handler may release it; once it
            // is null, the remaining events are not processed.
            while (Module1.core != null && item != null)
            {
                events = (events_log_data*)item->data;
                ProcessEvents(events);
                
                item = item->next;
            }
            // The log is freed after every pass, including a pass cut short, so any unprocessed
            // events are dropped with it.
            Module1.events_log_free();
        }

        /// <summary>
        /// Keeps the Flash movie filling the whole client area after every resize.
        /// </summary>
        private void Form1_Resize(object sender, EventArgs e)
        {
            this.axShockwaveFlash.Size = this.ClientSize;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Turns the monitor on and restores the window. Any failure is only traced.
        /// </summary>
        private void WakeUp()
        {
            try
            {
                this.ScreenOn();
                this.WindowRestore();
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Brings the desktop window to the foreground and posts SC_MONITORPOWER with lParam -1,
        /// which in the Win32 convention turns the monitor on. Nothing is done if there is no
        /// desktop window handle.
        /// </summary>
        private unsafe void ScreenOn()
        {
            HWND__* h_wnd = Module1.GetDesktopWindow();

            if (h_wnd != null)
            {
                Module1.SetForegroundWindow(h_wnd);
                Module1.PostMessageA((HWND__*)(-1), WM_SYSCOMMAND, SC_MONITORPOWER, -1);
            }
        }

        /// <summary>
        /// Joins scheme, host and port with a colon before the port, appends _ZalnevelServerSwf and
        /// passes an ANSI copy to the core. timerSwf_Tick later reads the URL back with
        /// core_get_swfurl. Returns the managed string.
        /// </summary>
        private unsafe string SetSwfUrl(string swfHttp, string swfIp, string swfPort)
        {
            string configSwfUrl = swfHttp + swfIp + ":" + swfPort + _ZalnevelServerSwf;

            IntPtr url_ptr = Marshal.StringToHGlobalAnsi(configSwfUrl);
            Module1.core_set_swfurl((sbyte*)url_ptr.ToPointer());
            
            return configSwfUrl;

        }

        /// <summary>
        /// Play Flash file
        /// </summary>
        /// <param name="swfUrl">Site path</param>
        private void PlaySwf(String swfUrl)
        {
            try
            {
                // Stays false until the newly loaded movie calls setSWFIsReady.
                swfReady = false;

                // In modes 2 and 3 a query string carries the theme and the current videores. The
                // current time, in the default culture-dependent DateTime format, ends the query,
                // so each load requests a different URL.
                if (_UIRunning == 2 || _UIRunning == 3)
                {
                    DateTime currentTime = System.DateTime.Now;

                    swfUrl = swfUrl + "?"
                              + "theme=choice&"
                            + "videores=" + videores + "&"
                            + currentTime;
                }

                // The variable is set on the control before the movie is loaded.
                axShockwaveFlash.SetVariable("__authorize__", "{AUTHORIZE-KEY-PLACEHOLDER}");
                axShockwaveFlash.LoadMovie(0, swfUrl);

                // Stopping before starting restarts the full 30-second window. If the movie has
                // not reported ready by the time it ends, timerSwf_Tick loads it again.
                timerSwf.Stop();
                timerSwf.Start();

                // The wait cursor stays until OnExternalInterfaceCall handles setSWFIsReady.
                UseWaitCursor = true;

                // Mode 1 clears the wait state at once instead of waiting for the movie to report
                // ready.
                if (_UIRunning == 1)
                {
                    swfReady = false;
                    UseWaitCursor = false;
                }
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }
        }

        /// <summary>
        /// Flash restart
        /// </summary>
        private void RestartFlash()
        {
            // Without this flag, the FormClosing raised while Application.Restart closes the form
            // would fall into the last branch, which cancels the close and hides the window. With
            // it, the core is released before the new process starts.
            appCanClose = true;
            Application.Restart();
        }

        /// <summary>
        /// Returns the rest of Full after the length of Left
        /// </summary>
        private String GetSubstringOnRight(String Full, String Left)
        {
            // Returns Full minus the first Left.Length characters, without checking that Full
            // actually starts with Left. For example, "abcdef" with "abc" gives "def"; if Full is
            // shorter than Left, the result is empty.
            String temp;
            if (Full.Length < Left.Length)
            {
                temp = "";
            }
            else
            {
                temp = Full.Substring(Left.Length);
            }

                return temp;
        }

        /// <summary>
        /// Window restore with messagebox
        /// </summary>
        private void WindowRestoreAndMessage(string message)
        {
            // The window is restored first so the dialog appears over a visible form. ShowDialog
            // blocks, so timerError_Tick restarts the application only after the user closes the
            // message.
            this.WindowRestore();
            FmessageProgressBar outMessageBox = new FmessageProgressBar(message, 30);
            outMessageBox.ShowDialog();  
        }

        /// <summary>
        /// Remove Ram Memory
        /// </summary>
        public static void FlushMemory()
        {
            // Two collect passes: objects whose finalizers run after the first pass can be
            // reclaimed in the second. The working set is then trimmed, but only on NT platforms,
            // where the imported call exists.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (System.Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }

        /// <summary>
        /// Reads a configuration value through the core and returns true only for an integer
        /// greater than zero. For example, "1" gives true, while "0" and "-1" give false. An empty
        /// string gives false, and a null pointer also gives false because Convert.ToInt32 turns
        /// null into 0. Non-numeric text throws FormatException.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool BooleanConfig(string section, string key)
        {
            string value = null;
            int valueInt;

            IntPtr key_ptr = Marshal.StringToHGlobalAnsi(key);
            IntPtr section_ptr = Marshal.StringToHGlobalAnsi(section);

            value = Marshal.PtrToStringAnsi((IntPtr)Module1.core_GetPrivateProfileString((sbyte*)section_ptr.ToPointer(), (sbyte*)key_ptr.ToPointer()));
            // The unmanaged key and section copies are released right after the read, before the
            // value is converted.
            Marshal.FreeHGlobal(key_ptr);
            Marshal.FreeHGlobal(section_ptr);

            if (value == "")
                valueInt = 0;
            else
                valueInt = Convert.ToInt32(value, 10);

            return valueInt > 0;
        }

        /// <summary>
        /// Like BooleanConfig but returns the integer itself. An empty value defaults to 2, while a
        /// null result from the core converts to 0.
        /// </summary>
        private unsafe int IntConfig(string section, string key)
        {
            string value = null;
            int valueInt;

            IntPtr key_ptr = Marshal.StringToHGlobalAnsi(key);
            IntPtr section_ptr = Marshal.StringToHGlobalAnsi(section);

            value = Marshal.PtrToStringAnsi((IntPtr)Module1.core_GetPrivateProfileString((sbyte*)section_ptr.ToPointer(), (sbyte*)key_ptr.ToPointer()));
            Marshal.FreeHGlobal(key_ptr);
            Marshal.FreeHGlobal(section_ptr);

            if (value == "")
                valueInt = 2;
            else
                valueInt = Convert.ToInt32(value, 10);

            return valueInt;
        }
        #endregion


            
        #region External Interface

        /// <summary>
        /// Every request from the movie passes through here. Requests that name SetUserData carry a
        /// username and password, so they are kept out of the trace. A null request is still traced
        /// and then fails to decode in _flashControl_FlashCall, where the error is caught.
        /// </summary>
        private void axShockwaveFlash_FlashCall(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEvent e)
        {
            //Mensagens do Flash para o C#
            /*Recebe as mensagens do FrontEnd. Procura pela função, faz as verificações necessárias e chama a função correspondente na Core.dll para o cliente
            Recebe o resultado da Core.dll e envia de volta para o FrontEnd*/
            if (e.request == null || e.request.IndexOf("\"SetUserData\"", StringComparison.Ordinal) < 0)
                Trace.WriteLine(e.request);
            this._flashControl_FlashCall(sender, e, this.axShockwaveFlash);
        }

        /// <summary>
        /// Dispatches a decoded call by its exact, case-sensitive function name and returns the
        /// value that is encoded back to the movie. Unknown names return false. Most handlers
        /// return a bool; GetVideoLayout returns a Hashtable.
        /// </summary>
        private object OnExternalInterfaceCall(ExternalInterfaceCallEventArgs e)
        {
            object returnFunc;
            if (e.FunctionCall.FunctionName == "isReady")
            {
                returnFunc = Form1.appReady;
            }
            else if (e.FunctionCall.FunctionName == "setSWFIsReady")
            {
                // The movie's readiness signal: it ends the wait cursor, shows and focuses the
                // Flash control, and stops the timerSwf reload cycle on its next tick.
                swfReady = true;
                UseWaitCursor = false;
                this.axShockwaveFlash.Visible = true;
                this.axShockwaveFlash.Focus();
                returnFunc = true;
            }
            else if (e.FunctionCall.FunctionName == "GetUserData")
            {
                returnFunc = this.GetUserData();
            }
            else if (e.FunctionCall.FunctionName == "SetUserData")
            {
                returnFunc = this.SetUserData(e);
            }
            else if (e.FunctionCall.FunctionName == "Startup")
            {
                // Cleared first so that a stale error from an earlier attempt is never reported by
                // timerError_Tick.
                startupError.error = "";

                // Zero is success. A positive code is reported to the movie as its number, and a
                // negative code as the localized startup_err text.
                int rStartup = Startup(e);
                if (rStartup == 0)
                {
                    setupToolStripMenuItem.Enabled = false;
                    returnFunc = true;
                }
                else
                {
                    string error = "";

                    if (rStartup > 0)
                        error = rStartup.ToString();
                    else
                        error = StringsResource.GetString("startup_err.Text");

                    startupError.error = error;

                    // The failure reaches the movie later: timerError_Tick sends
                    // RegistrationResult with result false and this error. Setup is enabled again
                    // so the user can change settings after a failed start.
                    timerError.Start();
                    setupToolStripMenuItem.Enabled = true;
                    returnFunc = false;
                }
            }
            else if (e.FunctionCall.FunctionName == "Deregistration")
            {
                // Setup is enabled again only after a successful unregistration; on failure it
                // keeps its current state.
                if (this.Deregistration(e) == true)
                {
                    setupToolStripMenuItem.Enabled = true;
                    returnFunc = true;
                }
                else
                {
                    returnFunc = false;
                }
            }
            else if (e.FunctionCall.FunctionName == "AcceptCall")
            {
                returnFunc = this.AcceptCall(e);
            }

            else if (e.FunctionCall.FunctionName == "CloseCall")
            {
                returnFunc = this.CloseCall(e);
            }

            else if (e.FunctionCall.FunctionName == "NewCall")
            {
                returnFunc = this.NewCall(e);
            }

            else if (e.FunctionCall.FunctionName == "HoldCall")
            {
                returnFunc = this.HoldCall(e);
            }

            else if (e.FunctionCall.FunctionName == "ReleaseCall")
            {
                returnFunc = this.ReleaseCall(e);
            }

            else if (e.FunctionCall.FunctionName == "AutoInsertion")
            {
                returnFunc = this.AutoInsertion(e);
            }

            else if (e.FunctionCall.FunctionName == "TransferCall")
            {
                returnFunc = this.TransferCall(e);
            }
            else if (e.FunctionCall.FunctionName == "SetVideoLayout")
            {
                returnFunc = this.SetVideoLayout(e);
            }
            else if (e.FunctionCall.FunctionName == "GetVideoLayout")
            {
                returnFunc = this.GetVideoLayout(e);
            }
            else if (e.FunctionCall.FunctionName == "setWindowMode")
            {
                // The first argument must be a string. This call never returns to the movie in
                // practice, because setWindowMode restarts the application.
                this.setWindowMode((string)e.FunctionCall.Arguments[0]);
                returnFunc = true;
            }
            else if (e.FunctionCall.FunctionName == "SendCommand")
            {
                returnFunc = this.SendCommand(e);
            }

            else if (e.FunctionCall.FunctionName == "MuteCall")
            {
                returnFunc = MuteCall(e);
            }

            else if (e.FunctionCall.FunctionName == "UnmuteCall")
            {
                returnFunc = UnmuteCall(e);
            }

            else if (e.FunctionCall.FunctionName == "SetRedirect")
            {
                returnFunc = this.SetRedirect(e);
            }
            else if (e.FunctionCall.FunctionName == "DisconnectClient")
            {
                returnFunc = DisconnectClient(e);
            }

            else if (e.FunctionCall.FunctionName == "StartMonitoring")
            {
                returnFunc = this.Monitoring(e, 1);
            }
            else if (e.FunctionCall.FunctionName == "StopMonitoring")
            {
                returnFunc = this.Monitoring(e, 0);
            }
            else if (e.FunctionCall.FunctionName == "PlaySound")
            {
                returnFunc = this.PlaySound(e);
            }

            else if (e.FunctionCall.FunctionName == "ExitProgram")
            {
                returnFunc = this.ExitProgram(e);
            }
            else if (e.FunctionCall.FunctionName == "OpenSetup")
            {
                returnFunc = this.OpenSetup(e);
            }
            else if (e.FunctionCall.FunctionName == "SetPrivacy")
            {
                // Privacy is handled only in UI modes 2 and 3; in the other modes the call returns
                // false without reaching the core.
                if (_UIRunning ==  2 || _UIRunning == 3)  
                    returnFunc = SetPrivacy(e);
                else
                    returnFunc = false;
            }
            else
            {
                returnFunc = false;
            } 
            return returnFunc;
        }
        
        /// <summary>
        /// Each argument is a Hashtable whose "callid" holds a base-10 string. Calls are accepted
        /// in order, and the first nonzero core result returns false, leaving the earlier ones
        /// accepted. No arguments gives true.
        /// </summary>
        private object AcceptCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                if (Module1.core_accept_call(Convert.ToInt32((string)properties["callid"], 10)) != 0)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Same pattern as AcceptCall, but an empty callid is sent to the core as 0.
        /// </summary>
        private object CloseCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            string callid = null;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                if ((string)properties["callid"] == "")
                    callid = "0";
                else
                    callid = (string)properties["callid"];

                if (Module1.core_terminate_call(Convert.ToInt32(callid, 10)) != 0)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Places one call per argument, passing "to" first and "address" second to core_invite.
        /// Both unmanaged copies are released before the result is checked, so they are freed even
        /// on failure.
        /// </summary>
        private unsafe object NewCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                IntPtr address_ptr = Marshal.StringToHGlobalAnsi((string)properties["address"]);
                IntPtr to_ptr = Marshal.StringToHGlobalAnsi((string)properties["to"]);

                int invited = Module1.core_invite((sbyte*)to_ptr.ToPointer(), (sbyte*)address_ptr.ToPointer());
                Marshal.FreeHGlobal(address_ptr);
                Marshal.FreeHGlobal(to_ptr);
                if (invited != 0)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Puts each listed callid on hold in order and stops at the first nonzero core result.
        /// </summary>
        private object HoldCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                if (Module1.core_hold(Convert.ToInt32((string)properties["callid"], 10)) != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Takes each listed callid off hold in order and stops at the first nonzero core result.
        /// </summary>
        private object ReleaseCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                if (Module1.core_off_hold(Convert.ToInt32((string)properties["callid"], 10)) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        private unsafe object AutoInsertion(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = null;

            // Existing auto-insertion calls are ended first; if that fails, no new calls are
            // placed.
            if (Module1.core_terminate_ains_calls() != 0)
                return false;

            // Blocks the UI thread for half a second, during which the core timer does not tick,
            // before the new invites go out.
            Thread.Sleep(500);

            arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                IntPtr address_ptr = Marshal.StringToHGlobalAnsi((string)properties["address"]);
                IntPtr to_ptr = Marshal.StringToHGlobalAnsi((string)properties["to"]);

                int invited = Module1.core_invite((sbyte*)to_ptr.ToPointer(), (sbyte*)address_ptr.ToPointer());
                Marshal.FreeHGlobal(address_ptr);
                Marshal.FreeHGlobal(to_ptr);
                if (invited != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Refers one call per argument. Each side is sent as its name and address joined by a
        /// semicolon, so a "from" of "A" with an "addressfrom" of "B" gives "A;B". An empty
        /// callidto becomes 0, while callidfrom is always converted.
        /// </summary>
        private unsafe object TransferCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;

            string from = null, to = null;
            int callidto = 0;

            for (i = 0; i < arguments.Length; i++)
            {

                object argument = arguments[i];
                properties = (Hashtable)argument;

                from = ((string)properties["from"] + ";" + (string)properties["addressfrom"]);
                to = (string)properties["to"] + ";" + (string)properties["addressto"];
                if ((string)properties["callidto"] == "")
                    callidto = 0;
                else
                    callidto = Convert.ToInt32((string)properties["callidto"], 10);

                IntPtr from_ptr = Marshal.StringToHGlobalAnsi(from);
                IntPtr to_ptr = Marshal.StringToHGlobalAnsi(to);

                int referred = Module1.core_refer(Convert.ToInt32((string)properties["callidfrom"], 10), (sbyte*)from_ptr.ToPointer(), callidto, (sbyte*)to_ptr.ToPointer());
                Marshal.FreeHGlobal(from_ptr);
                Marshal.FreeHGlobal(to_ptr);
                if (referred != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// When an argument carries all four geometry keys, the picture box is moved and sized and
        /// its handle is given to the core with a slightly smaller size. For example, 320x240
        /// reaches the core as 316x238. A nonzero core result returns false before visibility is
        /// applied.
        /// </summary>
        private object SetVideoLayout(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;
    
            int width, height;

   
            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];


                properties = (Hashtable)argument;
                if ((string)properties["height"] != null && (string)properties["width"] != null && (string)properties["x"] != null && (string)properties["y"] != null)
                {
                    width = Convert.ToInt32((string)properties["width"], 10);
                    height = Convert.ToInt32((string)properties["height"], 10);

                    Size size = new Size(width, height);
                    this.pictureBox.Size = size;
                    Point pos = new Point(Convert.ToInt32((string)properties["x"], 10), Convert.ToInt32((string)properties["y"], 10));
                    this.pictureBox.Location = pos;

                    IntPtr window_handle = this.pictureBox.Handle;


                    if (Module1.core_set_window_handle((int)window_handle, width - 4, height-2) != 0)
                    {
                        return false;
                    }
                } 
                // The "visible" entry must be present in every argument as a boolean; the unboxing
                // cast throws when it is missing, and the exception ends the call.
                if ((bool)properties["visible"] == true)
                {
                    this.pictureBox.Visible = true;
                }
                else
                {
                    this.pictureBox.Visible = false;
                }
            }   
            return true;
        }

        /// <summary>
        /// Reports the picture box state as a Hashtable with integer geometry, which EncodeResult
        /// sends back to the movie.
        /// </summary>
        private object GetVideoLayout(ExternalInterfaceCallEventArgs e)
        {
            Hashtable properties = new Hashtable();

            properties.Add("visible", this.pictureBox.Visible);
            properties.Add("x", this.pictureBox.Location.X);
            properties.Add("y", this.pictureBox.Location.Y);
            properties.Add("width", this.pictureBox.Size.Width);
            properties.Add("height", this.pictureBox.Size.Height);

            return properties;
        }

        /// <summary>
        /// An empty callid is sent as 0. The core receives the call id, then "to", then "type", and
        /// the first nonzero result returns false.
        /// </summary>
        private unsafe object SendCommand(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;

            string callid = null;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                if ((string)properties["callid"] == "")
                    callid = "0";
                else
                    callid = (string)properties["callid"];

                IntPtr type_ptr = Marshal.StringToHGlobalAnsi((string)properties["type"]);
                IntPtr to_ptr = Marshal.StringToHGlobalAnsi((string)properties["to"]);

                int sent = Module1.core_SendCommand(Convert.ToInt32(callid, 10), (sbyte*)to_ptr.ToPointer(), (sbyte*)type_ptr.ToPointer());
                Marshal.FreeHGlobal(type_ptr);
                Marshal.FreeHGlobal(to_ptr);
                if (sent != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Mutes each listed callid in order and stops at the first nonzero core result.
        /// </summary>
        private object MuteCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;
           
            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                if (Module1.core_MuteCall(Convert.ToInt32((string)properties["callid"], 10)) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unmutes each listed callid in order and stops at the first nonzero core result.
        /// </summary>
        private object UnmuteCall(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;
           
            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                if (Module1.core_UnmuteCall(Convert.ToInt32((string)properties["callid"], 10)) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sends each argument's "to" value to core_redirect and stops at the first nonzero result.
        /// </summary>
        private unsafe object SetRedirect(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                IntPtr to_ptr = Marshal.StringToHGlobalAnsi((string)properties["to"]);

                if (Module1.core_redirect((sbyte*)to_ptr.ToPointer()) != 0)
                {
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Runs only once: after the first call, every later call returns true without doing
        /// anything. The result of register_stop is ignored, and the UI is put into its
        /// disconnected state at once.
        /// </summary>
        private unsafe object DisconnectClient(ExternalInterfaceCallEventArgs e)
        {
            if (disconnectStatus.disconnected)
            {
                return true;
            }
            else
            {
                if (Module1.core != null)
                {
                    Module1.register_stop();
                }

                axShockwaveFlash.StopPlay();
                // timerError_Tick shows the disconnect message and restarts the application,
                // because the disconnected flag is set below before the timer can tick.
                timerError.Start();
                this.UseWaitCursor = true;
                this.axShockwaveFlash.Visible = false;
                setupToolStripMenuItem.Enabled = true;
                pictureBox.Visible = false;

                disconnectStatus.disconnected = true;
                // A resource key, not display text. timerError_Tick looks it up, shows it and then
                // restarts the application. An "error" in the arguments replaces it, and with
                // several arguments the last one that holds it wins.
                disconnectStatus.error = "server_network_err.Text";

                // A malformed argument is only traced; the disconnect still counts and the call
                // still returns true.
                try
                {

                    Hashtable properties = new Hashtable();
                    object[] arguments = e.FunctionCall.Arguments;

                    for (int i = 0; i < arguments.Length; i++)
                    {
                        object argument = arguments[i];
                        properties = (Hashtable)argument;
                        if (properties["error"] != null)
                            disconnectStatus.error = (string)properties["error"];
                    }
                }
                catch (Exception exception)
                {
                    Trace.WriteLine((exception).ToString());
                }

                return true;
            }
        }
                
        /// <summary>
        /// Runs core_hidden_preview for each callidfrom and callidto pair, with enable 1 for
        /// StartMonitoring and 0 for StopMonitoring.
        /// </summary>
        private object Monitoring(ExternalInterfaceCallEventArgs e, int enable)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                if (Module1.core_hidden_preview(Convert.ToInt32((string)properties["callidfrom"], 10), Convert.ToInt32((string)properties["callidto"], 10), enable) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Passes each "soundid" string to the core and stops at the first nonzero result.
        /// </summary>
        private unsafe object PlaySound(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = null;
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];

                properties = (Hashtable)argument;

                IntPtr mp3dir_ptr = Marshal.StringToHGlobalAnsi((string)properties["soundid"]);

                if (Module1.core_play_sound((sbyte*)mp3dir_ptr.ToPointer()) != 0)
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// The close is deferred by one second through a new timer owned by components, so this
        /// call returns to the movie before the form closes. Each call creates another timer.
        /// </summary>
        private object ExitProgram(ExternalInterfaceCallEventArgs e)
        {
            timerExit = new System.Windows.Forms.Timer(components);
            timerExit.Tick += new EventHandler(this.timerExit_Tick);
            timerExit.Interval = 1000;
            timerExit.Start();

            return true;
        }

        /// <summary>
        /// Same deferred close as ExitProgram, through its own timer.
        /// </summary>
        private object ControlExitProgram()
        {
            timerControlExit = new System.Windows.Forms.Timer(components);
            timerControlExit.Tick += new EventHandler(this.timerControlExit_Tick);
            timerControlExit.Interval = 1000;
            timerControlExit.Start();

            return true;
        }
    
        /// <summary>
        /// Clicks the setup menu item from a 10 ms timer instead of inside the Flash callback.
        /// </summary>
        private object OpenSetup(ExternalInterfaceCallEventArgs e)
        {
            timerSetup = new System.Windows.Forms.Timer(components);
            timerSetup.Tick += new EventHandler(this.timerSetup_Tick);
            timerSetup.Interval = 10;
            timerSetup.Start();

            return true;
        }

        /// <summary>
        /// The opposite convention from the other handlers: a zero result from Login_info_new is
        /// the failure. Username and password come from each argument as ANSI strings.
        /// </summary>
        private unsafe object SetUserData(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                IntPtr password_ptr = Marshal.StringToHGlobalAnsi((string)properties["password"]);
                IntPtr username_ptr = Marshal.StringToHGlobalAnsi((string)properties["username"]);

                if (Module1.Login_info_new((sbyte*)username_ptr.ToPointer(), (sbyte*)password_ptr.ToPointer()) == 0)
                {
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Returns false when there is no core or when register_stop returns nonzero.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe bool Deregistration(ExternalInterfaceCallEventArgs e)
        {
            if (Module1.core != null)
            {
                if (Module1.register_stop() != 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }            
            
            return true;
        }

        /// <summary>
        /// Sends each argument's "privacy" boolean to the core as 1 or 0. The core result is
        /// ignored and the call always returns true.
        /// </summary>
        private object SetPrivacy(ExternalInterfaceCallEventArgs e)
        {
            int i;
            Hashtable properties = new Hashtable();
            object[] arguments = e.FunctionCall.Arguments;

            for (i = 0; i < arguments.Length; i++)
            {
                object argument = arguments[i];
                properties = (Hashtable)argument;

                Module1.core_set_privacy(  (bool)properties["privacy"]?1:0 );

            }

            return true;
        }


        #endregion

        #region SendToFlash

        /// <summary>
        /// Wraps result and error in one Hashtable passed as the single argument. The movie's
        /// return value is discarded.
        /// </summary>
        private void SendResult(string functionName, ValueType result, string error)
        {
            Hashtable argument;
            object[] arguments = new object[1];

            argument = null;
            argument = new Hashtable();
            argument.Add("result", result);
            argument.Add("error", error);
            arguments[0] = argument;

            this.Call(functionName, arguments, this.axShockwaveFlash);
        }

        /// <summary>
        /// Sends a call event with from, address and callid as one Hashtable argument.
        /// </summary>
        private void SendCallEvents(string functionName, string from, string address, string callid)
        {
            Hashtable argument;
            object[] arguments = new object[1];

            argument = null;
            argument = new Hashtable();
            argument.Add("from", from);
            argument.Add("address", address);
            argument.Add("callid", callid);
            arguments[0] = argument;

            this.Call(functionName, arguments, this.axShockwaveFlash);
        }
        /// <summary>
        /// Like SendCallEvents, with the id of the replaced call added as "replacedid".
        /// </summary>
        private void SendReplacesEvents(string functionName, string from, string address, string callid, string replacedid)
        {
            Hashtable argument;
            object[] arguments = new object[1];

            argument = null;
            argument = new Hashtable();
            argument.Add("from", from);
            argument.Add("address", address);
            argument.Add("callid", callid);
            argument.Add("replacedid", replacedid);
            arguments[0] = argument;

            this.Call(functionName, arguments, this.axShockwaveFlash);
        }
        /// <summary>
        /// Like SendCallEvents, with an "error" entry added.
        /// </summary>
        private void SendCallFailure(string functionName, string from, string address, string callid, string error)
        {
            Hashtable argument;
            object[] arguments = new object[1];

            argument = null;
            argument = new Hashtable();
            argument.Add("from", from);
            argument.Add("address", address);
            argument.Add("callid", callid);
            argument.Add("error", error);
            arguments[0] = argument;

            this.Call(functionName, arguments, this.axShockwaveFlash);
        }
        /// <summary>
        /// An empty type suppresses the send, but a null type is still sent, because null does not
        /// equal "".
        /// </summary>
        private void SendMessageEvents(string functionName, string callid, string from, string type)
        {
            Hashtable argument;
            object[] arguments = new object[1];

            argument = null;
            argument = new Hashtable();
            argument.Add("callid", callid);
            argument.Add("from", from);
            argument.Add("type", type);
            arguments[0] = argument;

            if (type != "")
                this.Call(functionName, arguments, this.axShockwaveFlash);
        }
        /// <summary>
        /// Encodes the invoke XML, traces it, calls into the movie and decodes the reply. Any
        /// failure along the way is traced and gives false.
        /// </summary>
        private object Call(string functionName, object[] arguments, AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash)
        {
            string invoke = null;
            object result;
            string response = null;
            try
            {
                invoke = ExternalInterfaceSerializer.EncodeInvoke(functionName, arguments);
                Trace.WriteLine(invoke);
                response = axShockwaveFlash.CallFunction(invoke);
                result = ExternalInterfaceSerializer.DecodeResult(response);
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Decodes the request, dispatches it and sets the encoded return value. If decoding or a
        /// handler throws, the error is only traced and no return value is set for the movie.
        /// </summary>
        private void _flashControl_FlashCall(object sender, AxShockwaveFlashObjects._IShockwaveFlashEvents_FlashCallEvent e, AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash)
        {
            object returnValue;
            ExternalInterfaceCallEventArgs callEventArgs = null;
            ExternalInterfaceCall externalInterfaceCall = null;
            try
            {
                externalInterfaceCall = ExternalInterfaceSerializer.DecodeInvoke(e.request);
                callEventArgs = new ExternalInterfaceCallEventArgs(externalInterfaceCall);
                returnValue = OnExternalInterfaceCall(callEventArgs);
                axShockwaveFlash.SetReturnValue(ExternalInterfaceSerializer.EncodeResult(returnValue));
            }
            catch (Exception exception)
            {
                Trace.WriteLine(exception.ToString());
            }
        } 


        #endregion

        #region CallFromFlash

        /// <summary>
        /// When the movie is ready, only ClientClose is sent and the form stays open; the flag lets
        /// the next close go straight to teardown.
        /// </summary>
        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (swfReady)
            {
                SendResult("ClientClose", true, "");
                appCanClose = true;
            }
            else
            {
                appCanClose = true;
                Close();
            }
        }
        #endregion

        //UI

        #region Emvents
        private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            // Only the left button restores the window; the right button opens the context menu
            // assigned in InitializeComponent.
            if (e.Button == MouseButtons.Left)
            {
                this.WindowRestore();
            }
        }

        /// <summary>
        /// Fires 30 s after each PlaySwf. If the movie has reported ready, the timer stops;
        /// otherwise the movie URL is adjusted for the UI mode and loaded again.
        /// </summary>
        private unsafe void timerSwf_Tick(object sender, EventArgs e)
        {
            string swfUrl = null;
            FileVersionInfo files = null;

            if (swfReady)
            {
                timerSwf.Stop();
                return;
            }

            // Failed user connection: Change ip address load "Setup"
            if (_UIRunning == 4)
            {
                // In mode 4 the user is offered the setup after a failed load. The reload below
                // still runs, and PlaySwf starts timerSwf again, so the check repeats every 30 s.
                timerSwf.Stop();

                files = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                if (MessageBox.Show(StringsResource.GetString("server_network_err_setup.Text"),
                    files.ProductName,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Warning) == DialogResult.Yes)
                {
                    setupToolStripMenuItem.PerformClick();
                }
            }


            // The URL is read back from the core each time, as it was set by SetSwfUrl.
            swfUrl = Marshal.PtrToStringAnsi((IntPtr)Module1.core_get_swfurl());


            // Mode 2 loads from the "/DerivatoZALNEVEL/" folder and mode 3 from
            // "/DerivatoZALNEVEL2/". The core URL is rewritten to match the current mode.
            if (swfUrl.Contains("/DerivatoZALNEVEL2/"))
            {
                // Replace the Address
            	if (_UIRunning == 2)
                    swfUrl = swfUrl.Replace("/DerivatoZALNEVEL2/", "/DerivatoZALNEVEL/");
            }
            else if (_UIRunning == 3)
                    swfUrl = swfUrl.Replace("/DerivatoZALNEVEL/", "/DerivatoZALNEVEL2/");


            //New Address Setup
            if (_UIRunning == 1 && _configuratorIPAddr.Trim() != "")
            {
            	// In mode 1 with an address configured, the core URL is replaced with an http
            	// address built from _configuratorIPAddr and _configuratorIPPort.
            	swfUrl = "http://" + _configuratorIPAddr.Trim() + ":" + _configuratorIPPort.Trim() + _ZalnevelServerSwf;
           		swfReady = true;
            } 
                


            this.PlaySwf(swfUrl);
        }

        private void timerError_Tick(object sender, EventArgs e)
        {
            // Stopped first so that each start produces a single tick.
            timerError.Stop();

            if (disconnectStatus.disconnected)
            {
                // The stored error is a resource key, resolved here to its localized text. The
                // restart runs only after the dialog is closed.
                this.WindowRestoreAndMessage(StringsResource.GetString(disconnectStatus.error));

                this.RestartFlash();
            }
            else if (startupError.error != "")
            {
                // Reports the failed startup stored by OnExternalInterfaceCall. If neither
                // condition holds, the tick does nothing.
                SendResult("RegistrationResult", false, startupError.error);
            }
        }

        private void timerExit_Tick(object sender, EventArgs e)
        {
            // Stops the one-shot exit timer, allows closing and closes the form.
            timerExit.Stop();
            appCanClose = true;
            this.Close();
        }

        private void timerControlExit_Tick(object sender, EventArgs e)
        {
            // Stops the one-shot timer, allows closing and closes the form.
            timerControlExit.Stop();
            appCanClose = true;
            this.Close();
        }

        private void timerSetup_Tick(object sender, EventArgs e)
        {
            // Stops the one-shot timer, then clicks the setup menu item, running its Click
            // handler.
            timerSetup.Stop();
            setupToolStripMenuItem.PerformClick();
        }

        /// <summary>
        /// Toggles the picture box on each double click.
        /// </summary>
        private void pictureBox_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            pictureBox.Visible = !pictureBox.Visible;
        }

        private void eventsLogsMenuItem_Click(object sender, EventArgs e)
        {

        }
        #endregion

        #region Variables

        /// <summary>
        /// Set by DisconnectClient and read by timerError_Tick; disconnected makes later disconnect
        /// calls do nothing.
        /// </summary>
        private DisconnectStatus disconnectStatus;
        /// <summary>
        /// Its error is cleared before each Startup, set on failure and reported by
        /// timerError_Tick.
        /// </summary>
        private StartupError startupError;
        /// <summary>
        /// Looked up by key for localized message text.
        /// </summary>
        private ResourceManager StringsResource;

        #endregion

        #region Components
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Drives timer_Tick every 55 ms.
        /// </summary>
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setupToolStripMenuItem;
        /// <summary>
        /// The 30-second reload check that PlaySwf restarts and timerSwf_Tick reads.
        /// </summary>
        private System.Windows.Forms.Timer timerSwf;
        private System.Windows.Forms.Timer timerError;
        private AxShockwaveFlashObjects.AxShockwaveFlash axShockwaveFlash;
        /// <summary>
        /// Created on demand by ExitProgram and owned by components.
        /// </summary>
        private System.Windows.Forms.Timer timerExit;
        private System.Windows.Forms.Timer timerControlExit;
        private System.Windows.Forms.Timer timerSetup;
        #endregion

        #region Class Variables
        /// <summary>
        /// Current resolution name, read back from the configuration and placed in the PlaySwf
        /// query string.
        /// </summary>
        String videores;

        //Video Calls
        PictureBox pictureBox;
        /// <summary>
        /// Set by setWindowMode only when the resolution name changes.
        /// </summary>
        int videoW;
        int videoH;

        /// <summary>
        /// UI mode. 1 uses the configured address, 2 and 3 select the two URL folders and the query
        /// string, and 4 offers setup after a failed load.
        /// </summary>
        int _UIRunning;
        String _ZalnevelSubfolderSwf;
        /// <summary>
        /// Path appended after host and port when the movie URL is built.
        /// </summary>
        String _ZalnevelServerSwf;

        string _configDir;
        string _configFile;
        /// <summary>
        /// Used with _configuratorIPPort to build the mode 1 URL when it is not blank.
        /// </summary>
        string _configuratorIPAddr;
        string _configuratorIPPort;
        
        private MenuStrip logsMenuStrip;
        private ToolStripMenuItem logsMenuItem;
        private ToolStripMenuItem systemLogsMenuItem;
        private ToolStripMenuItem pabxLogsMenuItem;
        private ToolStripMenuItem webServerLogsMenuItem;
        private ToolStripMenuItem eventsLogsMenuItem;
        private ToolStripMenuItem cdrLogsMenuItem;
        private ToolStripMenuItem getSystemConfigurationMenuItem;

        private string _configuratorServerType;

        #endregion
    }
}
