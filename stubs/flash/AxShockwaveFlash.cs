// Stand-in for the Flash player's ActiveX control (AxShockwaveFlashObjects.AxShockwaveFlash).
// There is no Flash player here: the movie is text, fetched from its URL, and each of its lines
// that is an ExternalInterface <invoke ...> request is raised as FlashCall, one a tick. What the
// program hands back to the movie is written to the trace.

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace AxShockwaveFlashObjects
{
    public delegate void _IShockwaveFlashEvents_FlashCallEventHandler(object sender, _IShockwaveFlashEvents_FlashCallEvent e);

    public class _IShockwaveFlashEvents_FlashCallEvent
    {
        public string request;

        public _IShockwaveFlashEvents_FlashCallEvent(string request)
        {
            this.request = request;
        }
    }

    public class AxShockwaveFlash : Control, ISupportInitialize
    {
        private readonly Queue<string> requests = new Queue<string>();
        private readonly Timer player = new Timer();

        public event _IShockwaveFlashEvents_FlashCallEventHandler FlashCall;

        public AxHost.State OcxState { get; set; }

        public AxShockwaveFlash()
        {
            player.Interval = 250;
            player.Tick += new EventHandler(player_Tick);
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        /// <summary>
        /// A movie variable; no movie reads it here.
        /// </summary>
        public void SetVariable(string name, string value)
        {
        }

        /// <summary>
        /// Fetches the movie and plays its requests from the start. A failed fetch plays nothing.
        /// </summary>
        public void LoadMovie(int layer, string url)
        {
            requests.Clear();
            player.Stop();
            try
            {
                using (WebClient client = new WebClient())
                {
                    foreach (string line in client.DownloadString(url).Split('\n'))
                    {
                        if (line.Trim().StartsWith("<invoke", StringComparison.Ordinal))
                            requests.Enqueue(line.Trim());
                    }
                }
            }
            catch (WebException exception)
            {
                Trace.WriteLine(exception.Message);
            }
            player.Start();
        }

        public void StopPlay()
        {
            player.Stop();
        }

        public void SetReturnValue(string returnValue)
        {
            Trace.WriteLine("SetReturnValue " + returnValue);
        }

        public string CallFunction(string request)
        {
            Trace.WriteLine("CallFunction " + request);
            return "<undefined/>";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                player.Dispose();
            base.Dispose(disposing);
        }

        private void player_Tick(object sender, EventArgs e)
        {
            if (requests.Count == 0)
            {
                player.Stop();
            }
            else if (FlashCall != null)
            {
                FlashCall(this, new _IShockwaveFlashEvents_FlashCallEvent(requests.Dequeue()));
            }
        }
    }
}
