/*
 * Shows a message above a bar that advances one step on each one-second tick and closes the form
 * once the bar reaches the given number of seconds. For example, 5 seconds closes the form after
 * five ticks.
 */
using System;
using System.Windows.Forms;

namespace ObroRio
{
	/// <summary>
	/// A modal message with a progress bar that fills over the given number of seconds; the box
	/// then closes itself.
	/// </summary>
	public class FmessageProgressBar : Form
	{
		private Label labelMessage;
		private ProgressBar progressBar;
		private Timer timerProgress;

		public FmessageProgressBar(string message, int seconds)
		{
			InitializeComponent();
			labelMessage.Text = message;
			progressBar.Maximum = seconds;
			timerProgress.Start();
		}

		private void InitializeComponent()
		{
			this.labelMessage = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.timerProgress = new System.Windows.Forms.Timer();
			this.SuspendLayout();
			// 
			// labelMessage
			// 
			this.labelMessage.Location = new System.Drawing.Point(12, 12);
			this.labelMessage.Name = "labelMessage";
			this.labelMessage.Size = new System.Drawing.Size(360, 50);
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 70);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(360, 20);
			this.progressBar.Step = 1;
			// 
			// timerProgress
			// 
			this.timerProgress.Interval = 1000;
			this.timerProgress.Tick += new System.EventHandler(this.timerProgress_Tick);
			// 
			// FmessageProgressBar
			// 
			this.ClientSize = new System.Drawing.Size(384, 102);
			this.ControlBox = false;
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.progressBar);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "FmessageProgressBar";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = Application.ProductName;
			this.ResumeLayout(false);
		}

		private void timerProgress_Tick(object sender, EventArgs e)
		{
			progressBar.PerformStep();
			if (progressBar.Value >= progressBar.Maximum)
			{
				timerProgress.Stop();
				Close();
			}
		}
	}
}
