/*
 * Wraps the native certgate.dll smart card API for managed callers. CertgateDll holds the raw
 * P/Invoke entry points, and the Certgate class turns each into a method that asserts
 * unmanaged-code permission, calls the DLL with fixed-size buffers and raises a CertgateException
 * for failing result codes. Successful opens are counted per instance, so the native close runs
 * only when the last Open is matched by Close, or on Dispose or finalization. Library version data
 * is fetched lazily by whichever version property is read first. The enums carry the numeric tags,
 * filters and result codes exchanged with the DLL, and the exception turns a result code back into
 * text through the same DLL.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace TALVORIX.Certgate {

	/*section DLL-layer*/
	//////////////////////////////////
	// DLL-layer
	//////////////////////////////////
	internal class CertgateDll{
		
		/// <summary>
		/// The wrappers treat a returned 0 as success. Where a ref uint length is passed, it
		/// carries the buffer capacity in and the count actually written out.
		/// </summary>
		[DllImport("certgate.dll")]
		public static extern int certgate_GetLibraryVersion(ref CertgateVersionData versionstruct);
		[DllImport("certgate.dll")]
		public static extern int certgate_GetReturncodeText(int returncode, byte[] buffer, ref uint length);
		[DllImport("certgate.dll")]
		public static extern int certgate_SetParameterL(uint parameterID, int value);
		[DllImport("certgate.dll")]
		public static extern int certgate_SetParameterS(uint parameterID, byte[] buffer, ref uint length);
		[DllImport("certgate.dll")]
		public static extern int  certgate_GetParameterL(uint parameterID, ref int value);
		[DllImport("certgate.dll")]
		public static extern int certgate_GetParameterS(uint parameterID, byte[] buffer, ref uint length);
		[DllImport("certgate.dll")]
		public static extern int certgate_EnumerateCards(uint[] cardIDbuffer, ref uint numEntries);
		[DllImport("certgate.dll")]
		public static extern int certgate_Open(uint cardID);
		[DllImport("certgate.dll")]
		public static extern int certgate_Close();
		[DllImport("certgate.dll")]
		public static extern int certgate_Find(uint first, uint second, uint[] buffer, ref uint numEntries);
		[DllImport("certgate.dll")]
		public static extern int certgate_Associate(uint tag1, uint tag2, uint att);
		[DllImport("certgate.dll")]
		public static extern int certgate_Create(ref uint obj, uint parameter);
		[DllImport("certgate.dll")]
		public static extern int certgate_Write(uint objID, byte[] input, ref uint numBytes);
		[DllImport("certgate.dll")]
		public static extern int certgate_Read(uint objID, byte[] buffer, ref uint numBytes);
		[DllImport("certgate.dll")]
		public static extern int certgate_Delete(uint objID, byte[] extra);
		[DllImport("certgate.dll")]
		public static extern int certgate_Encrypt(uint objID, byte[] input, uint inputSize, byte[] output, ref uint outputSize);
		[DllImport("certgate.dll")]
		public static extern int certgate_Decrypt(uint objID, byte[] input, uint inputSize, byte[] output, ref uint outputSize);
		[DllImport("certgate.dll")]
		public static extern int certgate_Sign(uint objID, byte[] input, uint inputSize, byte[] output, ref uint outputSize);
		/// <summary>
		/// There is no output buffer, so the returned code alone carries the outcome, which Verify
		/// maps onto CertgateResult.
		/// </summary>
		[DllImport("certgate.dll")]
		public static extern int certgate_Verify(uint objID, byte[] input, uint inputSize);
		[DllImport("certgate.dll")]
		public static extern int certgate_WaitForStatusChange(uint dwTimeout);
	}
	/*end_section DLL-layer*/

	/* section C#-layer */
	//////////////////////////////////
	// C#-Layer
	//////////////////////////////////
	/// <summary>
	/// C#-Access to Certgate-API
	/// </summary>
	public class Certgate : IDisposable{
		/*section DLL-Constants*/
		public const int USERPINMINLENGTH = 4;
		public const int USERPINMAXLENGTH = 8;
		public const int ADMINPINMINLENGTH = 4;
		public const int ADMINPINMAXLENGTH = 8;
		/*end_section DLL-Constants*/

		/*section PrivateMembers*/
		private System.Version m_aVersion;
		/// <summary>
		/// Release and comment text are cached from the same native version query as m_aVersion;
		/// null means not fetched yet.
		/// </summary>
		private string m_sRelease;
		private string m_sComment;
		/// <summary>
		/// Counts successful Open calls not yet matched by Close. The native close runs when this
		/// drops back to zero, and Dispose uses it to decide whether a close is still owed.
		/// </summary>
		private int m_nOpenCount;
		/*end_section PrivateMembers*/

		/*section importLibrery*/
		//load a dll-library (windows-api)
		[DllImport("kernel32.dll")]
		private extern static IntPtr LoadLibrary(string lpLibFileName);

		//free a dll-library (windows-api)
		[DllImport("kernel32.dll")]
		private extern static Boolean FreeLibrary(IntPtr hModule);
		/*end_section importLibrery*/

		/*section helpfunctions*/
		// Encodes a PIN-string for the CertgateAPI

		public static byte[] EncodePin(string sPIN) {
			System.Text.Encoding aEncoding;

			// A null PIN fails here, before any permission assert or native call is made.
			if (sPIN == null) throw new System.ArgumentNullException();

			// Code page 1252 is single-byte, so the byte count passed to the DLL equals the string
			// length. Characters it cannot map are substituted by the encoder's fallback rather
			// than raising.
			aEncoding = System.Text.Encoding.GetEncoding(1252);
			return (aEncoding.GetBytes(sPIN));

		}
		/*end_section helpfunctions*/

		/*section stateCheck-functin*/
		// Checks the presence of the underlying middleware-dll
		public static bool Available {
			get {
				IntPtr hMwDll;

				//get a handle for the middleware-dll
				hMwDll = LoadLibrary("certgate.dll");
				if (hMwDll != IntPtr.Zero) {
					// ok found and loaded
					// .. free the library
					FreeLibrary(hMwDll);
					return true;
				}
				else {
					return false;
				}
			}
		}
		/*end_section stateCheck-functin*/

		/*section Constructor/Destructor*/
		// implementation of the class Certgate-Access
		public Certgate() {
			// Init some members
			m_aVersion = null;
			m_sRelease = null;
			m_sComment = null;
			m_nOpenCount = 0;
		}

		/// <summary>
		/// On the finalizer path, any outstanding opens still get one native close.
		/// </summary>
		~Certgate() {
			_Dispose(false);
		}
		/*end_section Constructor/Destructor*/

		/*section IDisposableImplementation*/
		public void Dispose() {
			_Dispose(true);
			// After an explicit Dispose the finalizer is skipped, because the close has been
			// issued and the count reset.
			System.GC.SuppressFinalize(this);
		}


		private void _Dispose(bool fDisposing) {
			try {
				// All outstanding opens collapse into a single native close. Any exception from it
				// is swallowed, so Dispose and the finalizer don't throw.
				if (m_nOpenCount > 0) {
					//close opened libary
					_Close();
					m_nOpenCount = 0;
				}
			}
			catch {
				// nothing
			}
		}
		/*end_section IDisposableImplementation*/

		/*section properties*/
		public System.Version LibraryVersion {
			get {
				// The first read of any of the three version properties fills all three fields, so
				// later reads skip the DLL. A failing query throws CertgateException out of the
				// getter.
				if (m_aVersion == null) _GetLibraryVersion();
				return (m_aVersion);
			}
		}

		public string LibraryRelease {
			get {
				if (m_sRelease == null) _GetLibraryVersion();
				return (m_sRelease);
			}
		}

		public string LibraryComment {
			get {
				if (m_sComment == null) _GetLibraryVersion();
				return (m_sComment);
			}
		}
		/*end_section properties*/

		/*Section Certgate-API*/
		public int[] EnumerateCards() {
			// At most 16 card IDs are fetched. numEntries goes in as the capacity and comes back
			// as the number of IDs the DLL wrote.
			uint[] cardIDbuffer = new uint[16];
			uint numEntries = 16;
			int retcode;
			int[] erg;
			int i;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			// The assert lets the P/Invoke call proceed under Code Access Security even when
			// callers further up the stack lack unmanaged-code permission. The same pattern
			// precedes every native call below.
			anUnmanagedAllowed.Assert();

			// call certgate dll
			retcode = CertgateDll.certgate_EnumerateCards(cardIDbuffer, ref numEntries);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//Convert certgates uint[] to int[]
			erg = new int[numEntries];
			// Each ID is reinterpreted from uint to int, so a value above int.MaxValue comes out
			// negative. Open casts it back to the same bits.
			for (i = 0; i < numEntries; i++) erg[i] = (int)cardIDbuffer[i];

			return (erg);
		}

		public void Open(int nCardID) {

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Open((uint)nCardID);
			// Throwing here happens before the count is raised, so a failed Open leaves nothing
			// for Close or Dispose to undo.
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//OK now count open calls
			m_nOpenCount++;

		}

		public void Close() {
			// Extra Close calls are ignored. With two Opens, the first Close only lowers the count
			// to 1, and the second issues the native close.
			if (m_nOpenCount == 0) return;
			m_nOpenCount--;
			if (m_nOpenCount == 0) _Close();
		}

		/// <summary>
		/// Returns the IDs of objects matching a tag and filter, up to 16. Both enum values go to
		/// the DLL as their raw bit patterns.
		/// </summary>
		public int[] Find(CertgateTag nTag, CertgateFilter nFilter) {
			uint[] tagbuffer = new uint[16];
			uint numEntries = 16;
			int retcode;
			int[] erg;
			int i;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			// call certgate dll
			retcode = CertgateDll.certgate_Find((uint)nTag, (uint)nFilter, tagbuffer, ref numEntries);

			//handle "not available" as 0 entries
			if (retcode == (int)CertgateResult.CERTGATE_NOT_AVAILABLE){
				numEntries = 0;
			}
			else {
				if (retcode != 0) throw new CertgateException((CertgateResult)retcode);
			}

			//Convert certgates uint[] to int[]
			erg = new int[numEntries];
			for (i = 0; i < numEntries; i++) erg[i] = (int)tagbuffer[i];

			return (erg);


		}

		public void Create(CertgateTag nObjectID, int nKeyLength) {
			uint nxObjectID = (uint)nObjectID;  //VB uses 32 bit signed integers so to avoid wrong datatypes if the constant is > signed 32bit => conversion in C#
			// The int is reinterpreted as uint, so a negative key length reaches the DLL as a
			// large unsigned number.
			uint nxKeyLength = (uint)nKeyLength; 

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Create(ref nxObjectID, nxKeyLength);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

		}

		public void Write(CertgateTag nObjectID, byte[] vbInput) {
			// The full array length is sent as the byte count. A null input throws
			// NullReferenceException here, before any native call.
			uint nLen = (uint)vbInput.Length;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Write((uint)nObjectID, vbInput, ref nLen);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);
		}

		public byte[] Read(CertgateTag nObjectID) {
			// At most 4096 bytes come back from one read. nLen carries that capacity in and the
			// actual object size out.
			byte[] tabuf = new byte[4096];
			uint nLen = (uint)tabuf.Length;
			byte[] erg;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Read((uint)nObjectID, tabuf, ref nLen);

			//object not available => no data
			if (retcode == (int)CertgateResult.CERTGATE_NOT_AVAILABLE) return (null);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);


			//copy bufferarray to exact size
			erg = new byte[nLen];
			System.Buffer.BlockCopy(tabuf, 0, erg, 0, (int)nLen);
			return (erg);

		}

		public void Delete(CertgateTag nObjectID) {

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Delete((uint)nObjectID, null);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);
		}

		public CertgateResult Verify(CertgateTag nObjectID, string sPIN) {
			// EncodePin throws ArgumentNullException for a null PIN before any card access.
			byte[] pincod = EncodePin(sPIN);

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Verify((uint)nObjectID, pincod, (uint)pincod.Length);

			//some returncodes are "normal errors" which do not throw an exception
			switch (retcode) {
				case (int)CertgateResult.CERTGATE_CARD_LOCKED:
				case (int)CertgateResult.CERTGATE_CARD_PERMANENTLY_LOCKED:
				case (int)CertgateResult.CERTGATE_CHV_INVALID:
					break;
				default:
					// Codes not above 15 come back as the result: 0 is CERTGATE_OK and 1 to 15 are
					// the remaining-attempt codes. Any other code above 15 throws. For example, 3
					// returns CERTGATE_CHV_3_ATTEMPTS_LEFT, 53 returns CERTGATE_CHV_INVALID, and
					// 24 throws.
					if (retcode > 15) throw new CertgateException((CertgateResult)retcode);
					break;
			}

			return ((CertgateResult)retcode);
		}

		public byte[] Encrypt(CertgateTag nObjectID, byte[] vbInput) {
			// Output is capped at 256 bytes. nLen is set to that capacity before the call and
			// holds the produced length after it, which sizes the returned copy.
			byte[] tabuf = new byte[256];
			uint nLen = (uint)tabuf.Length;
			byte[] erg;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			// A null vbInput throws NullReferenceException at the Length read, before the DLL is
			// called.
			int retcode = CertgateDll.certgate_Encrypt((uint)nObjectID, vbInput, (uint)vbInput.Length, tabuf, ref nLen);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//copy bufferarray to exact size
			erg = new byte[nLen];
			System.Buffer.BlockCopy(tabuf, 0, erg, 0, (int)nLen);
			return (erg);


		}

		public byte[] Decrypt(CertgateTag nObjectID, byte[] vbInput) {
			// This has the same 256-byte output limit and exact-size copy as Encrypt.
			byte[] tabuf = new byte[256];
			uint nLen = (uint)tabuf.Length;
			byte[] erg;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Decrypt((uint)nObjectID, vbInput, (uint)vbInput.Length, tabuf, ref nLen);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//copy bufferarray to exact size
			erg = new byte[nLen];
			System.Buffer.BlockCopy(tabuf, 0, erg, 0, (int)nLen);
			return (erg);


		}

		public byte[] Sign(CertgateTag nObjectID, byte[] vbInput) {
			// This has the same 256-byte output limit and exact-size copy as Encrypt.
			byte[] tabuf = new byte[256];
			uint nLen = (uint)tabuf.Length;
			byte[] erg;

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_Sign((uint)nObjectID, vbInput, (uint)vbInput.Length, tabuf, ref nLen);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//copy bufferarray to exact size
			erg = new byte[nLen];
			System.Buffer.BlockCopy(tabuf, 0, erg, 0, (int)nLen);
			return (erg);
		}


		public bool WaitForStatusChange(int nTimeout) {

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			// The int timeout is reinterpreted as uint, so -1 reaches the DLL as 0xFFFFFFFF.
			int retcode = CertgateDll.certgate_WaitForStatusChange((uint)nTimeout);

			switch (retcode) {
				case (int)CertgateResult.CERTGATE_OK:
				case (int)CertgateResult.CERTGATE_TIMEOUT:
					// Returns true for CERTGATE_OK and false for CERTGATE_TIMEOUT; every other
					// code throws.
					return (retcode == (int)CertgateResult.CERTGATE_OK);
				default:
					throw new CertgateException((CertgateResult)retcode);
			}
		}

		private void _GetLibraryVersion() {
			// Passed by reference, so the DLL fills this instance in place.
			CertgateVersionData aVerCode = new CertgateVersionData();

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			int retcode = CertgateDll.certgate_GetLibraryVersion(ref aVerCode);
			if (retcode != 0) throw new CertgateException((CertgateResult)retcode);

			//convert version dword to System.Version
			m_aVersion = new System.Version((int)(aVerCode.dwVersion >> 16) & 0xFF, (int)(aVerCode.dwVersion >> 8) & 0xFF, (int)(aVerCode.dwVersion & 0xFF));
			m_sRelease = aVerCode.szRelease;
			m_sComment = aVerCode.szText;
		}

		private void _Close() {

			//..allow calls to unmanaged dll 
			SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
			anUnmanagedAllowed.Assert();

			// The native return code is ignored, so Close and Dispose never raise an error from
			// this call.
			CertgateDll.certgate_Close();
		}
		/*end_Section*/
	}

	/*section Exception*/
	//////////////////////////////////
	// exceptionhandling
	//////////////////////////////////
	/// <summary>
	/// Exception for certgate
	/// </summary>
	public class CertgateException : System.ApplicationException {

		//member
		private CertgateResult m_nResult;

		//some properties
		public CertgateResult Result {
			get { return (m_nResult); }
		}

		/// <summary>
		/// Each read of Message asks the DLL for the text anew. The text is used only when the call
		/// returns 0 and reports a length from 1 up to the 1024-byte buffer size; otherwise the
		/// base message is returned.
		/// </summary>
		public override string Message {
			get {
				string erg;

				try {
					/*section  exceptionmessage*/
					byte[] tabuf = new byte[1024];
					uint nLen = (uint)tabuf.Length;

					//..allow calls to unmanaged dll 
					SecurityPermission anUnmanagedAllowed = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
					anUnmanagedAllowed.Assert();


					int retcode = CertgateDll.certgate_GetReturncodeText((int)m_nResult, tabuf, ref nLen);
					if ((retcode == 0) && (nLen > 0) && (nLen <= tabuf.Length)) {
						System.Text.Encoding aEncoding = System.Text.Encoding.GetEncoding(1252);
						// Decoded with the same code page 1252 used for PINs. NUL characters at
						// either end are trimmed, so a terminator counted in nLen is dropped.
						erg = aEncoding.GetString(tabuf, 0, (int)nLen).Trim(new char[] { '\0' });
					}
					else {
						erg = base.Message;
					}
					/*end_section exceptionmessage*/
				}
				catch {
					// Any failure, including a DLL that cannot be loaded, falls back to the base
					// message, so reading Message never throws from here.
					return (base.Message);
				}

				return (erg);
			}
		}


		//constructor for the exception ... save passed result
		public CertgateException(CertgateResult nResult) {
			// Only the code is stored; Message resolves it to text lazily.
			this.m_nResult = nResult;
		}

	}
	/*end_section Exception*/

	/*section Parameter*/
	//////////////////////////////
	// parameter
	//////////////////////////////
	public enum CertgateParameter : int {
		CGP_SIGNATURE_DATA_MAXSIZE = 0x1E00000C,
	}/*end_section Parameter*/

	/*section SearchFilter*/
	//////////////////////////////
	// searchfilter
	//////////////////////////////
	[Flags]
	public enum CertgateFilter : int {
		/// <summary>
		/// Marked Flags, so values combine by OR; for example, CGF_WITH | CGF_CERTIFICATE gives
		/// 0x1F004010. The type bits sit in the low byte under the shared 0x1F000000 prefix.
		/// </summary>
		CGF_NONE = 0x0000,
		CGF_FILTER = 0x1F000000,
		CGF_WITH = 0x1F004000,
		CGF_NOT_WITH = 0x1F00C000,
		CGF_CERTIFICATE = 0x1F000010,
		CGF_SLOTNAME = 0x1F000020,
		CGF_PUBLIC_KEY = 0x1F000040,
		CGF_PRIVATE_KEY = 0x1F000080,
	}/*end_section SearchFilter*/

	/*section ReturnCodes*/
	//////////////////////////////
	// returncodes
	//////////////////////////////
	public enum CertgateResult : int {
		/// <summary>
		/// Verify relies on the split at 15. Codes up to 15 are returned as non-failures, and codes
		/// above it are errors unless Verify lists them. The numbering has gaps, such as 35 to 47.
		/// </summary>
		CERTGATE_OK = 0,
		CERTGATE_CHV_1_ATTEMPT_LEFT = 1,
		CERTGATE_CHV_2_ATTEMPTS_LEFT = 2,
		CERTGATE_CHV_3_ATTEMPTS_LEFT = 3,
		CERTGATE_CHV_4_ATTEMPTS_LEFT = 4,
		CERTGATE_CHV_5_ATTEMPTS_LEFT = 5,
		CERTGATE_CHV_6_ATTEMPTS_LEFT = 6,
		CERTGATE_CHV_7_ATTEMPTS_LEFT = 7,
		CERTGATE_CHV_8_ATTEMPTS_LEFT = 8,
		CERTGATE_CHV_9_ATTEMPTS_LEFT = 9,
		CERTGATE_CHV_10_ATTEMPTS_LEFT = 10,
		CERTGATE_CHV_11_ATTEMPTS_LEFT = 11,
		CERTGATE_CHV_12_ATTEMPTS_LEFT = 12,
		CERTGATE_CHV_13_ATTEMPTS_LEFT = 13,
		CERTGATE_CHV_14_ATTEMPTS_LEFT = 14,
		CERTGATE_CHV_MANY_ATTEMPTS_LEFT = 15,
		CERTGATE_CARD_LOCKED = 16,
		CERTGATE_CARD_NOT_CERTGATE = 17,
		CERTGATE_CARD_VERSION = 18,
		CERTGATE_CARD_PERMANENTLY_LOCKED = 19,
		CERTGATE_NOT_AVAILABLE = 20,
		CERTGATE_NULLPOINTER = 21,
		CERTGATE_INVALID_PARAMETER = 22,
		CERTGATE_INVALID_STATE = 23,
		CERTGATE_IO_CARD_ACCESS_ERROR = 24,
		CERTGATE_IO_NO_READERS_FOUND = 25,
		CERTGATE_IO_LIST_READERS_ERROR = 26,
		CERTGATE_IO_MEMORY_ERROR = 27,
		CERTGATE_IO_NO_CERTGATE_CARDS = 28,
		CERTGATE_IO_INTERFACE_ERROR = 29,
		CERTGATE_IO_READER_ERROR = 30,
		CERTGATE_IO_READER_NOT_READY = 31,
		CERTGATE_IO_PROTOCOL_ERROR = 32,
		CERTGATE_IO_COMMUNICATION_ERROR = 33,
		CERTGATE_IO_CARD_OCCUPIED = 34,
		CERTGATE_CARD_NOT_PERSONALIZED = 48,
		CERTGATE_CARD_REMOVED = 49,
		CERTGATE_CHV_REQUIRED = 50,
		CERTGATE_INVALID_ID = 51,
		CERTGATE_BUFFERSIZE = 52,
		CERTGATE_CHV_INVALID = 53,
		CERTGATE_SC_GENERAL = 55,
		CERTGATE_MEMORY_ERROR = 56,
		CERTGATE_TIMEOUT = 57,
		CERTGATE_CARD_INTERNAL_ERROR = 60,
		CERTGATE_FILTER_CRITERIA = 61,
		CERTGATE_CARD_EXCLUSIVELY_LOCKED = 100,
	}/*end_Section ReturnCodes*/

	/*section Tags*/
	//////////////////////////////
	// tags
	//////////////////////////////
	[Flags]
	public enum CertgateTag : int {
		/// <summary>
		/// The top nibble holds the class, and specific tags add low bits to it. For example,
		/// CGT_CARDSERIAL 0x20000002 is CGT_CLASS_CARD with 2 in the low bits. The object methods
		/// pass these bit patterns straight to the DLL as uint.
		/// </summary>
		CGT_CLASS_CHV = 0x00000000,
		CGT_CLASS_SPECIAL = 0x10000000,
		CGT_CLASS_CARD = 0x20000000,
		CGT_CLASS_APPLICATION = 0x30000000,
		CGT_CLASS_CERTIFICATE = 0x40000000,
		CGT_CLASS_SLOT_NAME = 0x50000000,
		CGT_CLASS_PUBLIC_KEY = 0x60000000,
		CGT_CLASS_PRIVATE_KEY = 0x70000000,
		CGT_RANDOM = 0x10000002,
		CGT_CARDSTATE = 0x10000001,
		CGT_CARDVERSION = 0x20000001,
		CGT_CARDSERIAL = 0x20000002,
		CGT_CHV_USER = 0x00000001,
		CGT_CHV_ADMIN = 0x000000FF,
	}
	/*end_section Tags*/

	/*section structure-for-getversion*/
	// structure for version-check
	internal struct CertgateVersionData {
		/// <summary>
		/// certgate_GetLibraryVersion fills this struct through a ref argument, so field order and
		/// types must match what the native side writes. The strings use default interop
		/// marshaling, since no MarshalAs is given.
		/// </summary>
		internal uint dwVersion;
		internal string szRelease;
		internal string szText;
		internal IntPtr reserved;
	}
	/*end_section structure-for-getversion*/

}
	/*end of section C#-layer */
