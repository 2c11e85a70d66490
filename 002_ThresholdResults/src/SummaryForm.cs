using System.Globalization;

namespace ThresholdResults
{
	/// <summary>
	/// Summarizing form shown after a threshold analysis (Custom, Daylight Factor, LEED): the
	/// shares of the building below, within and above the thresholds at each time and at both,
	/// and the sky of each time.
	/// </summary>
	public partial class SummaryForm : System.Windows.Forms.Form
	{
		private static readonly CultureInfo us = CultureInfo.CreateSpecificCulture("en-US");

		/// <summary>
		/// The two analysis times as given; SetResults formats them, since only it knows whether
		/// they are user-defined.
		/// </summary>
		private string time1 = string.Empty;
		private string time2 = string.Empty;

		public SummaryForm()
		{
			InitializeComponent();
		}

		/// <summary>The run's name as title, or the analysis type's summary title.</summary>
		public void SetAnalysisType(AnalysisRunInfoLive runJobsInfo)
		{
			switch (runJobsInfo.AnalysisType) {
			case AnalysisType.Custom:
				titleLabel.Text = Resources.CustomSummaryTitle;
				break;
			case AnalysisType.DaylightFactor:
				titleLabel.Text = Resources.AnalysisSummaryDF;
				solarTitleLabel.Text = Resources.WeatherDataTitleDF;
				break;
			case AnalysisType.LEED2009:
				titleLabel.Text = Resources.AnalysisSummaryLEED2009;
				break;
			case AnalysisType.LEEDv40:
				titleLabel.Text = Resources.AnalysisSummaryLEEDv40;
				break;
			}
			if (!string.IsNullOrEmpty(runJobsInfo.UserRunName)) {
				titleLabel.Text = runJobsInfo.UserRunName;
			}
		}

		public void SetAnalysisTimes(string firstTime, string secondTime)
		{
			time1 = firstTime;
			time2 = secondTime;
		}

		/// <summary>
		/// Shares below, within and above the thresholds at the first time, the second time, and
		/// both ("below" and "above" at either time, "within" at both).
		/// </summary>
		public void SetResults(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2, double percentBelows, double percentWithins, double percentAboves, bool userDefinedTimes)
		{
			time1Label.Text = string.Format(Resources.AMThresholdResults, ResultsDataUtil.GetDateTimeStringFormatted(time1, !userDefinedTimes));
			results1Label.Text = GetShares(percentBelow1, percentWithin1, percentAbove1);
			time2Label.Text = string.Format(Resources.PMThresholdResults, ResultsDataUtil.GetDateTimeStringFormatted(time2, !userDefinedTimes));
			results2Label.Text = GetShares(percentBelow2, percentWithin2, percentAbove2);
			bothLabel.Text = Resources.BothThresholdResults;
			resultsBothLabel.Text = GetShares(percentBelows, percentWithins, percentAboves);
		}

		/// <summary>Global horizontal, direct normal and diffuse horizontal irradiance of each time.</summary>
		public void SetSolarValues(double ghi1, double dni1, double dhi1, double ghi2, double dni2, double dhi2)
		{
			solarLabel.Text = ResultsDataUtil.GetDateTimeStringFormatted(time1, true, "Perez", false) + ": " + string.Format(Resources.WeatherDataFormat, ghi1.ToString("N0", us), dni1.ToString("N0", us), dhi1.ToString("N0", us))
				+ "\n" + ResultsDataUtil.GetDateTimeStringFormatted(time2, true, "Perez", false) + ": " + string.Format(Resources.WeatherDataFormat, ghi2.ToString("N0", us), dni2.ToString("N0", us), dhi2.ToString("N0", us));
		}

		/// <summary>The daylight-factor block: its day, shares and the building's average daylight factor.</summary>
		public void SetDFValues(string day, double percentBelow, double percentWithin, double percentAbove, double average)
		{
			dfLabel.Text = Resources.DaylightFactor + ": " + day + "\n" + GetShares(percentBelow, percentWithin, percentAbove)
				+ "\n" + string.Format(Resources.BuildingADF, average.ToString("N1", us));
			dfLabel.Visible = true;
		}

		/// <summary>With no rooms in the results, the note says so; otherwise it points to the schedules.</summary>
		public void SetRoomNote(bool warnNoRooms)
		{
			roomNoteLabel.Text = warnNoRooms ? Resources.NoRoomsResultsWarning : Resources.ReferToSchedulesNote;
		}

		private static string GetShares(double below, double within, double above)
		{
			return string.Format(Resources.PercentBelowThreshold, below.ToString("N0", us)) + "\n"
				+ string.Format(Resources.PercentWithinThreshold, within.ToString("N0", us)) + "\n"
				+ string.Format(Resources.PercentAboveThreshold, above.ToString("N0", us));
		}
	}
}
