/*
 * Shows one 72 by 18 sky grid on the dome control for the calculation point picked by index. The
 * grid is either that point's shading-mask exposure, or the cumulative sky's direct or diffuse
 * value scaled by the mask's modifier. The caller supplies the points and the controller that
 * gives the cumulative sky. curRslt remembers the last grid drawn, so changing the index redraws
 * the same kind of grid. Closing only hides the window.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Autodesk.Ecotect.EcotectServices;

namespace InsolationAnalysis.DebugUI
{
  public partial class Form_Debug : Form
  {
    /// <summary>
    /// Cell indices go straight to the dome control's setters, so these sizes must match its own 72
    /// by 18 arrays.
    /// </summary>
    static readonly int ECO_MASK_AZI_SEGMENTS = 72;
    static readonly int ECO_MASK_ALT_SEGMENTS = 18;

    SolarAnalysisController m_SolarAnalysisController = null;
    List<CalculationPoint> m_CalculationPoints = null;
    CumulativeSky m_CumulativeSky = null;

    /// <summary>
    /// Stays None until a view has been drawn; while it is None, an index change redraws nothing.
    /// </summary>
    MaskResult curRslt = MaskResult.None;
    private enum MaskResult
    {
      ShadingMask,
      SkyDirect, 
      SkyDiffuse,
      None,
    }

    public Form_Debug()
    {
      InitializeComponent();
    }

    /// <summary>
    /// With at least two points, moves the index to the middle one (5 points gives index 2) and
    /// draws its shading mask. With one point or none, the display is left as it was.
    /// </summary>
    public void SetCalculationPoints(List<CalculationPoint> calculationPoints)
    {
      m_CalculationPoints = calculationPoints;
      if (m_CalculationPoints != null && m_CalculationPoints.Count > 1)
      {
        numericUpDown_CPIndex.Value = m_CalculationPoints.Count / 2;
        ViewShadingMask();
      }
    }

    /// <summary>
    /// Disposes any earlier controller and caches the new one's cumulative sky, which the direct
    /// and diffuse views need before they draw.
    /// </summary>
    public void SetSolarAnalysisController(SolarAnalysisController solarAnalysisController)
    {
      if (m_SolarAnalysisController != null)
      {
        m_SolarAnalysisController.Dispose();
      }
      m_SolarAnalysisController = solarAnalysisController;
      m_CumulativeSky = m_SolarAnalysisController.getCumulativeSky();
    }

    private void button_ViewShadingMask_Click(object sender, EventArgs e)
    {
      ViewShadingMask();
    }

    private void button_ViewSkyDirect_Click(object sender, EventArgs e)
    {
      ViewSkyDirect();
    }

    private void button_ViewSkyDiffuse_Click(object sender, EventArgs e)
    {
      ViewSkyDiffuse();
    }

    /// <summary>
    /// Exposure above 0.00001 paints light blue and anything less paints gray, so near-zero
    /// exposure counts as blocked. Nothing is drawn for an out-of-range index or a point without a
    /// mask. Invalidate then Update repaints at once, because the setters do not.
    /// </summary>
    private void ViewShadingMask()
    {
      if (m_CalculationPoints == null)
        return;
      int index = (int)numericUpDown_CPIndex.Value;
      if (index >= 0 && index < m_CalculationPoints.Count && m_CalculationPoints[index].hasShadingMask())
      {
        ShadingMask shadingMask = m_CalculationPoints[index].getShadingMask();
        for (int azi = 0; azi < ECO_MASK_AZI_SEGMENTS; ++azi)
        {
          for (int alt = 0; alt < ECO_MASK_ALT_SEGMENTS; ++alt)
          {
            float fExposure = shadingMask.getExposure(azi, alt);
            debugCtrl_SkyDome.SetSegmentValue(azi, alt, fExposure);

            if (fExposure > 0.00001)
            {
              debugCtrl_SkyDome.SetSegmentColor(azi, alt, System.Drawing.Color.LightSkyBlue);
            }
            else
            {
              debugCtrl_SkyDome.SetSegmentColor(azi, alt, System.Drawing.Color.Gray);
            }
          }
        }
        curRslt = MaskResult.ShadingMask;
        debugCtrl_SkyDome.Invalidate();
        debugCtrl_SkyDome.Update();
      }
    }

    /// <summary>
    /// Makes two passes over the grid. The first finds the smallest and largest masked direct
    /// value, and the second maps each value onto a red level. Example: min 0, max 200, a cell of
    /// 50 gives 255 * 50 / 200 = 63.75, truncated to 63. It returns without drawing if the sky, the
    /// points or the mask is missing.
    /// </summary>
    private void ViewSkyDirect()
    {
      if (m_CumulativeSky == null)
        return;
      float fMinValue = float.MaxValue;
      float fMaxValue = float.MinValue;

      if (m_CalculationPoints == null)
        return;
      float fValue;
      int index = (int)numericUpDown_CPIndex.Value;
      ShadingMask shadingMask = null;
      if (index >= 0 && index < m_CalculationPoints.Count && m_CalculationPoints[index].hasShadingMask())
      {
        shadingMask = m_CalculationPoints[index].getShadingMask();
      }

      if (shadingMask == null)
        return;

      for (int azi = 0; azi < ECO_MASK_AZI_SEGMENTS; ++azi)
      {
        for (int alt = 0; alt < ECO_MASK_ALT_SEGMENTS; ++alt)
        {
          fValue = m_CumulativeSky.getDirect(azi, alt) *
            shadingMask.getModifier(azi, alt);
          if (fMaxValue < fValue)
          {
            fMaxValue = fValue;
          }
          if (fMinValue > fValue)
          {
            fMinValue = fValue;
          }
        }
      }
      // If every cell holds the same value the range is zero; widening it by 1 makes every cell
      // red 0 instead of dividing by zero.
      if (fMaxValue <= fMinValue)
        fMaxValue = fMinValue + 1.0f;

      for (int azi = 0; azi < ECO_MASK_AZI_SEGMENTS; ++azi)
      {
        for (int alt = 0; alt < ECO_MASK_ALT_SEGMENTS; ++alt)
        {
          fValue = m_CumulativeSky.getDirect(azi, alt) *
            shadingMask.getModifier(azi, alt);
          int redValue = (int)(255 * (fValue - fMinValue) / (fMaxValue - fMinValue));
          // Caps float rounding at the top end, since Color.FromArgb rejects values over 255.
          if (redValue > 255)
            redValue = 255;
          debugCtrl_SkyDome.SetSegmentColor(azi, alt, System.Drawing.Color.FromArgb(redValue, 0, 0));
          debugCtrl_SkyDome.SetSegmentValue(azi, alt, fValue);
        }
      }
      curRslt = MaskResult.SkyDirect;
      debugCtrl_SkyDome.Invalidate();
      debugCtrl_SkyDome.Update();
    }

    /// <summary>
    /// Uses the same two-pass min-max scaling as the direct view, applied to the diffuse values.
    /// </summary>
    private void ViewSkyDiffuse()
    {
      if (m_CumulativeSky == null)
        return;
      float fMinValue = float.MaxValue;
      float fMaxValue = float.MinValue;

      if (m_CalculationPoints == null)
        return;

      float fValue;
      int index = (int)numericUpDown_CPIndex.Value;
      ShadingMask shadingMask = null;
      if (index >= 0 && index < m_CalculationPoints.Count && m_CalculationPoints[index].hasShadingMask())
      {
        shadingMask = m_CalculationPoints[index].getShadingMask();
      }

      if (shadingMask == null)
        return;

      for (int azi = 0; azi < ECO_MASK_AZI_SEGMENTS; ++azi)
      {
        for (int alt = 0; alt < ECO_MASK_ALT_SEGMENTS; ++alt)
        {
          fValue = m_CumulativeSky.getDiffuse(azi, alt) *
            shadingMask.getModifier(azi, alt); ;
          if (fValue > fMaxValue)
          {
            fMaxValue = fValue;
          }
          if (fValue < fMinValue)
          {
            fMinValue = fValue;
          }
        }
      }

      if (fMaxValue <= fMinValue)
        fMaxValue = fMinValue + 1.0f;
      for (int azi = 0; azi < ECO_MASK_AZI_SEGMENTS; ++azi)
      {
        for (int alt = 0; alt < ECO_MASK_ALT_SEGMENTS; ++alt)
        {
          fValue = m_CumulativeSky.getDiffuse(azi, alt) *
            shadingMask.getModifier(azi, alt);

          int redValue = (int)(255 * (fValue - fMinValue) / (fMaxValue - fMinValue));
          if (redValue > 255)
            redValue = 255;
          debugCtrl_SkyDome.SetSegmentColor(azi, alt, System.Drawing.Color.FromArgb(redValue, 0, 0));
          debugCtrl_SkyDome.SetSegmentValue(azi, alt, fValue);
        }
      }
      curRslt = MaskResult.SkyDiffuse;
      debugCtrl_SkyDome.Invalidate();
      debugCtrl_SkyDome.Update();
    }

    /// <summary>
    /// Clamps the index into 0 to Count - 1, or to 0 when there are no points. Setting Value here
    /// raises this handler again with the clamped value. It then redraws the view curRslt names.
    /// </summary>
    private void numericUpDown_CPIndex_ValueChanged(object sender, EventArgs e)
    {
      if (m_CalculationPoints == null || m_CalculationPoints.Count == 0)
      {
        numericUpDown_CPIndex.Value = 0;
        return;
      }
      if (numericUpDown_CPIndex.Value < 0)
      {
        numericUpDown_CPIndex.Value = 0;
      }
      else if (numericUpDown_CPIndex.Value > m_CalculationPoints.Count - 1)
      {
        numericUpDown_CPIndex.Value = m_CalculationPoints.Count -1;
      }
      switch (curRslt)
      {
        case MaskResult.ShadingMask:
          button_ViewShadingMask_Click(sender, e);
          break;
        case MaskResult.SkyDirect:
          button_ViewSkyDirect_Click(sender, e);
          break;
        case MaskResult.SkyDiffuse:
          button_ViewSkyDiffuse_Click(sender, e);
          break;
      }
    }

    /// <summary>
    /// Cancelling the close keeps the stored points, controller and current view, so a later Show
    /// resumes where it left off.
    /// </summary>
    private void Form_Debug_FormClosing(object sender, FormClosingEventArgs e)
    {
      //close the dialog but don't dispose of it

      e.Cancel = true;
      this.Hide();
    }

  }
}
