using System.Diagnostics;

namespace Galvira.FinTS.Online
{
	// ======================================================================
	/// <summary>
	/// Trace listener that appends all trace output to the trace of a docket.
	/// </summary>
	internal class FinScriptTraceListener : TraceListener
	{
		/// <summary>
		/// The name under which this trace listener is registered.
		/// </summary>
		public const string FINSCRIPTTRACELISTENER_NAME = "FinScriptTraceListener";

		// ------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aDocket">The docket receiving the trace output.</param>
		public FinScriptTraceListener(IFinDocket aDocket)
		{
			m_aDocket = aDocket;
			// The fixed name lets the listener be found or removed by name in a trace listener
			// collection.
			base.Name = FINSCRIPTTRACELISTENER_NAME;
		}
		IFinDocket    m_aDocket;

		// ------------------------------------------------------------------
		/// <summary>
		/// Appends the message to the docket's trace.
		/// </summary>
		public override void Write(string sMessage)
		{
			// WriteIndent clears NeedIndent before it writes the indent through Write, so this
			// call does not recurse.
			if (NeedIndent)
				base.WriteIndent();

			m_aDocket.TraceAppend(sMessage);
		}

		// ------------------------------------------------------------------
		/// <summary>
		/// Appends the message as a line to the docket's trace.
		/// </summary>
		public override void WriteLine(string sMessage)
		{
			if (NeedIndent)
				base.WriteIndent();

			m_aDocket.TraceAppendLine(sMessage);
		}
	}
}
