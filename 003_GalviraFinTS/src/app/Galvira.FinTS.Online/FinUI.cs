using System.Reflection;
using System.IO;
using System.Drawing;

namespace Galvira.FinTS.Online
{
	#region FinUI

	/// <summary>
	/// User interface constants.
	/// </summary>
	/// <remarks>
	/// <para>
	/// If your final product will control the top-level user interface, it is
	/// recommended (but not required) that you use the colors and fonts specified
	/// by this class. If you set any of the font and color properties in this
	/// class, you should do it when your application starts, and never change it
	/// again. The components look at the colors as they need them, and the client
	/// isn't expected to make a provision for having them change mid-flight.
	/// </para>
	/// </remarks>

	public sealed class FinUI
	{
		/// <summary>
		/// Form background color. Default is White.
		/// </summary>

		static public Color		FormFillColor = Color.White;

		/// <summary>
		/// Form text color. Default is a dark gray.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		FormTextColor = Color.FromArgb(32, 32, 32);

		/// <summary>
		/// Color of heading text. Default is black.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		HeadingTextColor = Color.FromArgb(0, 0, 0);

		/// <summary>
		/// Color of subheading text. Default is a dark gray.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		SubHeadingTextColor = Color.FromArgb(32, 32, 32);

		/// <summary>
		/// Color of main instruction text. Default is a dark blue.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		MainInstructionColor = Color.FromArgb(0, 51, 153);

		/// <summary>
		/// Default body text color.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		BodyTextColor = Color.FromArgb(64, 64, 64);

		/// <summary>
		/// Color of text in controls except labels. Default is black.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		ControlForeColor = Color.FromArgb(0, 0, 0);
		/// <summary>
		/// Color of labels. Default is a dark gray.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		LabelColor = Color.FromArgb(32, 32, 32);

		/// <summary>
		/// Color of command link/command button background. Default is
		/// a light gray.
		/// Please <i>do not</i> change this value unless you let your
		/// <i>own</i> user interface control the FinUI object.
		/// </summary>

		static public Color		CommandPanelColor = Color.FromArgb(240, 240, 240);

		/// <summary>
		/// Backing fields for lazily built fonts and images. Null means the default is built on the
		/// next read, so assigning null through a setter restores the default.
		/// </summary>
		static private Font		g_aFormFont = null;
		static private Font		g_aFormBoldFont = null;
		static private Font		g_aHeadingFont = null;
		static private Font		g_aSubHeadingFont = null;

		static private Image	g_aCredentialImage = null;
		static private Image	g_aCommandLinkBulletImage = null;
		static private Image	g_aCommandLinkCheckImage = null;
		static private Image	g_aCommandLinkRefreshImage = null;

		//------------------------------------------------------------------

		/// <summary>
		/// Base form font. Default is Segoe UI, 8pt, if the font is
		/// installed in the user's machine. Otherwise it will be Tahoma, 8pt.
		/// </summary>

		static public Font FormFont
		{
			get
			{
				// Installed families are searched only once. The result is cached until FormFont
				// is assigned again.
				if( g_aFormFont == null ) {
					string		sFontName = "Tahoma";
					foreach( FontFamily aFam in FontFamily.Families ) {
						if( aFam.Name == "Segoe UI" ) {
							sFontName = aFam.Name;
							break;
						}
					}
					g_aFormFont = new Font(sFontName, 8);
				}
				return g_aFormFont;
			}
			set
			{
				g_aFormFont = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Bold version of FormFont.
		/// </summary>

		static public Font FormBoldFont
		{
			get
			{
				if( g_aFormBoldFont == null ) {
					// Derived fonts copy FormFont at first read and are not rebuilt later. Set
					// FormFont before any derived font is read, or they keep the old family.
					g_aFormBoldFont = new Font(FormFont, FontStyle.Bold);
				}
				return g_aFormBoldFont;
			}
			set
			{
				g_aFormBoldFont = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Font for heading text. Default is 12pt bold of FormFont.
		/// </summary>

		static public Font HeadingTextFont
		{
			get
			{
				if( g_aHeadingFont == null ) {
					// Only the family name of FormFont is taken; its size and style are replaced.
					g_aHeadingFont = new Font(FormFont.Name, 12, FontStyle.Bold);
				}
				return g_aHeadingFont;
			}
			set
			{
				g_aHeadingFont = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Font for subheading text. Default is 10pt bold of FormFont.
		/// </summary>

		static public Font SubHeadingTextFont
		{
			get
			{
				if ( g_aSubHeadingFont == null ) {
					g_aSubHeadingFont = new Font(FormFont.Name, 10, FontStyle.Bold);
				}
				return g_aSubHeadingFont;
			}
			set
			{
				g_aSubHeadingFont = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Image to display in a FinCredentialForm key icon.
		/// </summary>

		static public Image CredentialImage
		{
			get
			{
				if( g_aCredentialImage == null ) {
					// Each image is loaded from the embedded resources once, and the same instance
					// is returned afterwards.
					g_aCredentialImage = LoadImage("FinLock.png");
				}
				return g_aCredentialImage;
			}
			set
			{
				g_aCredentialImage = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Bullet image to display in a FinCommandLink.
		/// </summary>

		static public Image CommandLinkBullet
		{
			get
			{
				if( g_aCommandLinkBulletImage == null ) {
					g_aCommandLinkBulletImage = LoadImage("Bullet.png");
				}
				return g_aCommandLinkBulletImage;
			}
			set
			{
				g_aCommandLinkBulletImage = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Check mark image to display in a FinCommandLink.
		/// </summary>

		static public Image CommandLinkCheck
		{
			get
			{
				if( g_aCommandLinkCheckImage == null ) {
					g_aCommandLinkCheckImage = LoadImage("Check.png");
				}
				return g_aCommandLinkCheckImage;
			}
			set
			{
				g_aCommandLinkCheckImage = value;
			}
		}

		//------------------------------------------------------------------

		/// <summary>
		/// Refresh image to display in a FinCommandLink.
		/// </summary>

		static public Image CommandLinkRefresh
		{
			get
			{
				if( g_aCommandLinkRefreshImage == null ) {
					g_aCommandLinkRefreshImage = LoadImage("Refresh.png");
				}
				return g_aCommandLinkRefreshImage;
			}
			set
			{
				g_aCommandLinkRefreshImage = value;
			}
		}

		//==================================================================
		// PRIVATE CONSTRUCTOR
		//==================================================================

		/// <summary>
		/// Private constructor
		/// </summary>

		private
		FinUI()
		{
		}

		/// <summary>
		/// Get an embedded image
		/// </summary>
		/// <param name="sLocalResourceName">Name of embedded resource with path
		/// relative to the <c>Galvira.FinTS.Online</c> directory.</param>
		/// <returns>The embedded image</returns>

		internal static Image
		LoadImage(string sLocalResourceName)
		{
			// Resource names carry the Galvira.FinTS.Online prefix, so "Check.png" is looked up as
			// "Galvira.FinTS.Online.Check.png" in the assembly holding this class.
			Assembly	aAssembly = Assembly.GetExecutingAssembly();
			Stream		aStream = aAssembly.GetManifestResourceStream("Galvira.FinTS.Online." + sLocalResourceName);

			return new Bitmap(aStream);
		}
	}

	#endregion
}
