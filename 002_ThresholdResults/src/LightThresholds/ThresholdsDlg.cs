/*
 * Shows a fixed-size, always-on-top dialog that explains the sDA and ASE daylight metrics using
 * the threshold values passed in. The constructor stores seven integer thresholds and builds the
 * controls. When the form loads, an RTF template goes into a read-only rich text box, and its
 * numbered placeholders are replaced with those values.
 */
using System;

namespace LightThresholds
{
  public class ThresholdsDlg : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.RichTextBox thresholdsTextBox1;

    // These are default used if this form is instantiated
    //  without the below parameters
    private int thresholdSdaIll = 300;
    private int thresholdSdaPct = 50;
    private int thresholdAseIll = 1000;
    private int thresholdAseHrs = 550;
    private int thresholdTwoPoints = 55;
    private int thresholdThreePoints = 75;
    private int thresholdFailAse = 20;

    /// <summary>
    /// Every field is overwritten here, so the text always uses the constructor's parameter
    /// defaults rather than the field initializers; by default the ASE hours show as 250.
    /// </summary>
    public ThresholdsDlg(
      int sdaPs2Thrsh = 55,
      int sdaPs3Thrsh = 75,
      int aseFalThrsh = 20,
      int sdaIllThrsh = 300,
      int sdaPctThrsh = 50,
      int aseIllThrsh = 1000,
      int aseHrsThrsh = 250
    )
    {
      this.thresholdSdaIll = sdaIllThrsh;
      this.thresholdSdaPct = sdaPctThrsh;
      this.thresholdAseIll = aseIllThrsh;
      this.thresholdAseHrs = aseHrsThrsh;
      this.thresholdTwoPoints = sdaPs2Thrsh;
      this.thresholdThreePoints = sdaPs3Thrsh;
      this.thresholdFailAse = aseFalThrsh;
      this.InitializeComponent();
    }

    private void thresholdsTextBox1_TextChanged(object sender, EventArgs e)
    {
    }

    private void ThresholdsDlg_Load(object sender, EventArgs e)
    {
      // The template marks each threshold with a token: [0] sDA lux, [1] sDA percent, [2] and [3]
      // the two- and three-point area percents, [4] ASE lux, [5] ASE hours, and [6] the ASE
      // room-area percent.
      thresholdsTextBox1.Rtf = @"{\rtf1\ansi\ansicpg1252\deff0\nouicompat\deflang1033{\fonttbl{\f0\fnil\fcharset0 Calibri;}}
{\colortbl ;\red0\green0\blue0;\red64\green64\blue64;}
{\*\generator Riched20 10.0.14393}\viewkind4\uc1 
\pard\sl240\slmult1\b\f0\fs20\lang9 sDA\b0 :\tab\b sDA\sub\fs22 [0]/[1]\nosupersub\b0\fs20\tab\cf1\kerning24\fs18\lang1033 (\cf2 >[0] lux, > [1]% of year)\cf0\kerning0\fs20\lang9\par
\tab The percentage of floor area that receives over\par
\tab\b [0] lux\b0  for at least \b [1]% \b0 of 3650 annual hours.\par
\i LEED points are earned for [2]% & [3]% of Building area\par
\i0\par
\b ASE\b0 :\tab\b ASE\sub\fs22 [4]/[5]\nosupersub\b0\fs20\tab\cf1\kerning24\fs18\lang1033 (\cf2 >[4] lux, < [5]/3650 of year)\cf0\kerning0\fs20\lang9\par
\tab The percentage of floor area that receives over\par
\tab\b [4] lux\b0  for more than \b [5]/3650 \b0 annual hours.\par
\i Only areas in Rooms with ASE < [6]% Room area can qualify\par
\i0\par
A Revit model must have Rooms defined, and both metrics \par
must be met for a Room area to contribute to building totals.\par
Rooms may be defined after an analysis is run.\par
}";
      // The stored RTF is read back and each token is swapped by plain string replacement. With
      // the defaults, "ASE[4]/[5]" becomes "ASE1000/250".
      thresholdsTextBox1.Rtf = thresholdsTextBox1.Rtf
        .Replace("[0]", this.thresholdSdaIll.ToString())
        .Replace("[1]", this.thresholdSdaPct.ToString())
        .Replace("[2]", this.thresholdTwoPoints.ToString())
        .Replace("[3]", this.thresholdThreePoints.ToString())
        .Replace("[4]", this.thresholdAseIll.ToString())
        .Replace("[5]", this.thresholdAseHrs.ToString())
        .Replace("[6]", this.thresholdFailAse.ToString());
    }

    protected override void Dispose(bool disposing)
    {
      // Owned components are released only on explicit disposal, not on the finalizer path.
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code
    /// <summary>
    /// Size and placement come from the form's resources through ApplyResources, and the Load
    /// handler wired at the end fills in the text.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(ThresholdsDlg));
      thresholdsTextBox1 = new System.Windows.Forms.RichTextBox();
      SuspendLayout();
      // 
      // thresholdsTextBox1
      // 
      thresholdsTextBox1.BackColor = System.Drawing.SystemColors.Window;
      thresholdsTextBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
      componentResourceManager.ApplyResources(thresholdsTextBox1, "thresholdsTextBox1");
      thresholdsTextBox1.Name = "thresholdsTextBox1";
      thresholdsTextBox1.ReadOnly = true;
      // 
      // ThresholdsDlg
      // 
      componentResourceManager.ApplyResources(this, "$this");
      AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      BackColor = System.Drawing.Color.White;
      Controls.Add(thresholdsTextBox1);
      FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ThresholdsDlg";
      ShowIcon = false;
      TopMost = true;
      Load += new System.EventHandler(ThresholdsDlg_Load);
      ResumeLayout(false);
    }
    #endregion // InitializeComponent
  }
}
