// Stand-in for the solar analysis engine: a cumulative sky and the shading masks of calculation
// points, holding the values they are given. Not the engine itself; it calculates nothing.
using System;

namespace Autodesk.Ecotect.EcotectServices
{
  /// <summary>Sky and mask arrays are indexed [azimuth segment, altitude segment].</summary>
  public class CumulativeSky
  {
    readonly float[,] m_direct, m_diffuse;
    public CumulativeSky(float[,] direct, float[,] diffuse) { m_direct = direct; m_diffuse = diffuse; }
    public float getDirect(int azi, int alt) => m_direct[azi, alt];
    public float getDiffuse(int azi, int alt) => m_diffuse[azi, alt];
  }

  public class ShadingMask
  {
    readonly float[,] m_exposure, m_modifier;
    public ShadingMask(float[,] exposure, float[,] modifier) { m_exposure = exposure; m_modifier = modifier; }
    public float getExposure(int azi, int alt) => m_exposure[azi, alt];
    public float getModifier(int azi, int alt) => m_modifier[azi, alt];
  }

  public class CalculationPoint
  {
    readonly ShadingMask m_mask;
    /// <param name="mask">The point's mask, or null for a point without one.</param>
    public CalculationPoint(ShadingMask mask) { m_mask = mask; }
    public bool hasShadingMask() => m_mask != null;
    public ShadingMask getShadingMask() => m_mask;
  }

  public class SolarAnalysisController : IDisposable
  {
    CumulativeSky m_sky;
    public SolarAnalysisController(CumulativeSky sky) { m_sky = sky; }
    public CumulativeSky getCumulativeSky() => m_sky;
    public void Dispose() { m_sky = null; }
  }
}
