/*
 * Modal date picker that limits the choice to today or an earlier day and exposes it through
 * selectedDate, which the constructor seeds with today and the ValueChanged handler keeps in step.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ObroRio
{
	public class FSelectDateLog : Form
	{
		public System.ValueType selectedDate;
        private DateTimePicker dateLogTimePicker;
        private Label labelDate;
        private Button buttonOk;
        private System.ComponentModel.Container components = null;
		public FSelectDateLog()
		{
			InitializeComponent();
			dateLogTimePicker.Value = System.DateTime.Today;
			// A MaxDate of today blocks picking any future day.
			dateLogTimePicker.MaxDate = System.DateTime.Today;
			selectedDate = dateLogTimePicker.Value;
		}
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FSelectDateLog));
            this.dateLogTimePicker = new System.Windows.Forms.DateTimePicker();
            this.labelDate = new System.Windows.Forms.Label();
            this.buttonOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // dateLogTimePicker
            // 
            this.dateLogTimePicker.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            resources.ApplyResources(this.dateLogTimePicker, "dateLogTimePicker");
            this.dateLogTimePicker.Name = "dateLogTimePicker";
            this.dateLogTimePicker.Value = new System.DateTime(2020, 11, 2, 0, 0, 0, 0);
            this.dateLogTimePicker.ValueChanged += new System.EventHandler(this.dateLogTimePicker_ValueChanged);
            // 
            // labelDate
            // 
            resources.ApplyResources(this.labelDate, "labelDate");
            this.labelDate.Name = "labelDate";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            resources.ApplyResources(this.buttonOk, "buttonOk");
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseVisualStyleBackColor = true;
            // 
            // FSelectDateLog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.labelDate);
            this.Controls.Add(this.dateLogTimePicker);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FSelectDateLog";
            this.ShowIcon = false;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void dateLogTimePicker_ValueChanged(object sender, EventArgs e)
		{
			// Stored as a boxed DateTime, so callers must unbox it.
			selectedDate = dateLogTimePicker.Value;
		}
	}
}
