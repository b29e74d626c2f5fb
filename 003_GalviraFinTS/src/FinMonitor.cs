/*
 * A single process-wide monitor hands out diagnostic text lines to whoever subscribes to
 * MonitorTraceEvent. Internal callers use Trace for a single line, or TraceMsgBuf to dump a whole
 * message buffer as several lines. Adding and removing handlers is synchronized on the monitor
 * instance. Raising the event happens under a separate private lock, so handlers are called one
 * line at a time even when several threads trace at once.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Galvira.FinTS
{
  /// <summary>
  /// Process- bzw. anwendungsweite Trace-Schnittstelle.
  /// </summary>
  public sealed class FinMonitor
  {
    /// <summary>
    /// Serialises handler invocation in Trace; created in the constructor, so it exists before any
    /// call.
    /// </summary>
    private object m_aMonitorTraceLock;
    /// <summary>
    /// Created eagerly when the type is initialised, so Singleton never returns null.
    /// </summary>
    private static FinMonitor g_aMonitor = new FinMonitor();
    private FinMonitorTraceEventHandler m_aMonitorTraceEvent;

    public event FinMonitorTraceEventHandler MonitorTraceEvent
    {
      [MethodImpl(MethodImplOptions.Synchronized)] add => m_aMonitorTraceEvent += value;
      [MethodImpl(MethodImplOptions.Synchronized)] remove => m_aMonitorTraceEvent -= value;
    }

    /// <summary>
    /// Zugriff auf den Monitor-Singleton.
    /// </summary>
    public static FinMonitor Singleton => g_aMonitor;

    private FinMonitor()
    {
      m_aMonitorTraceLock = new object();
    }

    /// <summary>
    /// The unlocked null test is a cheap early exit when nobody listens; the test is repeated
    /// inside the lock because the last handler may have been removed in between.
    /// </summary>
    internal void Trace(FinDialog aDialog, string sTraceText)
    {
      if (m_aMonitorTraceEvent != null)
      {
        lock (m_aMonitorTraceLock)
        {
          if (m_aMonitorTraceEvent == null)
            return;
          FinMonitorTraceEventArgs e = new FinMonitorTraceEventArgs(aDialog, sTraceText);
          m_aMonitorTraceEvent(this, e);
        }
      }
    }

    /// <summary>
    /// Emits a line "---- " plus the title, then the header, each segment buffer in order, and the
    /// trailer, each as its own Trace line; nothing is formatted when no handler is attached.
    /// </summary>
    internal void TraceMsgBuf(FinDialog aDialog, string sTitle, FinMessageBuffer aMsgBuf)
    {
      if (m_aMonitorTraceEvent == null)
        return;
      Trace(aDialog, "---- " + sTitle);
      Trace(aDialog, aMsgBuf.HeaderBuffer.ToString());
      foreach (FinSegmentBuffer buffer in aMsgBuf.Buffers)
        Trace(aDialog, buffer.ToString());
      Trace(aDialog, aMsgBuf.TrailerBuffer.ToString());
    }
  }

  /// <summary>
  /// Eventargumente passend zu FinMonitorTraceEventHandler.
  /// </summary>
  public class FinMonitorTraceEventArgs : EventArgs
  {
    private readonly FinDialog m_aDialog;
    private readonly string m_sTraceText;

    /// <summary>
    /// Dialog (Bank/Benutzer), zu dem diese Information gehört.
    /// </summary>
    public FinDialog Dialog => m_aDialog;

    /// <summary>
    /// Text der aufgezeichneten Informationen.
    /// </summary>
    public string TraceText => m_sTraceText;

    /// <summary>
    /// Built only inside this assembly; both values are fixed at construction and exposed
    /// read-only.
    /// </summary>
    internal FinMonitorTraceEventArgs(FinDialog aDialog, string sTraceText)
    {
      m_aDialog = aDialog;
      m_sTraceText = sTraceText;
    }
  }
}
