
/*
 * Picks one of four resource text sets for the summary, geometry, glazing and shading labels, from
 * whether building sDA reaches the second-point threshold and whether the ASE result counts as
 * high. The constructor builds and lays out the labels from the form's resources. SetTipValues
 * must then be called before the form is shown, or the tip labels keep their designer text.
 */
namespace ThresholdResults
{
    /// <summary>
    /// Form presenting design tips based on sDA and ASE results.
    /// </summary>
    public class PointsFormSda : System.Windows.Forms.Form
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label tipsFormGeom_Text;
		private System.Windows.Forms.Label tipsFormGlaz_Text;
		private System.Windows.Forms.Label tipsFormShad_Text;

		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;

		private System.Windows.Forms.Label tipsFormSumm_Text;
		private System.Windows.Forms.Label webTips;

		public PointsFormSda()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}


		private void TipsFormSda_Load(object sender, System.EventArgs e)
		{

		}

		public void SetTipValues(int sdaBldg, int sdaRoom, int aseBldg, int aseRoomSda, int thSdaIll, int thSdaPct, int thAseIll, int thAseHrs, int thSdaPt2, int thSdaPt3,
				int thAseFal, bool altPointsUse) {
			bool aseScoreHigh = false;
			// With altPointsUse, ASE is high when aseBldg exceeds thAseFal (12 against 10 is
			// high). Otherwise both parts must hold: sdaBldg minus aseRoomSda is below thSdaPt2,
			// and aseRoomSda exceeds thAseFal. For example, 60 minus 15 gives 45, which is below
			// 55, and 15 is above 10, so ASE is high.
			if ((altPointsUse && aseBldg > thAseFal) || (!altPointsUse && (sdaBldg - aseRoomSda) < thSdaPt2 && aseRoomSda > thAseFal)) {
				aseScoreHigh = true;
			}
			// A building sDA equal to thSdaPt2 counts as high. Each of the four branches sets all
			// four labels, so the text from an earlier call is always replaced.
			if (sdaBldg >= thSdaPt2) {
				if (aseScoreHigh) {
					tipsFormSumm_Text.Text = Properties.Resources.tipsFormSumm_Text_sHigh_aHigh;
					tipsFormGeom_Text.Text = Properties.Resources.tipsFormGeom_Text_sHigh_aHigh;
					tipsFormGlaz_Text.Text = Properties.Resources.tipsFormGlaz_Text_sHigh_aHigh;
					tipsFormShad_Text.Text = Properties.Resources.tipsFormShad_Text_sHigh_aHigh;
				} else {
					tipsFormSumm_Text.Text = Properties.Resources.tipsFormSumm_Text_sHigh_aLow;
					tipsFormGeom_Text.Text = Properties.Resources.tipsFormGeom_Text_sHigh_aLow;
					tipsFormGlaz_Text.Text = Properties.Resources.tipsFormGlaz_Text_sHigh_aLow;
					tipsFormShad_Text.Text = Properties.Resources.tipsFormShad_Text_sHigh_aLow;
				}
			} else {
				if (aseScoreHigh) {
					tipsFormSumm_Text.Text = Properties.Resources.tipsFormSumm_Text_sLow_aHigh;
					tipsFormGeom_Text.Text = Properties.Resources.tipsFormGeom_Text_sLow_aHigh;
					tipsFormGlaz_Text.Text = Properties.Resources.tipsFormGlaz_Text_sLow_aHigh;
					tipsFormShad_Text.Text = Properties.Resources.tipsFormShad_Text_sLow_aHigh;
				} else {
					tipsFormSumm_Text.Text = Properties.Resources.tipsFormSumm_Text_sLow_aLow;
					tipsFormGeom_Text.Text = Properties.Resources.tipsFormGeom_Text_sLow_aLow;
					tipsFormGlaz_Text.Text = Properties.Resources.tipsFormGlaz_Text_sLow_aLow;
					tipsFormShad_Text.Text = Properties.Resources.tipsFormShad_Text_sLow_aLow;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When called from a finalizer, disposing is false and the managed components must not
			// be touched.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PointsFormSda));
			this.tipsFormGeom_Text = new System.Windows.Forms.Label();
			this.tipsFormGlaz_Text = new System.Windows.Forms.Label();
			this.tipsFormShad_Text = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.tipsFormSumm_Text = new System.Windows.Forms.Label();
			this.webTips = new System.Windows.Forms.Label();
			this.SuspendLayout();
			//
			// tipsFormGeom_Text
			//
			this.tipsFormGeom_Text.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.tipsFormGeom_Text, "tipsFormGeom_Text");
			this.tipsFormGeom_Text.ForeColor = System.Drawing.Color.Black;
			this.tipsFormGeom_Text.Name = "tipsFormGeom_Text";
			//
			// tipsFormGlaz_Text
			//
			this.tipsFormGlaz_Text.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.tipsFormGlaz_Text, "tipsFormGlaz_Text");
			this.tipsFormGlaz_Text.ForeColor = System.Drawing.Color.Black;
			this.tipsFormGlaz_Text.Name = "tipsFormGlaz_Text";
			//
			// tipsFormShad_Text
			//
			this.tipsFormShad_Text.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.tipsFormShad_Text, "tipsFormShad_Text");
			this.tipsFormShad_Text.ForeColor = System.Drawing.Color.Black;
			this.tipsFormShad_Text.Name = "tipsFormShad_Text";
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.BackColor = System.Drawing.Color.Transparent;
			this.label1.ForeColor = System.Drawing.Color.Black;
			this.label1.Name = "label1";
			//
			// label2
			//
			resources.ApplyResources(this.label2, "label2");
			this.label2.BackColor = System.Drawing.Color.Transparent;
			this.label2.ForeColor = System.Drawing.Color.Black;
			this.label2.Name = "label2";
			//
			// label3
			//
			resources.ApplyResources(this.label3, "label3");
			this.label3.BackColor = System.Drawing.Color.Transparent;
			this.label3.ForeColor = System.Drawing.Color.Black;
			this.label3.Name = "label3";
			//
			// tipsFormSumm_Text
			//
			this.tipsFormSumm_Text.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.tipsFormSumm_Text, "tipsFormSumm_Text");
			this.tipsFormSumm_Text.ForeColor = System.Drawing.Color.Black;
			this.tipsFormSumm_Text.Name = "tipsFormSumm_Text";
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
			// PointsFormSda
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.White;
			this.Controls.Add(this.tipsFormSumm_Text);
			this.Controls.Add(this.webTips);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.tipsFormShad_Text);
			this.Controls.Add(this.tipsFormGlaz_Text);
			this.Controls.Add(this.tipsFormGeom_Text);
			this.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PointsFormSda";
			this.ShowIcon = false;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion



		/// <summary>
		/// Clicking the help label opens the page through the shell's default handler.
		/// </summary>
		private void webTips_Click(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process.Start("http://patternguide.advancedbuildings.net/patterns");

		}

	}
}
