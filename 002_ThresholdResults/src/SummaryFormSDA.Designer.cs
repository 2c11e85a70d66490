namespace ThresholdResults
{
  partial class SummaryFormSDA
  {
    private System.ComponentModel.IContainer components = null;

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SummaryFormSDA));
      this.okButton = new System.Windows.Forms.Button();
      this.pointsLabel = new System.Windows.Forms.Label();
      this.roomsIncludedLabel = new System.Windows.Forms.Label();
      this.summaryLabelSDA = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.percentAreaBuildingBothSubtxt = new System.Windows.Forms.Label();
      this.labelDetailed = new System.Windows.Forms.Label();
      this.percentAreaRoomsFailingASETxt = new System.Windows.Forms.Label();
      this.bothRtfText = new System.Windows.Forms.RichTextBox();
      this.percentAreaRooms2ptsTxt = new System.Windows.Forms.Label();
      this.percentAreaRooms3ptsTxt = new System.Windows.Forms.Label();
      this.percentAreaBuildingBothTxt = new System.Windows.Forms.Label();
      this.summaryLabelDA = new System.Windows.Forms.Label();
      this.percentAreaBldgFailingASETxt = new System.Windows.Forms.Label();
      this.percentAreaBldgMeetingSDATxt = new System.Windows.Forms.Label();
      this.percentAreaBldgMeetSDAFailASETxt = new System.Windows.Forms.Label();
      this.tipsButton = new System.Windows.Forms.Label();
      this.pointsLabelLink = new System.Windows.Forms.Label();
      this.tagBoth = new System.Windows.Forms.Label();
      this.tagRAse = new System.Windows.Forms.Label();
      this.tagBSda = new System.Windows.Forms.Label();
      this.tagBAse = new System.Windows.Forms.Label();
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
      // pointsLabel
      // 
      resources.ApplyResources(this.pointsLabel, "pointsLabel");
      this.pointsLabel.BackColor = System.Drawing.Color.Transparent;
      this.pointsLabel.ForeColor = System.Drawing.Color.FromArgb(0, 192, 0);
      this.pointsLabel.Name = "pointsLabel";
      this.pointsLabel.Click += new System.EventHandler(this.pointsPictureBox_Click);
      this.pointsLabel.MouseEnter += new System.EventHandler(this.pointsPictureBox_MouseEnter);
      this.pointsLabel.MouseLeave += new System.EventHandler(this.pointsPictureBox_MouseLeave);
      // 
      // roomsIncludedLabel
      // 
      resources.ApplyResources(this.roomsIncludedLabel, "roomsIncludedLabel");
      this.roomsIncludedLabel.ForeColor = System.Drawing.Color.Black;
      this.roomsIncludedLabel.Name = "roomsIncludedLabel";
      // 
      // summaryLabelSDA
      // 
      resources.ApplyResources(this.summaryLabelSDA, "summaryLabelSDA");
      this.summaryLabelSDA.Name = "summaryLabelSDA";
      // 
      // label1
      // 
      resources.ApplyResources(this.label1, "label1");
      this.label1.ForeColor = System.Drawing.Color.Black;
      this.label1.Name = "label1";
      // 
      // label2
      // 
      resources.ApplyResources(this.label2, "label2");
      this.label2.ForeColor = System.Drawing.Color.Black;
      this.label2.Name = "label2";
      // 
      // percentAreaBuildingBothSubtxt
      // 
      resources.ApplyResources(this.percentAreaBuildingBothSubtxt, "percentAreaBuildingBothSubtxt");
      this.percentAreaBuildingBothSubtxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaBuildingBothSubtxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaBuildingBothSubtxt.Name = "percentAreaBuildingBothSubtxt";
      // 
      // labelDetailed
      // 
      resources.ApplyResources(this.labelDetailed, "labelDetailed");
      this.labelDetailed.BackColor = System.Drawing.Color.Transparent;
      this.labelDetailed.ForeColor = System.Drawing.Color.Black;
      this.labelDetailed.Name = "labelDetailed";
      // 
      // percentAreaRoomsFailingASETxt
      // 
      resources.ApplyResources(this.percentAreaRoomsFailingASETxt, "percentAreaRoomsFailingASETxt");
      this.percentAreaRoomsFailingASETxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaRoomsFailingASETxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaRoomsFailingASETxt.Name = "percentAreaRoomsFailingASETxt";
      // 
      // bothRtfText
      // 
      resources.ApplyResources(this.bothRtfText, "bothRtfText");
      this.bothRtfText.BackColor = System.Drawing.Color.White;
      this.bothRtfText.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.bothRtfText.ForeColor = System.Drawing.Color.Black;
      this.bothRtfText.Name = "bothRtfText";
      this.bothRtfText.ReadOnly = true;
      this.bothRtfText.TabStop = false;
      // 
      // percentAreaRooms2ptsTxt
      // 
      resources.ApplyResources(this.percentAreaRooms2ptsTxt, "percentAreaRooms2ptsTxt");
      this.percentAreaRooms2ptsTxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaRooms2ptsTxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaRooms2ptsTxt.Name = "percentAreaRooms2ptsTxt";
      // 
      // percentAreaRooms3ptsTxt
      // 
      resources.ApplyResources(this.percentAreaRooms3ptsTxt, "percentAreaRooms3ptsTxt");
      this.percentAreaRooms3ptsTxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaRooms3ptsTxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaRooms3ptsTxt.Name = "percentAreaRooms3ptsTxt";
      // 
      // percentAreaBuildingBothTxt
      // 
      resources.ApplyResources(this.percentAreaBuildingBothTxt, "percentAreaBuildingBothTxt");
      this.percentAreaBuildingBothTxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaBuildingBothTxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaBuildingBothTxt.Name = "percentAreaBuildingBothTxt";
      // 
      // summaryLabelDA
      // 
      resources.ApplyResources(this.summaryLabelDA, "summaryLabelDA");
      this.summaryLabelDA.ForeColor = System.Drawing.Color.Black;
      this.summaryLabelDA.Name = "summaryLabelDA";
      // 
      // percentAreaBldgFailingASETxt
      // 
      resources.ApplyResources(this.percentAreaBldgFailingASETxt, "percentAreaBldgFailingASETxt");
      this.percentAreaBldgFailingASETxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaBldgFailingASETxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaBldgFailingASETxt.Name = "percentAreaBldgFailingASETxt";
      // 
      // percentAreaBldgMeetingSDATxt
      // 
      resources.ApplyResources(this.percentAreaBldgMeetingSDATxt, "percentAreaBldgMeetingSDATxt");
      this.percentAreaBldgMeetingSDATxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaBldgMeetingSDATxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaBldgMeetingSDATxt.Name = "percentAreaBldgMeetingSDATxt";
      // 
      // percentAreaBldgMeetSDAFailASETxt
      // 
      resources.ApplyResources(this.percentAreaBldgMeetSDAFailASETxt, "percentAreaBldgMeetSDAFailASETxt");
      this.percentAreaBldgMeetSDAFailASETxt.BackColor = System.Drawing.Color.Transparent;
      this.percentAreaBldgMeetSDAFailASETxt.ForeColor = System.Drawing.Color.Black;
      this.percentAreaBldgMeetSDAFailASETxt.Name = "percentAreaBldgMeetSDAFailASETxt";
      // 
      // tipsButton
      // 
      resources.ApplyResources(this.tipsButton, "tipsButton");
      this.tipsButton.BackColor = System.Drawing.Color.Transparent;
      this.tipsButton.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.tipsButton.Cursor = System.Windows.Forms.Cursors.Help;
      this.tipsButton.ForeColor = System.Drawing.Color.Black;
      this.tipsButton.Name = "tipsButton";
      this.tipsButton.Click += new System.EventHandler(this.tipsButton_Click);
      this.tipsButton.MouseEnter += new System.EventHandler(this.tipsButton_MouseEnter);
      this.tipsButton.MouseLeave += new System.EventHandler(this.tipsButton_MouseLeave);
      // 
      // pointsLabelLink
      // 
      resources.ApplyResources(this.pointsLabelLink, "pointsLabelLink");
      this.pointsLabelLink.BackColor = System.Drawing.Color.Transparent;
      this.pointsLabelLink.Cursor = System.Windows.Forms.Cursors.Help;
      this.pointsLabelLink.ForeColor = System.Drawing.Color.Black;
      this.pointsLabelLink.Name = "pointsLabelLink";
      this.pointsLabelLink.Click += new System.EventHandler(this.pointsPictureBox_Click);
      this.pointsLabelLink.MouseEnter += new System.EventHandler(this.pointsPictureBox_MouseEnter);
      this.pointsLabelLink.MouseLeave += new System.EventHandler(this.pointsPictureBox_MouseLeave);
      // 
      // tagBoth
      // 
      resources.ApplyResources(this.tagBoth, "tagBoth");
      this.tagBoth.BackColor = System.Drawing.Color.Transparent;
      this.tagBoth.ForeColor = System.Drawing.Color.Black;
      this.tagBoth.Name = "tagBoth";
      // 
      // tagRAse
      // 
      resources.ApplyResources(this.tagRAse, "tagRAse");
      this.tagRAse.BackColor = System.Drawing.Color.Transparent;
      this.tagRAse.ForeColor = System.Drawing.Color.Black;
      this.tagRAse.Name = "tagRAse";
      // 
      // tagBSda
      // 
      resources.ApplyResources(this.tagBSda, "tagBSda");
      this.tagBSda.BackColor = System.Drawing.Color.Transparent;
      this.tagBSda.ForeColor = System.Drawing.Color.Black;
      this.tagBSda.Name = "tagBSda";
      // 
      // tagBAse
      // 
      resources.ApplyResources(this.tagBAse, "tagBAse");
      this.tagBAse.BackColor = System.Drawing.Color.Transparent;
      this.tagBAse.ForeColor = System.Drawing.Color.Black;
      this.tagBAse.Name = "tagBAse";
      // 
      // SummaryFormSDA
      // 
      this.AcceptButton = this.okButton;
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
      this.BackColor = System.Drawing.Color.White;
      this.Controls.Add(this.pointsLabelLink);
      this.Controls.Add(this.pointsLabel);
      this.Controls.Add(this.tipsButton);
      this.Controls.Add(this.percentAreaBldgMeetSDAFailASETxt);
      this.Controls.Add(this.percentAreaBldgMeetingSDATxt);
      this.Controls.Add(this.percentAreaBldgFailingASETxt);
      this.Controls.Add(this.summaryLabelDA);
      this.Controls.Add(this.bothRtfText);
      this.Controls.Add(this.percentAreaRoomsFailingASETxt);
      this.Controls.Add(this.labelDetailed);
      this.Controls.Add(this.label2);
      this.Controls.Add(this.label1);
      this.Controls.Add(this.tagBAse);
      this.Controls.Add(this.tagBSda);
      this.Controls.Add(this.tagRAse);
      this.Controls.Add(this.tagBoth);
      this.Controls.Add(this.roomsIncludedLabel);
      this.Controls.Add(this.summaryLabelSDA);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.percentAreaRooms2ptsTxt);
      this.Controls.Add(this.percentAreaRooms3ptsTxt);
      this.Controls.Add(this.percentAreaBuildingBothTxt);
      this.Controls.Add(this.percentAreaBuildingBothSubtxt);
      this.ForeColor = System.Drawing.SystemColors.HotTrack;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.HelpButton = true;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "SummaryFormSDA";
      this.ShowIcon = false;
      this.TopMost = true;
      this.HelpButtonClicked += new System.ComponentModel.CancelEventHandler(this.SummaryFormSDA_HelpButtonClicked);
      this.Load += new System.EventHandler(this.SummaryFormSDA_Load);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.Button okButton;
    private System.Windows.Forms.Label pointsLabel;
    private System.Windows.Forms.Label roomsIncludedLabel;
    private System.Windows.Forms.Label summaryLabelSDA;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label percentAreaBuildingBothSubtxt;
    private System.Windows.Forms.Label labelDetailed;
    private System.Windows.Forms.Label percentAreaRoomsFailingASETxt;
    private System.Windows.Forms.RichTextBox bothRtfText;
    private System.Windows.Forms.Label percentAreaRooms2ptsTxt;
    private System.Windows.Forms.Label percentAreaRooms3ptsTxt;
    private System.Windows.Forms.Label percentAreaBuildingBothTxt;
    private System.Windows.Forms.Label summaryLabelDA;
    private System.Windows.Forms.Label percentAreaBldgFailingASETxt;
    private System.Windows.Forms.Label percentAreaBldgMeetingSDATxt;
    private System.Windows.Forms.Label percentAreaBldgMeetSDAFailASETxt;
    private System.Windows.Forms.Label tipsButton;
    private System.Windows.Forms.Label pointsLabelLink;
    private System.Windows.Forms.Label tagBoth;
    private System.Windows.Forms.Label tagRAse;
    private System.Windows.Forms.Label tagBSda;
    private System.Windows.Forms.Label tagBAse;
  }
}
