/*
 * Shows a FinTanBeamerControl inside a resizable panel, with a vertical track bar for its size, a
 * button that cycles its orientation and a button that toggles its interval between 50 and 100.
 * The constructor lays the controls out top to bottom, restores the last style, interval and size
 * from the current user's registry, applies them, and only then hooks the event handlers.
 * _UpdateTanBeamer is the one place that clamps the size and positions the beamer, and the resize,
 * track bar and rotate handlers all go through it. OnDeactivate writes the three settings back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using Galvira.SmartCard;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// The FinTanBeamerForm class is a stand-alone form containing a FinTanBeamerControl <p/>
	///
	/// Simply add the form to your project and pop it up in one of the following ways: <code>
	///   // Display the form using the Show() method, eg. using current form as owner
	///   FinTanBeamerForm aBeamerForm = new FinTanBeamerForm();
	///   // set FinChallengeHHDUC object to Beamer
	///   aBeamerForm.ChallengeHHDUC = challengeHHD;
	///   aBeamerForm.Show(this);
	///
	///
	///   // Display the form modal via ShowDialog()
	///   FinTanBeamerForm aBeamerForm = new FinTanBeamerForm();
	///   // set FinChallengeHHDUC object to Beamer
	///   aBeamerForm.ChallengeHHDUC = challengeHHD;
	///   aBeamerForm.ShowDialog(this);
	/// </code>
	/// </summary>

	public class FinTanBeamerForm : Form
	{
		/// <summary>
		/// Registry location and value names used both for loading in the constructor and for
		/// saving in OnDeactivate.
		/// </summary>
		const string REGKEY_SUBFINTS = @"Software\Galvira\SubFinTS";
		const string REGVAL_STYLE = "TanBeamerStyle";
		const string REGVAL_SIZE = "TanBeamerSize";
		const string REGVAL_INTERVAL = "TanBeamerInterval";

		/// <summary>
		/// Create an instance of a FinTanBeamerFrom
		/// </summary>
		public FinTanBeamerForm()
		{
			// Paired with ResumeLayout below so the many Bounds and Anchor assignments do not each
			// trigger a layout pass.
			this.SuspendLayout();

			this.Font = FinUI.FormFont;
			this.ForeColor = FinUI.FormTextColor;
			this.BackColor = FinUI.FormFillColor;

			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.ControlBox = false;
			this.ShowInTaskbar = false;
			this.Text = null;
			this.SizeGripStyle = SizeGripStyle.Show;

			// Running top offset: each block adds its height plus a gap, 24+8, 56+16, 176+16 and
			// twice 40+16, so y ends at 16+32+72+192+56+56 = 424, the client height.
			int y = 16;

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.FlatStyle = FlatStyle.System;
			m_aHeadingLabel.Bounds = new Rectangle(16, y, 344, 24);
			m_aHeadingLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aHeadingLabel.Text = "Optisches TAN-Verfahren";
			y += 32;

			m_aBodyTextLabel.Font = FinUI.FormFont;
			m_aBodyTextLabel.ForeColor = FinUI.FormTextColor;
			m_aBodyTextLabel.FlatStyle = FlatStyle.System;
			m_aBodyTextLabel.Bounds = new Rectangle(16, y, 344, 56);
			m_aBodyTextLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			m_aBodyTextLabel.Text =
				"Stecken Sie Ihre Chipkarte in den TAN-Generator und drücken Sie die F-Taste. Halten Sie das Gerät so vor die blinkenden Felder, dass die Pfeilmarkierungen von Grafik und Gerät übereinstimmen.";
			y += 72;

			// Anchored on all sides so the panel grows with the form; its Resize event re-fits the
			// beamer inside it.
			m_aTanBeamerPanel.BackColor = Color.DarkGray;
			m_aTanBeamerPanel.Bounds = new Rectangle(16, y, 288, 288);
			m_aTanBeamerPanel.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			// The 64 to 288 range is only a starting range, since _UpdateTanBeamer replaces
			// Maximum with a bound derived from the panel size.
			m_aTrackBar.Orientation = Orientation.Vertical;
			m_aTrackBar.TickStyle = TickStyle.TopLeft;
			m_aTrackBar.TickFrequency = 8;
			m_aTrackBar.LargeChange = 8;
			m_aTrackBar.Minimum = 64;
			m_aTrackBar.Maximum = 288;
			m_aTrackBar.Bounds = new Rectangle(320, y, 40, 176);
			m_aTrackBar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;

			y += 192;

			m_aRotateButton.Font = FinUI.FormFont;
			m_aRotateButton.FlatStyle = FlatStyle.Flat;
			m_aRotateButton.FlatAppearance.BorderColor = Color.Empty;
			m_aRotateButton.FlatAppearance.BorderSize = 0;
			m_aRotateButton.FlatAppearance.MouseDownBackColor = SystemColors.MenuHighlight;
			m_aRotateButton.Image = FinUI.LoadImage("Rotate.png");
			m_aRotateButton.Bounds = new Rectangle(320, y, 40, 40);
			m_aRotateButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			y += 56;

			m_aIntervalButton.Font = FinUI.FormFont;
			m_aIntervalButton.FlatStyle = FlatStyle.Flat;
			m_aIntervalButton.FlatAppearance.BorderColor = Color.Empty;
			m_aIntervalButton.FlatAppearance.BorderSize = 0;
			m_aIntervalButton.FlatAppearance.MouseDownBackColor = SystemColors.MenuHighlight;
			m_aIntervalButton.Image = g_aInterval20HzImage;
			m_aIntervalButton.Bounds = new Rectangle(320, y, 40, 40);
			m_aIntervalButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			y += 56;

			this.ClientSize = new Size(376, y);
			// Stops the form from shrinking below its initial layout, which keeps the panel at
			// least 288 pixels in each direction.
			this.MinimumSize = this.Size;

			this.StartPosition = FormStartPosition.Manual;
			this.Location = new Point(0, 0);

			m_aHeadingLabel.Parent = this;
			m_aBodyTextLabel.Parent = this;
			m_aTanBeamerPanel.Parent = this;
			m_aTanBeamer.Parent = m_aTanBeamerPanel;
			m_aTrackBar.Parent = this;
			m_aRotateButton.Parent = this;
			m_aIntervalButton.Parent = this;

			// Defaults used when the registry key or a value is missing.
			int nLastStyle = 0;
			int nLastSize = 181;
			int nLastInterval = 50;

			try
			{
				RegistryKey aSubFinTsKey = Registry.CurrentUser.OpenSubKey(REGKEY_SUBFINTS, true);
				if (aSubFinTsKey != null)
				{
					// A stored value that is not an integer makes the cast throw; the catch then
					// leaves it and any later values at their defaults.
					nLastStyle = (int) aSubFinTsKey.GetValue(REGVAL_STYLE, nLastStyle);
					nLastInterval = (int) aSubFinTsKey.GetValue(REGVAL_INTERVAL, nLastInterval);
					nLastSize = (int) aSubFinTsKey.GetValue(REGVAL_SIZE, nLastSize);
					aSubFinTsKey.Close();
				}
			}
			catch
			{
			} // doesn't matter

			// The stored integer is cast to the enum with no range check.
			m_aTanBeamer.Style = (FinTanBeamerStyle) nLastStyle;

			_UpdateInterval(nLastInterval);
			_UpdateTanBeamer(nLastSize);

			this.ResumeLayout();

			// Hooked after the initial updates, so the track bar changes made during construction
			// do not call back into these handlers.
			m_aTanBeamerPanel.Resize += new EventHandler(TanBeamerPanel_Resize);
			m_aTrackBar.ValueChanged += new EventHandler(TrackBar_ValueChanged);
			m_aRotateButton.Click += new EventHandler(RotateButton_Click);
			m_aIntervalButton.Click += new EventHandler(IntervalButton_Click);

			// Reading Handle forces the window handle to be created now.
			IntPtr hwnd = Handle;
		}

		/// <summary>
		/// Get or set the FinChallengeHHDUC to display in the tan beamer
		/// </summary>
		
		public FinChallengeHHDUC ChallengeHHDUC
		{
			get
			{
				return m_aTanBeamer.ChallengeHHDUC;
			}
			set
			{
				m_aTanBeamer.ChallengeHHDUC = value;
			}
		}

		/// <summary>
		/// Handler for and event that is raised the Deactivate event.
		/// This overridden method handles saving user's settings for future invocations.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>

		protected override void OnDeactivate(EventArgs e)
		{
			try
			{
				// CreateSubKey opens the key or creates it if absent. The beamer is laid out
				// square, so its Width is the size the track bar controls.
				RegistryKey aSubFinTsKey = Registry.CurrentUser.CreateSubKey(REGKEY_SUBFINTS);
				if (aSubFinTsKey != null)
				{
					aSubFinTsKey.SetValue(REGVAL_STYLE, (int) m_aTanBeamer.Style);
					aSubFinTsKey.SetValue(REGVAL_INTERVAL, m_aTanBeamer.Interval);
					aSubFinTsKey.SetValue(REGVAL_SIZE, m_aTanBeamer.Width);
					aSubFinTsKey.Close();
				}
			}
			catch
			{
			} // doesn't matter

			base.OnDeactivate(e);
		}

		private void TanBeamerPanel_Resize(
			object sender,
			EventArgs e)
		{
			_UpdateTanBeamer(m_aTrackBar.Value);
		}

		private void TrackBar_ValueChanged(
			object sender,
			EventArgs e)
		{
			_UpdateTanBeamer(m_aTrackBar.Value);
		}

		/// <summary>
		/// Cycles Horizontal to VerticalRightHanded to VerticalLeftHanded and back to Horizontal;
		/// any other style, such as Tangram, goes to Horizontal. A re-layout follows because the
		/// beamer's position depends on the style.
		/// </summary>
		private void RotateButton_Click(
			object sender,
			EventArgs e)
		{
			FinTanBeamerStyle nStyle;

			switch (m_aTanBeamer.Style)
			{
				case FinTanBeamerStyle.Horizontal:
					nStyle = FinTanBeamerStyle.VerticalRightHanded;
					break;

				case FinTanBeamerStyle.VerticalRightHanded:
					nStyle = FinTanBeamerStyle.VerticalLeftHanded;
					break;

				case FinTanBeamerStyle.VerticalLeftHanded:
					nStyle = FinTanBeamerStyle.Horizontal;
					break;

				default:
					nStyle = FinTanBeamerStyle.Horizontal;
					break;
			}

			m_aTanBeamer.Style = nStyle;

			_UpdateTanBeamer(m_aTrackBar.Value);
		}

		private void IntervalButton_Click(
			object sender,
			EventArgs e)
		{
			int nInterval;

			// Any interval of 100 or more switches to 50, and anything lower switches to 100.
			if (m_aTanBeamer.Interval >= 100)
			{
				nInterval = 50;
			}
			else
			{
				nInterval = 100;
			}

			_UpdateInterval(nInterval);
		}

		/// <summary>
		/// Clamps nSize to the range from 64 up to the panel's smaller side minus 16, which leaves
		/// an 8-pixel margin. With a 288 by 288 panel the maximum is 272, so a saved 181 stays 181,
		/// 300 becomes 272 and 40 becomes 64. The lower bound is applied last, so it wins if the
		/// panel is very small.
		/// </summary>
		private void _UpdateTanBeamer(
			int nSize)
		{
			const int nMinBeamerSize = 64;
			int nMaxBeamerSize = Math.Min(m_aTanBeamerPanel.Width - 16, m_aTanBeamerPanel.Height - 16);

			if (nSize > nMaxBeamerSize)
			{
				nSize = nMaxBeamerSize;
			}

			if (nSize < nMinBeamerSize)
			{
				nSize = nMinBeamerSize;
			}

			m_aTrackBar.Value = nSize;
			m_aTrackBar.Minimum = nMinBeamerSize;
			m_aTrackBar.Maximum = nMaxBeamerSize;

			// Horizontal and Tangram are centred across the panel 8 pixels from the top, for
			// example x = (288-181)/2 = 53. VerticalRightHanded sits 8 pixels from the left edge
			// and VerticalLeftHanded 8 pixels from the right edge, both centred vertically.
			switch (m_aTanBeamer.Style)
			{
				case FinTanBeamerStyle.Horizontal:
				case FinTanBeamerStyle.Tangram:
					m_aTanBeamer.Bounds =
						new Rectangle((m_aTanBeamerPanel.Width - nSize) / 2, 8, nSize, nSize);
					break;

				case FinTanBeamerStyle.VerticalRightHanded:
					m_aTanBeamer.Bounds =
						new Rectangle(8, (m_aTanBeamerPanel.Height - nSize) / 2, nSize, nSize);
					break;

				case FinTanBeamerStyle.VerticalLeftHanded:
					m_aTanBeamer.Bounds =
						new Rectangle(
						m_aTanBeamerPanel.Width - 8 - nSize,
						(m_aTanBeamerPanel.Height - nSize) / 2,
						nSize,
						nSize);
					break;
			}
		}

		/// <summary>
		/// Sets the interval and picks the button image to match: values of 100 or more show the 10
		/// Hz image, lower values the 20 Hz image.
		/// </summary>
		private void _UpdateInterval(
			int nInterval)
		{
			m_aTanBeamer.Interval = nInterval;

			if (nInterval >= 100)
			{
				m_aIntervalButton.Image = g_aInterval10HzImage;
			}
			else
			{
				m_aIntervalButton.Image = g_aInterval20HzImage;
			}
		}

		Label m_aHeadingLabel = new Label();
		Label m_aBodyTextLabel = new Label();
		Panel m_aTanBeamerPanel = new Panel();
		FinTanBeamerControl m_aTanBeamer = new FinTanBeamerControl();
		TrackBar m_aTrackBar = new TrackBar();
		Button m_aRotateButton = new Button();
		Button m_aIntervalButton = new Button();

		/// <summary>
		/// Loaded once by the static constructor and shared by every form instance.
		/// </summary>
		static Image g_aInterval10HzImage;
		static Image g_aInterval20HzImage;

		static FinTanBeamerForm()
		{
			g_aInterval10HzImage = FinUI.LoadImage("Interval10Hz.png");
			g_aInterval20HzImage = FinUI.LoadImage("Interval20Hz.png");
		}
	}
}
