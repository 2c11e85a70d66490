namespace InsolationAnalysis.DebugUI
{
  partial class Form_Debug
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.label_CPIndex = new System.Windows.Forms.Label();
      this.button_ViewSkyDiffuse = new System.Windows.Forms.Button();
      this.button_ViewSkyDirect = new System.Windows.Forms.Button();
      this.numericUpDown_CPIndex = new System.Windows.Forms.NumericUpDown();
      this.button_ViewShadingMask = new System.Windows.Forms.Button();
      this.debugCtrl_SkyDome = new InsolationAnalysis.DebugUI.SkyDomeDebugCtrl();
      this.label_CPLocn = new System.Windows.Forms.Label();
      this.label_CPLocnXYZ = new System.Windows.Forms.Label();
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_CPIndex)).BeginInit();
      this.SuspendLayout();
      // 
      // label_CPIndex
      // 
      this.label_CPIndex.AutoSize = true;
      this.label_CPIndex.Location = new System.Drawing.Point(373, 55);
      this.label_CPIndex.Name = "label_CPIndex";
      this.label_CPIndex.Size = new System.Drawing.Size(90, 13);
      this.label_CPIndex.TabIndex = 14;
      this.label_CPIndex.Text = "Surface Point idx:";
      // 
      // button_ViewSkyDiffuse
      // 
      this.button_ViewSkyDiffuse.Location = new System.Drawing.Point(370, 163);
      this.button_ViewSkyDiffuse.Name = "button_ViewSkyDiffuse";
      this.button_ViewSkyDiffuse.Size = new System.Drawing.Size(96, 23);
      this.button_ViewSkyDiffuse.TabIndex = 13;
      this.button_ViewSkyDiffuse.Text = "View Sky Diffuse";
      this.button_ViewSkyDiffuse.UseVisualStyleBackColor = true;
      this.button_ViewSkyDiffuse.Click += new System.EventHandler(this.button_ViewSkyDiffuse_Click);
      // 
      // button_ViewSkyDirect
      // 
      this.button_ViewSkyDirect.Location = new System.Drawing.Point(370, 206);
      this.button_ViewSkyDirect.Name = "button_ViewSkyDirect";
      this.button_ViewSkyDirect.Size = new System.Drawing.Size(96, 23);
      this.button_ViewSkyDirect.TabIndex = 12;
      this.button_ViewSkyDirect.Text = "View Sky Direct";
      this.button_ViewSkyDirect.UseVisualStyleBackColor = true;
      this.button_ViewSkyDirect.Click += new System.EventHandler(this.button_ViewSkyDirect_Click);
      // 
      // numericUpDown_CPIndex
      // 
      this.numericUpDown_CPIndex.Location = new System.Drawing.Point(372, 72);
      this.numericUpDown_CPIndex.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
      this.numericUpDown_CPIndex.Name = "numericUpDown_CPIndex";
      this.numericUpDown_CPIndex.Size = new System.Drawing.Size(96, 20);
      this.numericUpDown_CPIndex.TabIndex = 11;
      this.numericUpDown_CPIndex.ValueChanged += new System.EventHandler(this.numericUpDown_CPIndex_ValueChanged);
      // 
      // button_ViewShadingMask
      // 
      this.button_ViewShadingMask.Location = new System.Drawing.Point(370, 249);
      this.button_ViewShadingMask.Name = "button_ViewShadingMask";
      this.button_ViewShadingMask.Size = new System.Drawing.Size(96, 23);
      this.button_ViewShadingMask.TabIndex = 10;
      this.button_ViewShadingMask.Text = "View Shading\r\n";
      this.button_ViewShadingMask.UseVisualStyleBackColor = true;
      this.button_ViewShadingMask.Click += new System.EventHandler(this.button_ViewShadingMask_Click);
      // 
      // debugCtrl_SkyDome
      // 
      this.debugCtrl_SkyDome.Dock = System.Windows.Forms.DockStyle.Left;
      this.debugCtrl_SkyDome.Location = new System.Drawing.Point(0, 0);
      this.debugCtrl_SkyDome.Name = "debugCtrl_SkyDome";
      this.debugCtrl_SkyDome.Size = new System.Drawing.Size(337, 337);
      this.debugCtrl_SkyDome.TabIndex = 9;
      // 
      // label_CPLocn
      // 
      this.label_CPLocn.AutoSize = true;
      this.label_CPLocn.Location = new System.Drawing.Point(373, 98);
      this.label_CPLocn.Name = "label_CPLocn";
      this.label_CPLocn.Size = new System.Drawing.Size(91, 13);
      this.label_CPLocn.TabIndex = 15;
      this.label_CPLocn.Text = "Surface Point loc:";
      this.label_CPLocn.Visible = false;
      // 
      // label_CPLocnXYZ
      // 
      this.label_CPLocnXYZ.AutoSize = true;
      this.label_CPLocnXYZ.Location = new System.Drawing.Point(383, 116);
      this.label_CPLocnXYZ.Name = "label_CPLocnXYZ";
      this.label_CPLocnXYZ.Size = new System.Drawing.Size(70, 13);
      this.label_CPLocnXYZ.TabIndex = 16;
      this.label_CPLocnXYZ.Text = "(0.0, 0.0, 0.0)";
      this.label_CPLocnXYZ.Visible = false;
      // 
      // Form_Debug
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(487, 344);
      this.Controls.Add(this.label_CPLocnXYZ);
      this.Controls.Add(this.label_CPLocn);
      this.Controls.Add(this.label_CPIndex);
      this.Controls.Add(this.button_ViewSkyDiffuse);
      this.Controls.Add(this.button_ViewSkyDirect);
      this.Controls.Add(this.numericUpDown_CPIndex);
      this.Controls.Add(this.button_ViewShadingMask);
      this.Controls.Add(this.debugCtrl_SkyDome);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "Form_Debug";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Alpha Stereographic Visualization";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_Debug_FormClosing);
      ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_CPIndex)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion
    private System.Windows.Forms.Label label_CPIndex;
    private System.Windows.Forms.Button button_ViewSkyDiffuse;
    private System.Windows.Forms.Button button_ViewSkyDirect;
    private System.Windows.Forms.NumericUpDown numericUpDown_CPIndex;
    private System.Windows.Forms.Button button_ViewShadingMask;
    private SkyDomeDebugCtrl debugCtrl_SkyDome;
    private System.Windows.Forms.Label label_CPLocn;
    private System.Windows.Forms.Label label_CPLocnXYZ;
  }
}
