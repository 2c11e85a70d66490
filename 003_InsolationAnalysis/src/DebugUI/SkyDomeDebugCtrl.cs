/*
 * Draws a square polar grid of 72 azimuth sectors by 18 altitude rings and shows the hovered
 * cell's value as a tooltip. Callers set cell colors and values, then invalidate. OnResize builds
 * the outlines and regions that painting and hit-testing use, so both rely on it having run.
 * m_Region tracks the hovered cell, so a pointer move repaints only the old and new cells.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace InsolationAnalysis.DebugUI
{
  public class SkyDomeDebugCtrl:Control
  {
    static readonly double PI = Math.PI;
    /// <summary>
    /// Everywhere in this control the 72-wide azimuth dimension is indexed first, as in the
    /// setters.
    /// </summary>
    static readonly int ECO_MASK_AZI_SEGMENTS = 72;
    static readonly int ECO_MASK_ALT_SEGMENTS = 18;

    /// <summary>
    /// Always refers to an entry of ShadingRegions, so the reference comparisons in OnMouseMove
    /// identify the cell.
    /// </summary>
    Region m_Region;
    Color[,] ShadingColors = new Color[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    float[,] ShadingValues = new float[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    Brush[,] ShadingBrushes = new Brush[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    GraphicsPath[,] ShadingPaths = new GraphicsPath[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    Region[,] ShadingRegions = new Region[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    /// <summary>
    /// Set for at most one cell by the mouse hit test; OnPaint outlines that cell in white.
    /// </summary>
    bool[,] HighLightBorder = new bool[ECO_MASK_AZI_SEGMENTS, ECO_MASK_ALT_SEGMENTS];
    ToolTip m_ToolTip = new ToolTip();

    /// <summary>
    /// Gives every cell a random color (channels 0 to 254, since Next(255) excludes 255) and a
    /// brush, so SetSegmentColor always has a brush to dispose.
    /// </summary>
    public SkyDomeDebugCtrl()
    {
      Random rand = new Random();
      for (int i = 0; i < ECO_MASK_AZI_SEGMENTS; ++i)
      {
        for (int j = 0; j < ECO_MASK_ALT_SEGMENTS; ++j)
        {
          ShadingColors[i, j] = Color.FromArgb(rand.Next(255), rand.Next(255), rand.Next(255));
          ShadingBrushes[i, j] = new SolidBrush(ShadingColors[i, j]);
        }
      }
    }

    /// <summary>
    /// Disposes the old brush before replacing it. Nothing is repainted here, so the caller must
    /// invalidate afterwards.
    /// </summary>
    public void SetSegmentColor(int azi, int alt, Color color)
    {
      ShadingColors[azi, alt] = color;

      ShadingBrushes[azi, alt].Dispose();
      ShadingBrushes[azi, alt] = new SolidBrush(ShadingColors[azi, alt]);
    }

    public void SetSegmentValue(int azi, int alt, float value)
    {
      ShadingValues[azi, alt] = value;
    }

    /// <summary>
    /// Places north at the top and east on the right. Each cell's white outline is drawn after its
    /// fill so the fill cannot cover it. The center dot uses Width/2 for both axes, which relies on
    /// the control staying square.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      using (Font font = new Font("Arial", 6, FontStyle.Regular))
      {
        e.Graphics.DrawString("N", font, Brushes.Black, Width / 2 - 5, 0);
        e.Graphics.DrawString("S", font, Brushes.Black, Width / 2 - 5, Height - 10);
        e.Graphics.DrawString("W", font, Brushes.Black, 0, Height / 2 - 5);
        e.Graphics.DrawString("E", font, Brushes.Black, Width - 10, Height / 2 - 5);
      }

      for (int i = 0; i < ECO_MASK_AZI_SEGMENTS; ++i)
      {
        for (int j = 0; j < ECO_MASK_ALT_SEGMENTS; ++j)
        {
          e.Graphics.FillRegion(ShadingBrushes[i, j],
            ShadingRegions[i, j]);
          if (HighLightBorder[i, j])
          {
            e.Graphics.DrawPath(Pens.White, ShadingPaths[i, j]);
          }
        }
      }

      e.Graphics.FillRectangle(Brushes.Green, Width / 2 - 1, Width / 2 - 1, 2, 2);
    }

    protected override void OnResize(EventArgs e)
    {
      base.OnResize(e);
      // Forcing a square triggers another resize, and each pass rebuilds all the geometry.
      if (Height != Width)
      {
        Height = Width;
      }
      // A 20-pixel margin leaves room for the compass letters. Example: width 337 gives 317, rings
      // 317 / 36 ≈ 8.81 pixels wide, and an outer radius of 158 by integer division.
      int totalOfRegion = Width < Height ? Width : Height;
      totalOfRegion -= 20;

      int centerX = Width / 2, centerY = Width / 2;
      double innerRadius, outerRadius, anglestart, angleend;
      double ringWidth = (double)totalOfRegion / ECO_MASK_ALT_SEGMENTS / 2;
      double sectorAngle = 2 * PI / ECO_MASK_AZI_SEGMENTS;

      for (int i = 0; i < ECO_MASK_AZI_SEGMENTS; ++i)
      {
        // -π/2 points up, and angles grow clockwise because screen y points down. So sector 0
        // starts at north and sectors run through east, 5 degrees each.
        angleend = sectorAngle * i - PI / 2;
        anglestart = sectorAngle * (i + 1) - PI / 2;

        for (int j = 0; j < ECO_MASK_ALT_SEGMENTS; ++j)
        {
          // Ring 0 is the outermost ring; ring indices count inward toward the center.
          innerRadius = totalOfRegion / 2 - ringWidth * (j + 1);
          outerRadius = totalOfRegion / 2 - ringWidth * j;
          GraphicsPath shadingPath = new GraphicsPath();
          // Four straight lines join the corners, so a cell's curved edges are drawn as chords.
          shadingPath.AddLine((float)(innerRadius * Math.Cos(angleend) + centerX), (float)(innerRadius * Math.Sin(angleend) + centerY),
                              (float)(outerRadius * Math.Cos(angleend) + centerX), (float)(outerRadius * Math.Sin(angleend) + centerY));
          shadingPath.AddLine((float)(outerRadius * Math.Cos(angleend) + centerX), (float)(outerRadius * Math.Sin(angleend) + centerY),
                              (float)(outerRadius * Math.Cos(anglestart) + centerX), (float)(outerRadius * Math.Sin(anglestart) + centerY));
          shadingPath.AddLine((float)(outerRadius * Math.Cos(anglestart) + centerX), (float)(outerRadius * Math.Sin(anglestart) + centerY),
                              (float)(innerRadius * Math.Cos(anglestart) + centerX), (float)(innerRadius * Math.Sin(anglestart) + centerY));
          shadingPath.AddLine((float)(innerRadius * Math.Cos(anglestart) + centerX), (float)(innerRadius * Math.Sin(anglestart) + centerY),
                              (float)(innerRadius * Math.Cos(angleend) + centerX), (float)(innerRadius * Math.Sin(angleend) + centerY));

          ShadingPaths[i, j]?.Dispose();
          ShadingPaths[i, j] = shadingPath;

          Region oldRegion = ShadingRegions[i, j];
          ShadingRegions[i, j] = new Region(shadingPath);
          // The hovered cell moves to its rebuilt region before the old one is disposed.
          if (oldRegion != null && oldRegion == m_Region)
          {
            m_Region = ShadingRegions[i, j];
          }
          oldRegion?.Dispose();
        }
      }



    }

    /// <summary>
    /// Hit-tests every cell and clears all highlight flags except the first hit. On entering a new
    /// cell, it invalidates the union of the old and new cell bounds grown by 2 pixels, so the
    /// outline is erased and redrawn. It then paints at once and shows the tooltip 10 right and 20
    /// above the pointer. Outside all cells, it hides the tooltip and repaints the old cell. Moving
    /// within one cell changes only the flags.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);

      Region regionNew = null;
      double dValue = 0;
      using Graphics g = Graphics.FromHwnd(Handle);

      bool isFound = false;
      for (int i = 0; i < ECO_MASK_AZI_SEGMENTS; ++i)
      {
        for (int j = 0; j < ECO_MASK_ALT_SEGMENTS; ++j)
        {
          // Hit testing uses each cell's exact shape. On a shared edge the first matching index
          // wins, and only that cell is highlighted.
          if (ShadingRegions[i, j].IsVisible(e.Location) && (!isFound))
          {
            HighLightBorder[i, j] = true;
            isFound = true;
            regionNew = ShadingRegions[i, j];
            dValue = ShadingValues[i, j];
          }
          else
          {
            HighLightBorder[i, j] = false;
          }
        }
      }

      if (regionNew != null)
      {
        if (m_Region != regionNew)
        {
          if (m_Region != null)
          {
            RectangleF boundOfNewRegion = regionNew.GetBounds(g);
            RectangleF boundOfOldRegion = m_Region.GetBounds(g);
            RectangleF boundOfCombined = RectangleF.Union(boundOfNewRegion, boundOfOldRegion);
            // Adding 0.5 before truncating rounds the size to the nearest pixel.
            Rectangle boundOfCombinedRect = new Rectangle((int)boundOfCombined.X, (int)boundOfCombined.Y,
              (int)(boundOfCombined.Width + 0.5), (int)(boundOfCombined.Height + 0.5));
            boundOfCombinedRect.Inflate(2, 2);
            Invalidate(boundOfCombinedRect, false);
          }
          else
          {
            Invalidate(regionNew, false);
          }
          Update();

          m_ToolTip.Show(dValue.ToString(), this,
            e.X + 10, e.Y - 20);
          m_Region = regionNew;
        }
      }
      else
      {
        m_ToolTip.Hide(this);

        if (m_Region != null)
        {
          RectangleF boundOfOldRegion = m_Region.GetBounds(g);
          Rectangle boundOfOldRect = new Rectangle((int)boundOfOldRegion.X, (int)boundOfOldRegion.Y,
              (int)(boundOfOldRegion.Width + 0.5), (int)(boundOfOldRegion.Height + 0.5));
          boundOfOldRect.Inflate(2, 2);
          Invalidate(boundOfOldRect, false);
          Update();
          m_Region = null;
        }
      }

    }
  }

}
