using System.Globalization;

namespace ThresholdResults
{
	/// <summary>
	/// Summarizing form shown to the user after solar access computation has completed
	/// </summary>
	public class SummaryFormSingleList : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button okButton;

		private System.Windows.Forms.Label roomsIncludedLabel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label summaryLabel;
		private System.Windows.Forms.Label solarDateLabel;
		private System.Windows.Forms.Label minHoursDirectSunLabel;
		private System.Windows.Forms.Label hoursOverThresholdLabel;
		private System.Windows.Forms.Label hoursAtZeroLabel;

		/// <summary>
		/// Holds the passing percent already formatted. SetDateAndTimeRange and SetThreshold read
		/// it, so SetPercents must run before them or the labels show "0".
		/// </summary>
		private string percent= "0";

		/// <summary>
		/// Constructor invokes designer-generated init code
		/// </summary>
		public SummaryFormSingleList()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Set the form visibility so the proper information is visible.
		/// Certain information is not needed or must be changed in the form if no rooms are in the reporting view
		/// </summary>
		public void SetFormVisibility(bool warnNoRooms = false)
		{
			// With no rooms the two percent lines have nothing to report, so they are hidden.
			// Passing false makes them visible again.
			if (warnNoRooms) {
				hoursOverThresholdLabel.Visible = false;
				hoursAtZeroLabel.Visible = false;
			} else {
				hoursOverThresholdLabel.Visible = true;
				hoursAtZeroLabel.Visible = true;
			}
		}

		/// <summary>
		/// Set form presented percent values
		/// </summary>
		/// <param name="percentPassing">Percent of space passing threshold</param>
		/// <param name="percentAtZero">Percent of space at zero hours</param>
		public void SetPercents(double percentPassing, double percentAtZero) {
			// Fixed en-US "N0" rounds to a whole number with comma grouping whatever the user's
			// locale, e.g. 87.6 gives "88" and 1234.4 gives "1,234".
			percent = percentPassing.ToString("N0", CultureInfo.CreateSpecificCulture("en-US"));
			hoursAtZeroLabel.Text = string.Format(Properties.Resources.SolarAccessPercentAtZeroLabel,
					percentAtZero.ToString("N0", CultureInfo.CreateSpecificCulture("en-US")));
		}

		/// <summary>
		/// Set form values based on digested string of date ("M-d") and hour ("1"-"24") start and end for the date-and-time slice.
		/// </summary>
		/// <param name="startHour">Digested DateAndTime string i.e. "M-d-1" </param>
		/// <param name="endHour">Digested DateAndTime string i.e. "M-d-24"</param>
		public void SetDateAndTimeRange(string startHour, string endHour, bool warnNoRooms = false) {
			// The date comes from startHour alone; endHour only supplies the closing hour.
			string dateString = ResultsDataUtil.GetDateStringFormatted(startHour, false);
			string start = ResultsDataUtil.GetHourStringFormatted(startHour);
			string end = ResultsDataUtil.GetHourStringFormatted(endHour);

			solarDateLabel.Text = string.Format(Properties.Resources.DirectSolarDateLabel, dateString);
			// The no-rooms text takes only the hour range, not a percent.
			if (warnNoRooms) {
				summaryLabel.Text = string.Format(Properties.Resources.PercentBuildingAreaPassingBothNoRooms, start, end);
			} else {
				summaryLabel.Text = string.Format(Properties.Resources.SolarAccessSummaryLabel, start, end, percent);
			}
		}

		/// <summary>
		/// Set form values based on the integer threshold
		/// </summary>
		/// <param name="threshold">Hour threshold value</param>
		public void SetThreshold(int threshold) {
			minHoursDirectSunLabel.Text = string.Format(Properties.Resources.MinHoursDirectSunLabel, threshold);
			// Uses the stored percent, so the label reflects whichever SetPercents call came last.
			hoursOverThresholdLabel.Text = string.Format(Properties.Resources.SolarAccessPercentOverThresholdLabel, percent, threshold);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryFormSingleList));
			this.okButton = new System.Windows.Forms.Button();
			this.roomsIncludedLabel = new System.Windows.Forms.Label();
			this.titleLabel = new System.Windows.Forms.Label();
			this.summaryLabel = new System.Windows.Forms.Label();
			this.solarDateLabel = new System.Windows.Forms.Label();
			this.minHoursDirectSunLabel = new System.Windows.Forms.Label();
			this.hoursOverThresholdLabel = new System.Windows.Forms.Label();
			this.hoursAtZeroLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// okButton
			//
			resources.ApplyResources(this.okButton, "okButton");
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.okButton.Name = "okButton";
			this.okButton.UseVisualStyleBackColor = true;
			//
			// roomsIncludedLabel
			//
			resources.ApplyResources(this.roomsIncludedLabel, "roomsIncludedLabel");
			this.roomsIncludedLabel.ForeColor = System.Drawing.Color.Black;
			this.roomsIncludedLabel.Name = "roomsIncludedLabel";
			//
			// titleLabel
			//
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.ForeColor = System.Drawing.Color.Black;
			this.titleLabel.Name = "titleLabel";
			//
			// summaryLabel
			//
			resources.ApplyResources(this.summaryLabel, "summaryLabel");
			this.summaryLabel.ForeColor = System.Drawing.Color.Black;
			this.summaryLabel.Name = "summaryLabel";
			//
			// solarDateLabel
			//
			resources.ApplyResources(this.solarDateLabel, "solarDateLabel");
			this.solarDateLabel.ForeColor = System.Drawing.Color.Black;
			this.solarDateLabel.Name = "solarDateLabel";
			//
			// minHoursDirectSunLabel
			//
			resources.ApplyResources(this.minHoursDirectSunLabel, "minHoursDirectSunLabel");
			this.minHoursDirectSunLabel.ForeColor = System.Drawing.Color.Black;
			this.minHoursDirectSunLabel.Name = "minHoursDirectSunLabel";
			//
			// hoursOverThresholdLabel
			//
			resources.ApplyResources(this.hoursOverThresholdLabel, "hoursOverThresholdLabel");
			this.hoursOverThresholdLabel.ForeColor = System.Drawing.Color.Black;
			this.hoursOverThresholdLabel.Name = "hoursOverThresholdLabel";
			//
			// hoursAtZeroLabel
			//
			resources.ApplyResources(this.hoursAtZeroLabel, "hoursAtZeroLabel");
			this.hoursAtZeroLabel.ForeColor = System.Drawing.Color.Black;
			this.hoursAtZeroLabel.Name = "hoursAtZeroLabel";
			//
			// SummaryFormSingleList
			//
			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.hoursAtZeroLabel);
			this.Controls.Add(this.hoursOverThresholdLabel);
			this.Controls.Add(this.minHoursDirectSunLabel);
			this.Controls.Add(this.solarDateLabel);
			this.Controls.Add(this.summaryLabel);
			this.Controls.Add(this.roomsIncludedLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SummaryFormSingleList";
			this.ShowIcon = false;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
