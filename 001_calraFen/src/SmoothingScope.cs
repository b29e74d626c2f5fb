/*
 * Switches a Graphics object to anti-aliased drawing inside a using block and restores its
 * previous smoothing mode on Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

public sealed class SmoothingScope : IDisposable
{
  private Graphics m_g;
  private SmoothingMode m_smModePrev;

  public SmoothingScope(Graphics _g)
  {
    m_g = _g;
    m_smModePrev = m_g.SmoothingMode;
    m_g.SmoothingMode = SmoothingMode.AntiAlias;
  }

  public void Dispose()
  {
    m_g.SmoothingMode = m_smModePrev;
  }
}
