using System;
using System.Text;
using System.Diagnostics;

namespace Galvira.FinTS.Admin
{
	/// <summary>
	/// A custom trace listener that catches the general .NET trace output
	/// and provides methods to control and inspect that output.
	/// It can most usefully be made the only trace listener, so all output
	/// from the Trace class goes here.
	/// </summary>
	public class FinAdminTraceListener : TraceListener
	{
		public const string FINADMINTRACELISTENER_NAME = "FinAdminTraceListener";

		#region Construction

		/// <summary>
		/// Install a FinAdminTraceListener to the global System.Diagnostics.Trace class,
		/// so all trace output is caught by that listener's buffer.
		/// </summary>
		public static FinAdminTraceListener Install()
		{
			// Added next to any listeners already present. Others, such as the default listener,
			// stay installed.
			FinAdminTraceListener aInst = new FinAdminTraceListener(null);
			Trace.Listeners.Add(aInst);
			return aInst;
		}

		/// <summary>
		/// Create a custom trace listener that collects all text from Trace.Write to an
		/// internal memory buffer. The content of the buffer can be retrieved with "TraceString".
		/// </summary>
		/// <param name="sb">
		/// <para>If an existing StringBuilder is given, trace output will be appended to that string.</para>
		/// <para>If null is given, a new StringBuilder will be created.</para>
		/// </param>
		public FinAdminTraceListener(StringBuilder sb) 
		{
			// A builder passed in is shared: the caller sees the appended output, and Clear
			// empties it for both sides.
			if (sb == null)
				this.m_sb = new StringBuilder();
			else
				this.m_sb = sb;
			this.Name = FINADMINTRACELISTENER_NAME;

		}

		#endregion
		#region Public properties and methods

		/// <summary>
		/// Access the current trace output.
		/// </summary>
		public string TraceString
		{
			get
			{
				// Flushes all trace listeners before the buffer is read.
				Trace.Flush();
				return m_sb.ToString();
			}
		}

		/// <summary>
		/// Clear the current trace output.
		/// </summary>
		public void Clear()
		{
			m_sb.Length = 0;
		}
		#endregion
		#region base class (TraceListener) overrides

		/// <summary>
		/// Write text to the memory buffer. 
		/// </summary>
		/// <param name="sMessage">The text message to write.</param>
		public override void Write(string sMessage)
		{
			// Indentation is written only at the start of a line, as tracked by the base class.
			if (this.NeedIndent)
				this.WriteIndent();
			m_sb.Append(sMessage);
		}

		/// <summary>
		/// Write a line of text to the memory buffer. This adds a newline sequence to the
		/// output stream, regardless of the active line termination style.
		/// </summary>
		/// <param name="sMessage">The text message to write.</param>
		public override void WriteLine(string sMessage)
		{
			if (this.NeedIndent)
				this.WriteIndent();
			m_sb.Append(sMessage);
			// Always Environment.NewLine, whatever line style the trace settings use.
			m_sb.Append(Environment.NewLine);
		}

		/// <summary>
		/// Uninstall the current FinAdminTraceListener instance before it is disposed
		/// so all trace output no longer goes to this listener.
		/// </summary>
		public void Remove()
		{
			Trace.Flush();
			// Flushed before removal. The buffer stays readable through TraceString afterwards.
			Trace.Listeners.Remove(this);
		}

		#endregion base class (TraceListener) overrides

		private StringBuilder m_sb;
	}
}
