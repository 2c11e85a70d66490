/*
 * Shows a fixed dialog that summarises sDA and ASE daylight results. The constructor stores seven
 * thresholds, the Load handler writes four of them into a rich-text heading, and callers fill the
 * labels through SetSummaryLabels, SetSDAPointValue, SetFormVisibility and SetFormTitle.
 * SetSummaryLabels also caches the result percentages in fields and decides whether the alternate
 * points link is offered. The click handlers later read those cached values to fill the alternate
 * points, tips and thresholds dialogs. Accepting the alternate method re-runs SetSDAPointValue and
 * swaps which result lines are black and which are greyed.
 */
using LightThresholds;
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace ThresholdResults
{
  /// <summary>
  /// Summary form prominently displays the SDA and percent area passing results values
  /// </summary>
  public partial class SummaryFormSDA : Form
  {
    /// <summary>
    /// Result percentages cached by SetSummaryLabels so the click handlers can pass them to the
    /// tips and alternate points dialogs; they stay zero until that call.
    /// </summary>
    public int pctBldgAreaPassingSda;
    public int pctBldgAreaFailingAsePassingSda;
    public int pctBldgAreaPassingBoth;
    public int pctAreaRoomsSda2pts;
    public int pctAreaRoomsSda3pts;
    /// <summary>
    /// True once the user accepts the alternate points method; it is passed to the tips dialog and
    /// reset to false when the alternate dialog is declined.
    /// </summary>
    public bool altPointsUse;
    /// <summary>
    /// Set by SetSummaryLabels when the alternate points link is offered; it gates both the click
    /// action and the help cursor on the points labels.
    /// </summary>
    private bool altPointsNote;
    /// <summary>
    /// Created on the first time the link is shown, then reused on later calls.
    /// </summary>
    private ToolTip pointsLinkToolTip;
    /// <summary>
    /// These hold 20 until SetSummaryLabels overwrites them with results.
    /// </summary>
    public int pctBldgAreaFailingAse = 20;
    public int pctRoomAreasFailingASE = 20;
    /// <summary>
    /// Defaults match the constructor's defaults; the constructor overwrites all seven.
    /// </summary>
    private int thresholdSdaIll = 300;
    private int thresholdSdaPct = 50;
    private int thresholdAseIll = 1000;
    private int thresholdAseHrs = 250;
    private int thresholdSdaPt2 = 55;
    private int thresholdSdaPt3 = 75;
    private int thresholdAseFal = 20;

    /// <summary>
    /// Thresholds are stored before InitializeComponent, so they are in place when the Load handler
    /// and the Set methods read them; the parameter order differs from the field order, with the
    /// point thresholds first.
    /// </summary>
    public SummaryFormSDA(int threshSdaPt2 = 55, int threshSdaPt3 = 75, int threshAseFal = 20,
                          int sdaIllmThrsh = 300, int sdaPctAThrsh = 50, 
                          int aseIllmThrsh = 1000, int aseNHrsThrsh = 250)
    {
      thresholdSdaIll = sdaIllmThrsh;
      thresholdSdaPct = sdaPctAThrsh;
      thresholdAseIll = aseIllmThrsh;
      thresholdAseHrs = aseNHrsThrsh;
      thresholdSdaPt2 = threshSdaPt2;
      thresholdSdaPt3 = threshSdaPt3;
      thresholdAseFal = threshAseFal;
      InitializeComponent();
    }

    /// <summary>
    /// set rich text control after it has been initialized in designer
    /// notice the block contents are replaced by the desired threshold values prior
    /// to being set to the control
    /// </summary>
    private void SummaryFormSDA_Load(object sender, System.EventArgs e)
    {
      // Sets a template heading whose literal markers [0] to [3] stand for the sDA illuminance,
      // sDA percent, ASE illuminance and ASE hours thresholds, shown as subscripts.
      bothRtfText.Rtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\nouicompat\\deflang1033{\\fonttbl{\\f0\\fnil\\fcharset0 Calibri;}}\r\n{\\colortbl ;\\red0\\green0\\blue0;}\r\n{\\*\\generator Riched20 10.0.14393}\\viewkind4\\uc1 \r\n\\pard\\cf1\\kerning24\\b\\f0\\fs22 sDA\\sub [0]/[1]\\nosupersub   +  ASE\\sub [2]/[3]\\cf0\\kerning0\\nosupersub\\b0\\lang9\\par\r\n}";
      // Reads the RTF back from the control and replaces each marker with plain text, so the
      // template must be set first; with the defaults the heading reads sDA 300/50 + ASE 1000/250.
      bothRtfText.Rtf = bothRtfText.Rtf.Replace("[0]", thresholdSdaIll.ToString()).Replace("[1]", thresholdSdaPct.ToString()).Replace("[2]", thresholdAseIll.ToString()).Replace("[3]", thresholdAseHrs.ToString());
    }

    #region public methods

    /// <summary>
    /// Picks the points text from the percent of building area passing both tests, and the
    /// alternate award can only raise it. With defaults, 60 gives two points, 80 gives three, and
    /// 40 with alt true and altPoints 3 gives three. A percentage at or above the three-point
    /// threshold wins even when altPoints is 2.
    /// </summary>
    public void SetSDAPointValue(int percentAreaPassingBoth, bool alt = false, int altPoints = 0)
    {
      if (percentAreaPassingBoth >= thresholdSdaPt3 || (alt && altPoints == 3))
      {
        pointsLabel.ForeColor = System.Drawing.Color.FromArgb(255, 00, 192, 00);
        pointsLabel.Visible = true;
        pointsLabel.Text = Resources.ThreePoints;
      }
      else if (percentAreaPassingBoth >= thresholdSdaPt2 || (alt && altPoints == 2))
      {
        pointsLabel.ForeColor = System.Drawing.Color.FromArgb(255, 00, 192, 00);
        pointsLabel.Visible = true;
        pointsLabel.Text = Resources.TwoPoints;
      }
      else
      {
        // Below the two-point threshold and without an alternate award, the label stays visible
        // but greyed with the zero points text.
        pointsLabel.Visible = true;
        pointsLabel.ForeColor = System.Drawing.Color.DarkGray;
        pointsLabel.Text = Resources.ZeroPoints;
      }
    }

    /// <summary>
    /// there might not be any rooms in the model which to run the analysis on, show warning
    /// </summary>
    /// <param name="warnNoRooms"></param>
    public void SetFormVisibility(bool warnNoRooms)
    {
      // With no rooms, only the headline label keeps a message, the no-rooms text; the subtitle,
      // points, details and tips controls are all hidden.
      if (warnNoRooms)
      {
        percentAreaBuildingBothTxt.Text = Resources.PercentBuildingAreaPassingBothNoRooms;
        percentAreaBuildingBothSubtxt.Visible = false;
        pointsLabel.Visible = false;
        labelDetailed.Visible = false;
        percentAreaBldgMeetingSDATxt.Visible = false;
        percentAreaBldgMeetSDAFailASETxt.Visible = false;
        percentAreaBldgFailingASETxt.Visible = false;
        percentAreaRooms2ptsTxt.Visible = false;
        percentAreaRooms3ptsTxt.Visible = false;
        percentAreaRoomsFailingASETxt.Visible = false;
        tipsButton.Visible = false;
      }
      else
      {
        percentAreaBuildingBothSubtxt.Visible = true;
        // The subtitle is formatted with the ASE failing-area threshold, so a non-default
        // threshold shows up in its text.
        percentAreaBuildingBothSubtxt.Text = string.Format(Resources.PercentBuildingAreaThresholdMsg, thresholdAseFal.ToString());    // default Passing on sDA + 80% of area ending ASE
        pointsLabel.Visible = true;
        labelDetailed.Visible = true;
        percentAreaBldgMeetingSDATxt.Visible = true;
        percentAreaBldgMeetSDAFailASETxt.Visible = true;
        percentAreaBldgFailingASETxt.Visible = true;
        percentAreaRooms2ptsTxt.Visible = true;
        percentAreaRooms3ptsTxt.Visible = true;
        percentAreaRoomsFailingASETxt.Visible = true;
        tipsButton.Visible = true;
      }
    }

    /// <summary>
    /// sets summary labels and comes the Alternate Points test as needed
    /// </summary>
    /// <param name="percentBldgAreaPassingBoth"></param>
    /// <param name="percentRoomAreasFailingASE"></param>
    /// <param name="percentAreaRoomsSda2pts"></param>
    /// <param name="percentAreaRoomsSda3pts"></param>
    /// <param name="percentBldgAreaFailingAse"></param>
    /// <param name="percentBldgAreaPassingSda"></param>
    /// <param name="percentBldgAreaFailingAsePassingSda"></param>
    public void SetSummaryLabels(int percentBldgAreaPassingBoth, int percentAreaRoomsSda2pts, int percentAreaRoomsSda3pts, 
                                 int percentBldgAreaFailingAse, int percentRoomAreasFailingASE, int percentBldgAreaPassingSda, int percentBldgAreaFailingAsePassingSda)
    {
      // set analysis result values for tips form
      pctBldgAreaPassingSda = percentBldgAreaPassingSda;
      pctBldgAreaFailingAsePassingSda = percentBldgAreaFailingAsePassingSda;
      pctBldgAreaPassingBoth = percentBldgAreaPassingBoth;
      pctBldgAreaFailingAse = percentBldgAreaFailingAse;                    // default 20%
      pctRoomAreasFailingASE = percentRoomAreasFailingASE;                  // default 20%
      pctAreaRoomsSda2pts = percentAreaRoomsSda2pts;
      pctAreaRoomsSda3pts = percentAreaRoomsSda3pts;

      // individual labels
      SetRoom2PointsLabel(percentAreaRooms2ptsTxt, percentAreaRoomsSda2pts, thresholdSdaPt2);
      // Each helper formats one label from a resource string; the room point and room ASE labels
      // also receive their thresholds as format arguments.
      SetRoom3PointLabel(percentAreaRooms3ptsTxt, percentAreaRoomsSda3pts, thresholdSdaPt3);
      SetBuildingAseFailLabel(percentAreaBldgFailingASETxt, percentBldgAreaFailingAse);
      SetBuildingPassingLabel(percentAreaBuildingBothTxt, percentBldgAreaPassingBoth);
      SetRoomAseFailLabel(percentAreaRoomsFailingASETxt, percentRoomAreasFailingASE, thresholdAseFal);
      SetBuildingSdaPassLabel(percentAreaBldgMeetingSDATxt, percentBldgAreaPassingSda);
      SetBuildingAseFailSdaPassLabel(percentAreaBldgMeetSDAFailASETxt, percentBldgAreaFailingAsePassingSda);

      // point value link
      if (percentBldgAreaPassingSda >= thresholdSdaPt2 ||
          (percentBldgAreaPassingSda >= (thresholdSdaPt2 * 0.80) && 
           percentBldgAreaFailingAse < thresholdAseFal))
      {
        // Reached when building sDA meets the two-point threshold, or reaches 80 percent of it
        // while the ASE failing area stays under its threshold; with defaults 0.80 times 55 is 44,
        // so sDA 50 with ASE failing 10 qualifies. The link is offered only while the both-tests
        // result is below the three-point threshold.
        if (percentBldgAreaPassingBoth < thresholdSdaPt3)
        {
          pointsLabelLink.Visible = true;
          if (pointsLinkToolTip == null)
            pointsLinkToolTip = new ToolTip(components = components ?? new System.ComponentModel.Container());
          pointsLinkToolTip.SetToolTip(pointsLabelLink, "Alternate points calc may be possible");
          // Returning here skips the reset below, which hides the link and clears the flag in
          // every other case.
          altPointsNote = true;
          return;
        }
      }
      pointsLabelLink.Visible = false;
      altPointsNote = false;
    }

    /// <summary>
    /// set the title of the summary 
    /// </summary>
    /// <param name="runJobsInfo"></param>
    public void SetFormTitle(AnalysisRunInfoLive runJobsInfo)
    {
      // A non-empty run name overrides the title; otherwise the analysis type picks a resource
      // title, and any other type leaves the title set from the form's resources.
      if (runJobsInfo.UserRunName != string.Empty)
        summaryLabelDA.Text = runJobsInfo.UserRunName;
      else
        switch (runJobsInfo.AnalysisType)
        {
          case AnalysisType.sDA:
            summaryLabelDA.Text = Resources.SummaryTitleLEEDv40o1;
            break;
          case AnalysisType.sDAinsight:
            summaryLabelDA.Text = Resources.SummaryTitleInsightSDA;
            break;
          default:
            break;
        }
    }


    #endregion

    #region private methods

    /// <summary>
    /// The int results arrive as double arguments; how they print depends on the resource format
    /// string.
    /// </summary>
    private void SetRoom2PointsLabel(Label label, double resultVal, int threshold)
    {
      label.Text = string.Format(Resources.PercentRoomAreas2Points, resultVal, threshold);
    }

    private void SetRoom3PointLabel(Label label, double resultVal, int threshold)
    {
      label.Text = string.Format(Resources.PercentRoomAreas3Points, resultVal, threshold);
    }

    private void SetBuildingAseFailLabel(Label label, double resultVal)
    {
      label.Text = string.Format(Resources.PercentBuildingAreaFailingASE, resultVal);
    }

    private void SetBuildingSdaPassLabel(Label label, double resultVal)
    {
      label.Text = string.Format(Resources.PercentBuildingAreaPassingSDA, resultVal);
    }

    private void SetBuildingAseFailSdaPassLabel(Label label, double resultVal)
    {
      label.Text = string.Format(Resources.PercentBuildingAreaFailingASEPassingSDA, resultVal);
    }

    private void SetBuildingPassingLabel(Label label, double resultVal)
    {
      label.Text = string.Format(Resources.PercentBuildingAreaPassingBoth, resultVal);
    }

    private void SetRoomAseFailLabel(Label label, double resultVal, int threshold)
    {
      label.Text = string.Format(Resources.PercentRoomAreasFailingASE, resultVal, threshold);
    }

    /// <summary>
    /// Changes the form's cursor rather than the hovered control's.
    /// </summary>
    private void SetCursor(bool clickable)
    {
      Cursor = clickable ? Cursors.Help : Cursors.Default;
    }

    private void pointsPictureBox_Click(object sender, System.EventArgs e)
    {
      // Does nothing unless SetSummaryLabels offered the link, so clicks on either points label
      // are ignored otherwise.
      if (altPointsNote)
      {
        int altPoints = 0;
        PointsAltFormSda dialog = new PointsAltFormSda();
        // altPoints is filled by SetValues from the cached results and thresholds before the
        // dialog is shown; the dialog result then decides whether it is applied.
        dialog.SetValues(pctBldgAreaPassingSda, pctBldgAreaFailingAse, out altPoints,
                         thresholdSdaPt2, thresholdSdaPt3, thresholdAseFal);

        IntPtr hwndMainWindow = Process.GetCurrentProcess().MainWindowHandle;
        // Only a Yes result counts; any other result, including closing the dialog, takes the else
        // branch and restores the standard view.
        if (dialog.ShowDialog(new JtWindowHandle(hwndMainWindow)) == DialogResult.Yes)            // use alternate points determination method
        {
          altPointsUse = true;
          SetSDAPointValue(pctBldgAreaPassingBoth, altPointsUse, altPoints);

          // The alternate view shows the building sDA and building ASE lines in black with their
          // tags, and greys the both-tests and room lines and hides their tags; the else branch is
          // the exact reverse.
          percentAreaBldgMeetingSDATxt.ForeColor = System.Drawing.Color.Black;
          tagBSda.Visible = true;
          percentAreaBldgFailingASETxt.ForeColor = System.Drawing.Color.Black;
          tagBAse.Visible = true;

          percentAreaBuildingBothTxt.ForeColor = System.Drawing.Color.Gray;
          percentAreaBuildingBothSubtxt.ForeColor = System.Drawing.Color.Gray;
          tagBoth.Visible = false;
          percentAreaBldgMeetSDAFailASETxt.ForeColor = System.Drawing.Color.Gray;
          tagRAse.Visible = false;
          percentAreaRooms2ptsTxt.ForeColor = System.Drawing.Color.Gray;
          percentAreaRooms3ptsTxt.ForeColor = System.Drawing.Color.Gray;
          percentAreaRoomsFailingASETxt.ForeColor = System.Drawing.Color.Gray;
        }
        else
        {
          altPointsUse = false;
          SetSDAPointValue(pctBldgAreaPassingBoth, false, 0);

          percentAreaBldgMeetingSDATxt.ForeColor = System.Drawing.Color.Gray;
          tagBSda.Visible = false;
          percentAreaBldgFailingASETxt.ForeColor = System.Drawing.Color.Gray;
          tagBAse.Visible = false;

          percentAreaBuildingBothTxt.ForeColor = System.Drawing.Color.Black;
          percentAreaBuildingBothSubtxt.ForeColor = System.Drawing.Color.Black;
          tagBoth.Visible = true;
          percentAreaBldgMeetSDAFailASETxt.ForeColor = System.Drawing.Color.Black;
          tagRAse.Visible = true;
          percentAreaRooms2ptsTxt.ForeColor = System.Drawing.Color.Black;
          percentAreaRooms3ptsTxt.ForeColor = System.Drawing.Color.Black;
          percentAreaRoomsFailingASETxt.ForeColor = System.Drawing.Color.Black;
        }
        // Disposed only after its result has been applied to the form.
        dialog.Dispose();
      }
    }

    private void pointsPictureBox_MouseEnter(object sender, System.EventArgs e)
    {
      // The help cursor appears only when a click would act, while leaving always restores the
      // default.
      if (altPointsNote)
        SetCursor(true);
    }

    private void pointsPictureBox_MouseLeave(object sender, System.EventArgs e)
    {
      SetCursor(false);
    }

    // show tips form
    private void tipsButton_Click(object sender, System.EventArgs e)
    {
      PointsFormSda dialog = new PointsFormSda();
      // Passes the cached results, all thresholds and the alternate choice, so the tips reflect
      // the user's last decision in the alternate points dialog.
      dialog.SetTipValues(pctBldgAreaPassingSda, pctAreaRoomsSda2pts, pctBldgAreaFailingAse,
                          pctBldgAreaFailingAsePassingSda, thresholdSdaIll, thresholdSdaPct,
                          thresholdAseIll, thresholdAseHrs, thresholdSdaPt2, thresholdSdaPt3,
                          thresholdAseFal, altPointsUse);

      // The process main window handle is passed as the owner argument to ShowDialog.
      IntPtr hwndMainWindow = Process.GetCurrentProcess().MainWindowHandle;
      using (dialog)
        dialog.ShowDialog(new JtWindowHandle(hwndMainWindow));
    }

    private void tipsButton_MouseEnter(object sender, System.EventArgs e)
    {
      SetCursor(true);
    }

    private void tipsButton_MouseLeave(object sender, System.EventArgs e)
    {
      SetCursor(false);
    }

    private void pointsLabelLink_Click(object sender, System.EventArgs e)
    {
      pointsPictureBox_Click(sender, e);
    }

    private void SummaryFormSDA_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
    {
      ThresholdsDlg dialog = new ThresholdsDlg(thresholdSdaPt2, thresholdSdaPt3, thresholdAseFal,
                                               thresholdSdaIll, thresholdSdaPct,
                                               thresholdAseIll, thresholdAseHrs);
      IntPtr hwndMainWindow = Process.GetCurrentProcess().MainWindowHandle;
      using (dialog)
        dialog.ShowDialog(new JtWindowHandle(hwndMainWindow));

      // Cancelling the event stops the form from entering its context-help mode after the
      // thresholds dialog closes.
      e.Cancel = true;
    }

    /// <summary>
    /// Shows the same thresholds dialog as the help button, but has no event to cancel.
    /// </summary>
    private void thresholdsPictureBox_Click(object sender, System.EventArgs e)
    {
      ThresholdsDlg dialog = new ThresholdsDlg(thresholdSdaPt2, thresholdSdaPt3, thresholdAseFal,
                                               thresholdSdaIll, thresholdSdaPct,
                                               thresholdAseIll, thresholdAseHrs);
      IntPtr hwndMainWindow = Process.GetCurrentProcess().MainWindowHandle;
      using (dialog)
        dialog.ShowDialog(new JtWindowHandle(hwndMainWindow));
    }

    private void thresholdsPictureBox_MouseEnter(object sender, System.EventArgs e)
    {
      SetCursor(true);
    }

    private void thresholdsPictureBox_MouseLeave(object sender, System.EventArgs e)
    {
      SetCursor(false);
    }

    #endregion
  }
}
