using System;
using System.IO;
using System.Xml;
using Galvira.Swift;


namespace Galvira.FinTS
{
	/// <summary>
	/// Converts between XML order documents and FinSegment positions, driven by a syntax tree of
	/// seg, deg, gdg and de elements. Each call to Transmogrify(XmlElement) overwrites
	/// ChallengeParameter, so one instance serves one conversion at a time.
	/// </summary>
	public class FinTransmogrifier
	{
		private XmlElement m_xmlSyntax;
		private string m_sSegmentTag;
		private string m_sSegmentType;
		private int    m_nSegmentVersion;
		private int    m_nChallengeClass;
		private string m_sChallengeParameter;


		public XmlElement Syntax
		{
			get { return m_xmlSyntax; }
		}

		public string SegmentTag
		{
			get { return m_sSegmentTag; }
		}

		public string SegmentType
		{
			get { return m_sSegmentType; }
		}

		public int SegmentVersion
		{
			get { return m_nSegmentVersion; }
		}

		public int ChallengeClass
		{
			get { return m_nChallengeClass; }
		}

		public string ChallengeParameter
		{
			get { return m_sChallengeParameter; }
		}


		public FinTransmogrifier( XmlElement xmlSyntax )
		{
			if ( xmlSyntax == null )
			{
				throw new ArgumentNullException();
			}
			_Init( xmlSyntax );
		}

		public FinTransmogrifier( string sSyntax )
		{
			if ( sSyntax == null )
			{
				throw new ArgumentNullException();
			}
			XmlDocument xmlDoc = new XmlDocument();
			// Malformed markup throws from LoadXml here, not as a FinTransmogrifierException.
			xmlDoc.LoadXml( sSyntax );
			_Init( xmlDoc.DocumentElement );
		}

		private void _Init( XmlElement xmlSyntax )
		{
			if ( xmlSyntax.Name != "seg" )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}
			m_xmlSyntax = xmlSyntax;

			m_sSegmentTag = _GetAttr( m_xmlSyntax, "t" );
			if ( m_sSegmentTag == null || m_sSegmentTag.Length == 0 )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}

			m_sSegmentType = _GetAttr( m_xmlSyntax, "s" );
			// The segment type must have 1 to 6 characters.
			if ( m_sSegmentType == null ||
				m_sSegmentType.Length == 0 || m_sSegmentType.Length > 6 )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}

			// A missing v gives -1 and fails the range check, so the version is required and must
			// be between 1 and 999.
			m_nSegmentVersion = _GetIntAttr( m_xmlSyntax, "v", -1 );
			if ( m_nSegmentVersion <= 0 || m_nSegmentVersion > 999 )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}

			// A missing c defaults to 90. Any given value must lie in 0..99.
			m_nChallengeClass = _GetIntAttr( m_xmlSyntax, "c", 90 );
			if ( m_nChallengeClass < 0 || m_nChallengeClass > 99 )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}
		}


		public FinSegment Transmogrify( XmlElement xmlOrder )
		{
			if ( xmlOrder == null )
			{
				throw new ArgumentNullException();
			}
			// The order tag must equal the segment tag, or be the part before an underscore.
			// Example: syntax tag "x_2" accepts an order element named "x".
			if ( xmlOrder.Name != m_sSegmentTag &&
				!m_sSegmentTag.StartsWith( xmlOrder.Name + "_" ) )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.SegmentMismatch );
			}

			FinSegment aSegment = new FinSegment( m_sSegmentType, m_nSegmentVersion );
			// Cleared on every call, so after a call it holds only a value found in this order, or
			// null. If several de elements carry a nonzero p, the last one processed wins.
			m_sChallengeParameter = null;

			// Counting starts at DEG 2, GD 1, and the counters only ever grow, so DEG 1 is never
			// written or read by this class.
			int nDEG = 2;
			int nGD = 1;
			_XmlToSegment( m_xmlSyntax, xmlOrder, aSegment, ref nDEG, ref nGD );
			return aSegment;
		}

		/// <summary>
		/// If the segment holds data for none of the elements, the seg element is never attached
		/// and the returned document has no root.
		/// </summary>
		public XmlDocument Transmogrify( FinSegment aSegment )
		{
			if ( aSegment == null )
			{
				throw new ArgumentNullException();
			}
			XmlDocument xmlDoc = new XmlDocument();
			this.Transmogrify( aSegment, xmlDoc );
			return xmlDoc;
		}

		public void Transmogrify( FinSegment aSegment, XmlNode xmlParentNode )
		{
			if ( aSegment == null || xmlParentNode == null )
			{
				throw new ArgumentNullException();
			}
			// Only the segment type and version are checked. The tag plays no part in this
			// direction.
			if ( aSegment.Type != m_sSegmentType ||
				aSegment.Version != m_nSegmentVersion )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.SegmentMismatch );
			}

			int nDEG = 2;
			int nGD = 1;
			_SegmentToXml( m_xmlSyntax, xmlParentNode, aSegment, ref nDEG, ref nGD );
		}


		/*
		 * NOTE: DEG number and GD number are the element indexes for the segment.
		 * For GDG elements, GD numbers are continued from the preceding element
		 * because a segment has only one GD index!  Therefore GDGs must be used
		 * with care as they can easily cause element alignment errors.
		 */

		private void _XmlToSegment( XmlElement xmlSyntax, XmlElement xmlData,
			FinSegment aSegment, ref int nDEG, ref int nGD )
		{
			/*
			 * Copy data from the XML $xmldata into the segment object $segment
			 * using the rules defined in the element syntax $xmlsyntax.
			 * 
			 * DEG and GD counters are recursively passed and updated to keep
			 * track of exceptions.  Unfortunately this is unavoidable as the
			 * element syntax can contain gdg elements.
			 */

			if ( xmlSyntax.Name == "seg" ||
				xmlSyntax.Name == "deg" || xmlSyntax.Name == "gdg" )
			{
				/*
				 * Syntax is seg, deg or gdg which means that there are one or
				 * more child elements to go through and process.
				 */
				foreach ( XmlElement xmlSynSub in xmlSyntax )
				{
					// Every child of seg, deg or gdg needs a t attribute naming its tag in the
					// order document.
					string sSubName = _GetAttr( xmlSynSub, "t" );
					if ( sSubName == null )
					{
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.BadSyntax );
					}

					/*
					 * Subordinate element $xmlSynSub of the syntax may repeat some
					 * times, as specified by its min and max attributes.
					 * Find all in the order $xmlData that match the tag name
					 * defined in the syntax $xmlSynSub.
					 */
					XmlNodeList xmlNodeList = xmlData.GetElementsByTagName( sSubName );
					// Without m or n an element is mandatory and occurs exactly once.
					int nMin = _GetIntAttr( xmlSynSub, "m", 1 );
					int nMax = _GetIntAttr( xmlSynSub, "n", 1 );
					// The search covers all descendants of xmlData, not only direct children, so
					// same-named tags at any depth are counted and processed.
					if ( xmlNodeList.Count < nMin )
					{
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.TooFewElements, nDEG, nGD );
					}
					if ( xmlNodeList.Count > nMax )
					{
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.TooManyElements, nDEG, nGD );
					}

					foreach ( XmlElement xmlNode in xmlNodeList )
					{
						_XmlToSegment( xmlSynSub, xmlNode, aSegment, ref nDEG, ref nGD );
						// A gdg child advances the counters inside its own recursion, so only
						// other children advance them here. A direct child of seg, or of a gdg
						// directly under seg, fills a whole DEG: move to the next DEG and restart
						// at GD 1. Anywhere else it is the next GD in the same DEG.
						if ( xmlSynSub.Name != "gdg" )
						{
							if ( xmlSyntax.Name == "seg" || ( xmlSyntax.Name == "gdg" &&
								xmlSyntax.ParentNode.Name == "seg" ) )
							{
								nDEG += 1;
								nGD = 1;
							}
							else
							{
								nGD += 1;
							}
						}
					}

					/*
					 * In the case of an empty XML node the _XmlToSegment()
					 * routine would not have called nDEG or nGD because no
					 * iteration occured so we need to increment DEG/GD
					 * manually.
					 */
					if ( xmlNodeList.Count == 0 )
					{
						// With no matching data nothing recursed, so the positions are skipped
						// here. An absent gdg skips one position per child node; with 2 children
						// under seg nDEG grows by 2.
						int nSkip = ( xmlSynSub.Name == "gdg" ) ? xmlSynSub.ChildNodes.Count : 1;
						if ( xmlSyntax.Name == "seg" || ( xmlSyntax.Name == "gdg" &&
							xmlSyntax.ParentNode.Name == "seg" ) )
						{
							nDEG += nSkip;
							nGD = 1;
						}
						else
						{
							nGD += nSkip;
						}
					}
				}
			}
			else if ( xmlSyntax.Name == "de" )
			{
				/*
				 * Syntax is a data element so process the XML data.
				 * At this point, nDEG and nGD are referring to the element we
				 * are currently processing.  They are only incremented when
				 * control gets back to the outer loop above.
				 */
				string sFormat = _GetAttr( xmlSyntax, "f" );
				// With no a attribute the minimum length is 1, so empty data fails unless a="0" is
				// given. Without b the length is unbounded.
				int nMinLen    = _GetIntAttr( xmlSyntax, "a", 1 );
				int nMaxLen    = _GetIntAttr( xmlSyntax, "b", Int32.MaxValue );
				if ( sFormat == null ||
					nMinLen < 0 || nMaxLen < 0 || nMinLen > nMaxLen ) 
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.BadSyntax );
				}

				string sData;
				if ( sFormat == "xml" )
				{
					// Format xml takes the inner markup instead of the text, so child elements
					// survive.
					sData = xmlData.InnerXml;
				}
				else
				{
					sData = xmlData.InnerText;
				}

				FinDataElement deData = _TransmogrifyElement( sData, sFormat );

				if ( deData.Length < nMinLen )
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.ElementTooShort, nDEG, nGD );
				}
				if ( deData.Length > nMaxLen )
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.ElementTooLong, nDEG, nGD );
				}

				// Written at the current position. The caller advances the counters afterwards.
				aSegment[ nDEG, nGD ] = deData;

				/*
				 * If that is the challenge parameter, then also remember it
				 * for processing higher up later on.
				 */
				int nChallenge = _GetIntAttr( xmlSyntax, "p", 0 );
				if ( nChallenge != 0 )
				{
					m_sChallengeParameter = deData.StringData;
				}
			}
			else
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}
		}

		private void _SegmentToXml( XmlElement xmlSyntax, XmlNode xmlParentNode,
			FinSegment aSegment, ref int nDEG, ref int nGD )
		{
			/*
			 * Copy data from the segment object $segment into the xml document $out
			 * using the rules defined in the element syntax $syntax.
			 * 
			 * DEG and GD counters are recursively passed and updated to keep
			 * track of exceptions.  Unfortunately this is unavoidable as the
			 * element syntax can contain gdg elements.
			 * 
			 * AppendChild() is called whenever a completed element has been created
			 * to prevent inserting parent elements at the end of transmogrification
			 * before their child elements.
			 */
			string sName = _GetAttr( xmlSyntax, "t" );
			if ( sName == null )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}

			if ( xmlSyntax.Name == "seg" ||
				xmlSyntax.Name == "deg" || xmlSyntax.Name == "gdg" )
			{
				/*
				 * Syntax is seg, deg or gdg which means that there are one or
				 * more child elements to go through and process.
				 */
				XmlElement xmlNode = _CreateElement( xmlParentNode, sName );
				foreach ( XmlElement xmlSynSub in xmlSyntax )
				{
					int nMin = _GetIntAttr( xmlSynSub, "m", 1 );
					int nMax = _GetIntAttr( xmlSynSub, "n", 1 );
					for ( int n = 0; n < nMax; n++ )
					{
						/*
						 * FIX: BDT and UPD transactions decode contains extra weird data
						 * Problem is that some DEG/GDG elements have empty descendants and
						 * were causing this routine to copy a whole lineup of empty tags
						 * in the output.
						 * Fix for this is to check to see whether sub element has any real
						 * data at all within the repeating structure and return before
						 * outputting.
						 */
						int nOffset = 0;
						int nMaxOffset = 0;
						bool bElementExists = false;
						switch ( xmlSynSub.Name )
						{
							case "de" :
							{
								bElementExists = aSegment.ElementExists( nDEG, nGD );
								break;
							}
							case "deg" :
							{
								bElementExists = ( aSegment.MaxGD( nDEG ) > 0 );
								break;
							}
							case "gdg" :
							{
								// A gdg counts as present if any position it would cover holds
								// data. Under seg those are consecutive DEGs from nDEG, under deg
								// consecutive GDs from nGD. For a gdg nested in a gdg neither case
								// applies, so it always counts as absent.
								nMaxOffset = xmlSynSub.ChildNodes.Count;
								for ( nOffset = 0; nOffset < nMaxOffset; nOffset++ )
								{
									switch ( xmlSyntax.Name )
									{
										case "seg" :
											bElementExists = ( aSegment.MaxGD( nDEG + nOffset ) > 0 );
											break;
										case "deg" :
											bElementExists = aSegment.ElementExists( nDEG, nGD + nOffset );
											break;
									}
									if ( bElementExists ) break;
								} 
								break;
							}
							default :
							{
								throw new FinTransmogrifierException(
									FinTransmogrifierExceptionCode.BadSyntax );
							}
						}

						/*
						 * If recursion is aborted because there are no elements left,
						 * then this is not an error as such (e.g. when n == 2).
						 */ 
						if ( bElementExists )
						{
							_SegmentToXml( xmlSynSub, xmlNode, aSegment, ref nDEG, ref nGD );
						}
						else if ( n < nMin )
						{
							throw new FinTransmogrifierException(
								FinTransmogrifierExceptionCode.TooFewElements, nDEG, nGD );
						}

						/*
						 * Increase the DEG and GD element counters as we go along.
						 * Note that GDG elements use the same GD element counter as
						 * the rest.  A missing GDG skips all of its elements.
						 */
						if ( xmlSynSub.Name == "gdg" )
						{
							// A present gdg advanced the counters itself during recursion. An
							// absent one skips all its positions: under seg a gdg with 3 children
							// moves nDEG by 3, under deg it moves nGD by 3, and under gdg it moves
							// nothing.
							if ( !bElementExists )
							{
								switch ( xmlSyntax.Name )
								{
									case "seg" :
										nDEG += nMaxOffset;
										break;
									case "deg" :
										nGD += nMaxOffset;
										break;
								}
							} 
						}
						else
						{
							switch ( xmlSyntax.Name )
							{
								case "seg" :
									nDEG += 1;
									nGD = 1;
									break;
								case "deg" :
									nGD += 1;
									break;
								case "gdg" :
									if ( xmlSyntax.ParentNode.Name == "seg" )
									{
										nDEG += 1;
										nGD = 1;
									}
									else
									{
										nGD += 1;
									}
									break;
							}
						}

						/*
						 * If recursion is aborted because there are no elements left,
						 * then continue processing of the outer loop up-level.
						 * Note that most XML tags will be empty (only some DEs used),
						 * never try and output empty tags to the output document.
						 */ 
						if ( !bElementExists && xmlSyntax.Name != "gdg" &&
							xmlSynSub.NextSibling == null )
						{
							break;
						}
					}

					/*
					 * Insert completed element if there is valid data in it
					 */
					if ( xmlNode.HasChildNodes )
					{
						xmlParentNode.AppendChild( xmlNode );
					}
				}
			}
			else if ( xmlSyntax.Name == "de" )
			{
				/*
				 * Syntax is a data element so process the segment object data.
				 * At this point, nDEG and nGD are referring to the element we
				 * are currently processing.  They are only incremented when
				 * control gets back to the outer loop above.
				 */
				string sFormat = _GetAttr( xmlSyntax, "f" );
				int nMinLen    = _GetIntAttr( xmlSyntax, "a", 1 );
				int nMaxLen    = _GetIntAttr( xmlSyntax, "b", Int32.MaxValue );
				if ( sFormat == null ||
					nMinLen < 0 || nMaxLen < 0 || nMinLen > nMaxLen ) 
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.BadSyntax );
				}

				FinDataElement deData = aSegment[ nDEG, nGD ];
				// An absent de writes nothing and raises no error here. Its minimum was already
				// checked by the caller through ElementExists.
				if ( deData != null )
				{
					if ( deData.Length < nMinLen )
					{
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.ElementTooShort, nDEG, nGD );
					}
					if ( deData.Length > nMaxLen )
					{
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.ElementTooLong, nDEG, nGD );
					}

					XmlElement xmlNode = _CreateElement( xmlParentNode, sName );
					string sData = _TransmogrifyElement( deData, sFormat );
					if ( sFormat == "xml" )
					{
						xmlNode.InnerXml = sData;
					}
					else
					{
						xmlNode.InnerText = sData;
					}
					xmlParentNode.AppendChild( xmlNode );

					return;
				}
			}
			else
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.BadSyntax );
			}
		}

		private string _GetAttr( XmlElement xmlElement, string sAttrName )
		{
			XmlAttribute xmlAttr = xmlElement.Attributes[ sAttrName ];
			if ( xmlAttr != null )
			{
				return xmlAttr.Value;
			}
			return null;
		}

		/// <summary>
		/// A missing attribute yields the default. An attribute that does not parse as an int is a
		/// syntax error, not an element error.
		/// </summary>
		private int _GetIntAttr( XmlElement xmlElement, string sAttrName, int nDefault )
		{
			XmlAttribute xmlAttr = xmlElement.Attributes[ sAttrName ];
			if ( xmlAttr != null )
			{
				try
				{
					return int.Parse( xmlAttr.Value );
				}
				catch ( FormatException ex )
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.BadSyntax, null, ex );
				}
				catch ( OverflowException ex )
				{
					throw new FinTransmogrifierException(
						FinTransmogrifierExceptionCode.BadSyntax, null, ex );
				}
			}
			return nDefault;
		}

		private XmlElement _CreateElement( XmlNode xmlRefNode, string sName )
		{
			// OwnerDocument is null only for an XmlDocument itself. The new element is created but
			// not attached; the caller appends it.
			XmlDocument xmlDoc = xmlRefNode.OwnerDocument;
			if ( xmlDoc == null )
			{
				/*
				 * XmlRefNode itself is the owning document!
				 */
				xmlDoc = xmlRefNode as XmlDocument;
			}
			return xmlDoc.CreateElement( sName );
		}


		/// <summary>
		/// Private transmogrifier functions
		/// </summary>
		private FinDataElement _TransmogrifyElement( string sElementData, string sFormat )
		{
			FinDataElement deData;
			try
			{
				switch ( sFormat )
				{
					case "an"    :
					case "txt"   :
					case "id"    :
					case "code"  :
					case "dig"   :
					case "ctr"   :
					case "cur"   :
					case "ccy"   :
					case "lang"  :
					case "email" :
					case "uri"   :
						deData = new FinDataElement( sElementData );
						break;
					case "dta" :
						deData = new FinDataElement( FinConvert.ToDta( sElementData, true ) );
						break;
					case "num" :
					{
						int nInt = int.Parse( sElementData );
						deData = new FinDataElement( nInt );
						break;
					}
					case "lnum" :
					{
						long lInt = long.Parse( sElementData );
						deData = new FinDataElement( lInt );
						break;
					}
					case "float" :
					case "wrt" :
					case "val" :
					{
						decimal dVal = SwiftAmt.Parse( sElementData );
						deData = new FinDataElement( dVal );
						break;
					}
					case "bin" :
					{
						byte[] vbData = Convert.FromBase64String( sElementData );
						deData = new FinDataElement( vbData );
						break;
					}
					case "xml" :
					{
						XmlDocument xmlDoc = new XmlDocument();
						// XmlResolver is null, so external resources referenced by the markup are
						// not loaded. The parsed document is stored as the bytes Save writes.
						xmlDoc.XmlResolver = null;
						xmlDoc.LoadXml( sElementData );
						deData = new FinDataElement( _XmlDocumentToBytes( xmlDoc ) );
						break;
					}
					case "jn" :
					case "yn" :
					{
						bool bBool;
						// Only the exact lowercase strings "true" and "false" are accepted; "True"
						// or "1" raise ElementFormat.
						if ( sElementData == "true" )
						{
							bBool = true;
						}
						else if ( sElementData == "false" )
						{
							bBool = false;
						}
						else
						{
							throw new FinTransmogrifierException(
								FinTransmogrifierExceptionCode.ElementFormat );
						}
						deData = new FinDataElement( bBool );
						break;
					}
					case "dat" :
					case "vdat" :
					{
						// Dates use the VD format both ways, so a value read here is written back
						// in the same form.
						SwiftDate aDate = SwiftDate.Parse( sElementData, SwiftDateFormat.VD );
                        deData = new FinDataElement( aDate );
                        break;
                    }
                    case "tim":
                    {
						SwiftTime aTime = SwiftTime.Parse( sElementData );
						deData = new FinDataElement( aTime );
						break;
					}
					default :
					{
						/*
						 * This might actually also be a type mismatch in a FinVariant element.
						 */
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.SyntaxElementFormatUnknown );
					}
				}
			}
			catch ( FormatException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			catch ( OverflowException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			catch ( ArgumentOutOfRangeException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			return deData;
		}

		private string _TransmogrifyElement( FinDataElement de, string sFormat )
		{
			string sElementData;
			try
			{
				switch ( sFormat )
				{
					case "an"    :
					case "txt"   :
					case "id"    :
					case "code"  :
					case "dig"   :
					case "ctr"   :
					case "cur"   :
					case "ccy"   :
					case "lang"  :
					case "email" :
					case "uri"   :
						sElementData = de.StringData;
						break;
					case "dta" :
						sElementData = de.DtaData;
						break;
					case "num" :
						sElementData = de.IntegerData.ToString();
						break;
					case "lnum" :
						sElementData = de.LongIntegerData.ToString();
						break;
					case "float" :
					case "wrt" :
					case "val" :
						sElementData = SwiftAmt.Format( de.DecimalData, '.', -1 );
						break;
					case "bin" :
						sElementData = Convert.ToBase64String( de.BinaryDataArray, de.BinaryDataOffset, de.BinaryDataLength );
						break;
					case "xml" :
					{
						XmlDocument xmlDoc = this._BytesToXmlDocument(
							de.BinaryDataArray, de.BinaryDataOffset, de.BinaryDataLength );
						// Only the root element is returned, so an XML declaration or nodes
						// outside the root do not come back out.
						sElementData = xmlDoc.DocumentElement.OuterXml;
						break;
					}
					case "jn" :
					case "yn" :
						sElementData = ( de.BoolData ? "true" : "false" );
						break;
					case "dat" :
					case "vdat" :
						sElementData = de.DateData.ToString( SwiftDateFormat.VD );
						break;
                    case "tim":
                        sElementData = de.TimeData.ToString(true);
                        break;
					default :
					{
						/*
						 * This might actually also be a type mismatch in a FinVariant element.
						 */
						throw new FinTransmogrifierException(
							FinTransmogrifierExceptionCode.SyntaxElementFormatUnknown );
					}
				}
			}
			catch ( FormatException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			catch ( OverflowException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			catch ( ArgumentOutOfRangeException ex )
			{
				throw new FinTransmogrifierException(
					FinTransmogrifierExceptionCode.ElementFormat, null, ex );
			}
			return sElementData;
		}

		private byte[] _XmlDocumentToBytes( XmlDocument aXmlDocument )
		{
			byte[] vbData = null;
			// 4000 is only the initial capacity; the stream grows as needed.
			using ( MemoryStream aMemStream = new MemoryStream( 4000 ) )
			{
				aXmlDocument.Save( aMemStream );
				aMemStream.Flush();
				vbData = aMemStream.ToArray();
			}
			return vbData;
		}

		private XmlDocument _BytesToXmlDocument( byte[] vb, int nOffset, int nLength )
		{
			XmlDocument aXmlDocument = new XmlDocument();
			aXmlDocument.XmlResolver = null;
			using ( MemoryStream aMemStream = new MemoryStream( vb, nOffset, nLength ) )
			{
				aXmlDocument.Load( aMemStream );
			}
			return aXmlDocument;
		}
	}
}
