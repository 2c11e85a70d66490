/*
 * Shows a fixed-size, topmost dialog that turns two building-area percentages into an alternative
 * points result of 0, 2 or 3. A caller constructs the form and then calls SetValues. SetValues
 * fills the two percentage labels, picks an explanatory message from resource format strings, and
 * shows the points label only when both thresholds are met. The two buttons close the dialog with
 * Yes or No, and the help label opens a web page.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ThresholdResults
{
    public class PointsAltFormSda : Form
    {
        private System.ComponentModel.IContainer components;
        private Label webTips;
        private Label labelPointsInfo;
        private Label altPointsPotential_Text;
        private Label altPointsLabel;
        private Label pctAreaBldgMeetingSDATxt;
        private Label pctAreaBldgFailingASETxt;
        private Button okButton;
        private Button button1;
        private Label label1;

        public PointsAltFormSda()
        {
            InitializeComponent();
        }

        private void webTips_Click(object sender, EventArgs e)
        {
            // Starts the link through the shell, which normally opens the default browser.
            Process.Start("http://www.usgbc.org/node/2614118?return=/credits");
        }

        private void labelPointsInfo_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Points are earned only when the failing ASE share is at or below its limit, and the
        /// passing SDA share then picks the tier, checking the higher tier first. With the default
        /// thresholds: 80 passing and 15 failing gives 3 points; 60 and 25 gives 0 with the
        /// two-point NoAse message; 50 and 10 gives 0 and keeps the OkAse message.
        /// </summary>
        public void SetValues(int pctBldgAreaPassingSda, int pctBldgAreaFailingAse, out int altPoints,
            int thresholdSdaTwoPoints = 55, int thresholdSdaThreePoints = 75, int thresholdBldgAseFail = 20)
        {
            SetBldgSdaPassLabel(pctAreaBldgMeetingSDATxt, pctBldgAreaPassingSda);
            SetBldgAseFailLabel(pctAreaBldgFailingASETxt, pctBldgAreaFailingAse);

            // Starts from no points and a hidden label, so a second call on the same form cannot
            // keep the result of an earlier call.
            altPoints = 0;
            altPointsLabel.Visible = false;
            altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_NoAny,
                thresholdBldgAseFail, thresholdSdaTwoPoints);
            
            altPoints = 0;
            if (pctBldgAreaFailingAse <= thresholdBldgAseFail) {
                // 1st level of achievement met
                altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_OkAse,
                    thresholdSdaTwoPoints, thresholdBldgAseFail);
            }

            // Each later assignment overwrites the message, so the last branch that matches
            // decides the text shown.
            if (pctBldgAreaPassingSda >= thresholdSdaThreePoints) {
                altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_NoAse,
                    3, thresholdBldgAseFail, thresholdSdaTwoPoints);
                if (pctBldgAreaFailingAse <= thresholdBldgAseFail) {
                    // meets requirements for 3 points
                    altPointsLabel.ForeColor = Color.FromArgb(255, 0, 192, 0);
                    altPointsLabel.Visible = true;
                    altPointsLabel.Text = Resources.ThreePoints;
                    altPoints = 3;

                    altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_OkPt,
                        3, pctBldgAreaFailingAse, pctBldgAreaPassingSda);
                }
            } else if (pctBldgAreaPassingSda >= thresholdSdaTwoPoints) {
                altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_NoAse,
                    2, thresholdBldgAseFail, thresholdSdaTwoPoints);
                if (pctBldgAreaFailingAse <= thresholdBldgAseFail) {
                    // meets requirements for 2 points
                    altPointsLabel.ForeColor = Color.FromArgb(255, 0, 192, 0);
                    altPointsLabel.Visible = true;
                    altPointsLabel.Text = Resources.TwoPoints;
                    altPoints = 2;

                    altPointsPotential_Text.Text = String.Format(Resources.altPointsPotential_Text_OkPt,
                        2, pctBldgAreaFailingAse, pctBldgAreaPassingSda);
                }
            }
        }

        /// <summary>
        /// The int percentages from SetValues arrive here as double, and the resource format string
        /// decides how they print.
        /// </summary>
        private void SetBldgAseFailLabel(Label label, double resultVal)
        {
            label.Text = string.Format(Resources.PercentBuildingAreaFailingASE, resultVal);
        }

        private void SetBldgSdaPassLabel(Label label, double resultVal)
        {
            label.Text = string.Format(Resources.PercentBuildingAreaPassingSDA, resultVal);
        }
        
        private void SetBldgNotesLabel(Label label, double resultVal)
        {
            label.Text = string.Format(Resources.PercentBuildingAreaPassingSDA, resultVal);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container only when disposing is true, meaning the call came
            // from Dispose rather than the finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Text, positions and sizes come from the form's resource file through ApplyResources.
        /// okButton returns DialogResult.No and button1 returns Yes, so the caller reads the user's
        /// choice from ShowDialog.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(PointsAltFormSda));
            this.webTips = new System.Windows.Forms.Label();
            this.labelPointsInfo = new System.Windows.Forms.Label();
            this.altPointsPotential_Text = new System.Windows.Forms.Label();
            this.altPointsLabel = new System.Windows.Forms.Label();
            this.pctAreaBldgMeetingSDATxt = new System.Windows.Forms.Label();
            this.pctAreaBldgFailingASETxt = new System.Windows.Forms.Label();
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // webTips
            // 
            resources.ApplyResources(this.webTips, "webTips");
            this.webTips.BackColor = System.Drawing.Color.Transparent;
            this.webTips.Cursor = System.Windows.Forms.Cursors.Help;
            this.webTips.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.webTips.Name = "webTips";
            this.webTips.Click += new System.EventHandler(this.webTips_Click);
            // 
            // labelPointsInfo
            // 
            this.labelPointsInfo.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.labelPointsInfo, "labelPointsInfo");
            this.labelPointsInfo.ForeColor = System.Drawing.Color.Black;
            this.labelPointsInfo.Name = "labelPointsInfo";
            this.labelPointsInfo.Click += new System.EventHandler(this.labelPointsInfo_Click);
            // 
            // altPointsPotential_Text
            // 
            this.altPointsPotential_Text.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.altPointsPotential_Text, "altPointsPotential_Text");
            this.altPointsPotential_Text.ForeColor = System.Drawing.Color.Black;
            this.altPointsPotential_Text.Name = "altPointsPotential_Text";
            // 
            // altPointsLabel
            // 
            resources.ApplyResources(this.altPointsLabel, "altPointsLabel");
            this.altPointsLabel.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            this.altPointsLabel.Name = "altPointsLabel";
            // 
            // pctAreaBldgMeetingSDATxt
            // 
            resources.ApplyResources(this.pctAreaBldgMeetingSDATxt, "pctAreaBldgMeetingSDATxt");
            this.pctAreaBldgMeetingSDATxt.BackColor = System.Drawing.Color.Transparent;
            this.pctAreaBldgMeetingSDATxt.ForeColor = System.Drawing.Color.Black;
            this.pctAreaBldgMeetingSDATxt.Name = "pctAreaBldgMeetingSDATxt";
            // 
            // pctAreaBldgFailingASETxt
            // 
            resources.ApplyResources(this.pctAreaBldgFailingASETxt, "pctAreaBldgFailingASETxt");
            this.pctAreaBldgFailingASETxt.BackColor = System.Drawing.Color.Transparent;
            this.pctAreaBldgFailingASETxt.ForeColor = System.Drawing.Color.Black;
            this.pctAreaBldgFailingASETxt.Name = "pctAreaBldgFailingASETxt";
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.No;
            this.okButton.ForeColor = System.Drawing.SystemColors.ControlText;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "button1");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.button1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            this.label1.Click += new System.EventHandler(this.labelPointsInfo_Click);
            // 
            // PointsAltFormSda
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.pctAreaBldgMeetingSDATxt);
            this.Controls.Add(this.pctAreaBldgFailingASETxt);
            this.Controls.Add(this.altPointsLabel);
            this.Controls.Add(this.webTips);
            this.Controls.Add(this.altPointsPotential_Text);
            this.Controls.Add(this.labelPointsInfo);
            this.Controls.Add(this.label1);
            this.ForeColor = System.Drawing.SystemColors.HotTrack;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PointsAltFormSda";
            this.ShowIcon = false;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
