namespace ThresholdResults
{
	partial class SummaryForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		private System.Windows.Forms.FlowLayoutPanel panel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label time1Label;
		private System.Windows.Forms.Label results1Label;
		private System.Windows.Forms.Label time2Label;
		private System.Windows.Forms.Label results2Label;
		private System.Windows.Forms.Label bothLabel;
		private System.Windows.Forms.Label resultsBothLabel;
		private System.Windows.Forms.Label dfLabel;
		private System.Windows.Forms.Label solarTitleLabel;
		private System.Windows.Forms.Label solarLabel;
		private System.Windows.Forms.Label roomNoteLabel;
		private System.Windows.Forms.Button okButton;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// The labels stack top to bottom in one panel that sizes to them; the form sizes to the panel.
		/// </summary>
		private void InitializeComponent()
		{
			this.panel = new System.Windows.Forms.FlowLayoutPanel();
			this.titleLabel = NewLabel("titleLabel", true);
			this.time1Label = NewLabel("time1Label", true);
			this.results1Label = NewLabel("results1Label", false);
			this.time2Label = NewLabel("time2Label", true);
			this.results2Label = NewLabel("results2Label", false);
			this.bothLabel = NewLabel("bothLabel", true);
			this.resultsBothLabel = NewLabel("resultsBothLabel", false);
			this.dfLabel = NewLabel("dfLabel", false);
			this.solarTitleLabel = NewLabel("solarTitleLabel", true);
			this.solarLabel = NewLabel("solarLabel", false);
			this.roomNoteLabel = NewLabel("roomNoteLabel", false);
			this.okButton = new System.Windows.Forms.Button();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			//
			// panel
			//
			this.panel.AutoSize = true;
			this.panel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.panel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			this.panel.Padding = new System.Windows.Forms.Padding(12);
			this.panel.Controls.AddRange(new System.Windows.Forms.Control[] { this.titleLabel, this.time1Label, this.results1Label, this.time2Label, this.results2Label,
				this.bothLabel, this.resultsBothLabel, this.dfLabel, this.solarTitleLabel, this.solarLabel, this.roomNoteLabel, this.okButton });
			//
			// dfLabel
			//
			this.dfLabel.Visible = false;
			//
			// solarTitleLabel
			//
			this.solarTitleLabel.Text = Resources.WeatherDataTitle;
			//
			// okButton
			//
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = "okButton";
			this.okButton.Text = "OK";
			this.okButton.UseVisualStyleBackColor = true;
			//
			// SummaryForm
			//
			this.AcceptButton = this.okButton;
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.panel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SummaryForm";
			this.ShowIcon = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = Resources.Title;
			this.TopMost = true;
			this.panel.ResumeLayout(false);
			this.panel.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private static System.Windows.Forms.Label NewLabel(string name, bool bold)
		{
			System.Windows.Forms.Label label = new System.Windows.Forms.Label();
			label.AutoSize = true;
			label.ForeColor = System.Drawing.Color.Black;
			label.Margin = new System.Windows.Forms.Padding(3, bold ? 9 : 3, 3, 3);
			label.Name = name;
			if (bold)
			{
				label.Font = new System.Drawing.Font(System.Drawing.SystemFonts.DefaultFont, System.Drawing.FontStyle.Bold);
			}
			return label;
		}
		#endregion
	}
}
