using System;
using System.IO;

using Xenocode.Client.Attributes;

namespace Galvira.FinTS
{
	/// <summary>
	/// Automatically create Base64 output and read Base64 input according to the
	/// PINTAN/MIM filter.
	/// </summary>

	[ RenameSymbol(false) ]
	public class FinFilterBase64 : IFinFilter
	{
		/// <summary>
		/// Constructor. This constructor takes no arguments.
		/// </summary>

		[ EntryPoint ]
		public
		FinFilterBase64()
		{
		}

		//==================================================================
		#region IFinFilter implementation
		//==================================================================

		/// <summary>
		/// Retrieve the FinTS filter function name that is registered for
		/// Base64 encoding. That is PINTAN/MIM.
		/// </summary>

		public string			FilterFunction	{get {return "MIM";} }

		/// <summary>
		/// Retrieve the FinTS filter function version this class supports.
		/// </summary>

		public int				FilterFunctionVersion	{get {return 1;} }

		/// <summary>
		/// Retrieve the size in bytes of a binary block that will be encoded.
		/// </summary>
		/// <param name="nMsgSize">Size of the binary block before filtering.</param>
		/// <returns>Size of the resulting output after filtering <c>nMsgSize</c></returns>
		/// <seealso cref="IFinFilter.FilteredOutputSize"/>

		public int
		FilteredOutputSize(int nMsgSize)
		{
			// Delegates to the output stream class, keeping the size calculation next to the
			// encoding itself.
			return FinFilterBase64OutputStream.Base64OutputSize(nMsgSize);
		}

		/// <summary>
		/// Retrieve an <see cref="FinFilterBase64OutputStream"/> that implements
		/// <see cref="Stream.Write"/> to Base64-encode the data it receives to what
		/// can then be sent to the TCP output stream.
		/// </summary>
		/// <param name="aStream">The underlying output stream. Likely just the TCP/IP output
		/// stream.</param>
		/// <returns>Base64 encoding stream.</returns>
		/// <seealso cref="IFinFilter.OutputFilter"/>

		public Stream
		OutputFilter(Stream aStream)
		{
			// Null streams are rejected here, before a filter stream is built around them.
			if( aStream == null ) {
				throw new ArgumentNullException();
			}
			// Each call returns a new encoder wrapping the given stream. The caller writes the
			// unencoded message to it.
			return new FinFilterBase64OutputStream(aStream);
		}

		/// <summary>
		/// Retrieve a <see cref="FinFilterBase64InputStream"/> that implements
		/// <see cref="Stream.Read(byte[],int,int)"/> to Base64-decode the data that
		/// the TCP/IP input filter produces.
		/// </summary>
		/// <param name="aStream">The underlying input stream. Likely just the TCP/IP input
		/// stream.</param>
		/// <returns>Base64 decoding stream.</returns>
		/// <seealso cref="IFinFilter.InputFilter"/>

		public Stream
		InputFilter(Stream aStream)
		{
			if( aStream == null ) {
				throw new ArgumentNullException();
			}
			// Each call returns a new decoder wrapping the given stream. Reads from it yield
			// decoded bytes.
			return new FinFilterBase64InputStream(aStream);
		}

		//==================================================================
		#endregion
		//==================================================================
	}
}
