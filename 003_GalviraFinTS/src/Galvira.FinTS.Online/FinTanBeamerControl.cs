/*
 * Animates five flickering bars that a TAN reader can read optically. Assigning ChallengeHHDUC
 * builds a byte block from the challenge and starts a timer. Every tick advances a step counter
 * and forces a repaint. Each paint turns the current step into five on/off bars, one sync bar and
 * four data bars, and draws them into a cached bitmap laid out according to Style. The bitmap is
 * dropped and rebuilt whenever the step, style, challenge or control size changes.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Galvira.FinTS.Online
{
	
	/// <summary>
	/// Provides optical coupling for a compatible TAN reader.
	/// </summary>
	public class FinTanBeamerControl : Control
	{
		
        private FinChallengeHHDUC m_aChallengeHHDUC;
		/// <summary>
		/// The challenge's transmission block preceded by 0x00 and 0xFF; null when no challenge
		/// with a start code is set, and the timer then stays off.
		/// </summary>
		private byte[] m_vbTransmissionBlock;
		/// <summary>
		/// Step counter: bit 0 drives the sync bar and the rest is a nibble index, so each block
		/// byte spans four steps (low nibble, then high nibble, each shown with sync on, then off).
		/// </summary>
		private int m_nTransmissionStep;
		private Timer m_aTimer;

        private FinTanBeamerStyle m_nStyle;
		/// <summary>
		/// Cached rendering of the current frame, built lazily by _GetImageBuffer.
		/// </summary>
		private Bitmap m_aImageBuffer;
		
        public FinTanBeamerControl()
		{
			// The control never takes focus; with Opaque and AllPaintingInWmPaint all drawing
			// happens in OnPaint, and ResizeRedraw repaints on resize.
			SetStyle(ControlStyles.Selectable, false);
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint, true);

			this.AccessibleRole = AccessibleRole.Animation;
			this.AccessibleDescription = "Animierte Grafik für optische Kopplung mit TAN-Leser.";

			m_aTimer = new Timer();
			// At 50 ms a nibble stays on screen for two ticks, 100 ms, so one block byte takes 200
			// ms.
			m_aTimer.Interval = 50;
			m_aTimer.Tick += new EventHandler(Timer_Tick);
		}
		
        /// <summary>
		/// Specifies the orientation and layout of the animated graphic.
		/// </summary>
        public FinTanBeamerStyle Style
		{
			get { return m_nStyle; }

			set 
			{
				if (value != m_nStyle)
				{
					m_nStyle = value;
					// The old bitmap was laid out for the previous style and is dropped.
					this._DisposeImageBuffer();
					this.Invalidate();
				}
			}
		}
		
		/// <summary>
		/// Specifies the refresh interval of the animation in ms.
		/// </summary>
		public int Interval
		{
			get { return m_aTimer.Interval; }
			set { m_aTimer.Interval = value; }
		}
		
		/// <summary>
		/// Gets or sets a HHD challenge object that associates a TAN method request with a transmission protocol.
		/// </summary>
		public FinChallengeHHDUC ChallengeHHDUC 
		{
			get { return m_aChallengeHHDUC; }

			set 
			{
				// The animation stops and resets first, so a null challenge or one without a start
				// code leaves a still frame with no lit bars.
				m_aTimer.Enabled = false;

				m_vbTransmissionBlock = null;
				m_nTransmissionStep = 0;

				m_aChallengeHHDUC = value;
				if (m_aChallengeHHDUC != null && m_aChallengeHHDUC.StartCode != null)
				{
					byte[] vbTransmissionBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
					m_vbTransmissionBlock = new byte[2 + vbTransmissionBlock.Length];
					m_vbTransmissionBlock[0] = 0x00;
                    m_vbTransmissionBlock[1] = 0xff;
					Buffer.BlockCopy(vbTransmissionBlock, 0, m_vbTransmissionBlock, 2, vbTransmissionBlock.Length);

					// Step 2 shows the high nibble of the leading 0x00, so every cycle opens with
					// all data bars dark, followed by the 0xFF byte lighting them all.
					m_nTransmissionStep = 2;
					m_aTimer.Enabled = true;
				}

				this._DisposeImageBuffer();
				// Refresh repaints at once instead of waiting for the next paint message.
				this.Refresh();
			}
		}

		/// <summary>
		/// Disables background paint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent)
		{
		}
		
		/// <summary>
		/// Paints the control surface.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Bitmap aBitmap = this._GetImageBuffer(this._GetCurrentPattern());
			e.Graphics.DrawImage(aBitmap, 0, 0);			
		}

		private void Timer_Tick(object sender, EventArgs e)
		{
			m_nTransmissionStep += 1;
			// Wraps to step 2 once the byte index passes the block end; e.g. with a 3-byte
			// challenge block the array holds 5 bytes, steps run 2 to 19, and step 20 (20/4 = 5)
			// wraps.
			if ((m_nTransmissionStep / 4) >= m_vbTransmissionBlock.Length)
				m_nTransmissionStep = 2;

			this._DisposeImageBuffer();
			this.Refresh();
		}

		private BitArray _GetCurrentPattern()
		{
			// vPattern[0] = sync bit
			// vPattern[1] = 2^0 pixel
			// vPattern[2] = 2^1 pixel
			// vPattern[3] = 2^2 pixel
			// vPattern[4] = 2^3 pixel

			BitArray vPattern = new BitArray(5);
			if (m_vbTransmissionBlock != null)
			{
				// Worked step 6: bit 0 is 0, so sync is on; 6>>1 = 3, byte 3>>1 = 1, and odd 3
				// selects that byte's high nibble.
				int nStep = m_nTransmissionStep;

				// sync bit
				vPattern.Set(0, ((nStep & 1) == 0) ? true : false); 
				nStep >>= 1;

				// pixel data
				byte data = m_vbTransmissionBlock[nStep >> 1];
				if ((nStep & 1) != 0)
					data >>= 4;

				// Data bit 0 goes to the leftmost data bar, bit 3 to the rightmost.
				vPattern.Set(1, ((data & 1) == 0) ? false : true);
				vPattern.Set(2, ((data & 2) == 0) ? false : true);
				vPattern.Set(3, ((data & 4) == 0) ? false : true);
				vPattern.Set(4, ((data & 8) == 0) ? false : true);
			}

			return vPattern;
		}
		
		private Bitmap _GetImageBuffer(BitArray vPattern)
		{
			// The cache is reused only while the control size is unchanged.
			if (m_aImageBuffer != null)
			{
				if (m_aImageBuffer.Width != this.Width || m_aImageBuffer.Height != this.Height)
					this._DisposeImageBuffer();
			}

			if (m_aImageBuffer == null)
			{
                switch (m_nStyle)
                {
                    case FinTanBeamerStyle.Horizontal: 
						m_aImageBuffer = _CreateImageBuffer(this.Width, this.Height, vPattern);
						break;

					// Vertical styles draw a horizontal image with width and height swapped, then
					// rotate it by 90° or 270° depending on handedness so it fills the control.
					case FinTanBeamerStyle.VerticalLeftHanded:
						m_aImageBuffer = _CreateImageBuffer(this.Height, this.Width, vPattern);
						m_aImageBuffer.RotateFlip(RotateFlipType.Rotate90FlipNone);
						break;

					case FinTanBeamerStyle.VerticalRightHanded:
						m_aImageBuffer = _CreateImageBuffer(this.Height, this.Width, vPattern);
						m_aImageBuffer.RotateFlip(RotateFlipType.Rotate270FlipNone);
						break;

					// Tangram is drawn the same way as Horizontal here.
					case FinTanBeamerStyle.Tangram:
						m_aImageBuffer = _CreateImageBuffer(this.Width, this.Height, vPattern);					
						break;
                }			
            }

			return m_aImageBuffer;
		}


		private Bitmap _CreateImageBuffer(int nWidth, int nHeight, BitArray vPattern)
		{
			Bitmap aBitmap = new Bitmap(nWidth, nHeight);
			Graphics g = Graphics.FromImage(aBitmap);

			// Clearing with BackColor leaves the control colour in the corners outside the rounded
			// black canvas.
			g.Clear(this.BackColor);

			// Draw black canvas
			Brush blackBrush = new SolidBrush(Color.Black);
			FinTanBeamerControl._FillRoundedRect(g, blackBrush, new Rectangle(0, 0, nWidth, nHeight), 8);
			blackBrush.Dispose();

			int nMargin = 8;
			int nFullWidth = nWidth - 2 * nMargin;
			int nFullHeight = nHeight - 2 * nMargin;

			// 10.5/52.5 is one fifth, giving five equal columns; e.g. width 216 leaves 200 usable
			// pixels and 40 per column, and each lit bar is 30 wide, starting 5 into its column.
			float nPixelWidth = nFullWidth * 10.5f/52.5f;
			float nPixelHeight = nFullHeight;

			float xPixelStart = nMargin;
			float yPixelStart = nMargin;

			// start code
			int xStart = nMargin + (int)Math.Round(nPixelWidth/2 - 6);
			// Each marker is an 11-by-6 triangle in the top margin, placed over the sync column
			// (xStart) or the last data column (xBlock); with 40-pixel columns xStart = 8 + 14 =
			// 22 and xBlock = 8 + 174 = 182.
			int xBlock = nMargin + (int)Math.Round(4*nPixelWidth + nPixelWidth/2 - 6);
			
			Point[] arrowStart = new Point[3];
			arrowStart[0] = new Point(xStart, 0);
			arrowStart[1] = new Point(xStart + 11, 0);
			arrowStart[2] = new Point(xStart + 11/2, 6);

			// block code
			Point[] arrowBlock = new Point[3];
			arrowBlock[0] = new Point(xBlock, 0);
			arrowBlock[1] = new Point(xBlock + 11, 0);
			arrowBlock[2] = new Point(xBlock + 11/2, 6);

			// payload
			Brush pixelBrush = new SolidBrush(Color.White);
			for (int i = 0; i < 5; i++) 
			{
				if (vPattern[i]) 
				{
					// Lit bars span the full usable height, with a quarter-column gap split
					// between both sides.
					RectangleF rPixel = new RectangleF(xPixelStart + 1f/8*nPixelWidth, yPixelStart, nPixelWidth * 3f/4, nPixelHeight);
					FinTanBeamerControl._FillRoundedRect(g, pixelBrush, Rectangle.Round(rPixel), 4);
				}

				xPixelStart += nPixelWidth;
			}
			pixelBrush.Dispose();
			
			// Draw markers
			Brush markerBrush = new SolidBrush(Color.FromArgb(64, 96, 128));
			g.FillPolygon(markerBrush, arrowStart);
			g.FillPolygon(markerBrush, arrowBlock);
			markerBrush.Dispose();

			return aBitmap;
		}

		private void _DisposeImageBuffer()
		{
			if (m_aImageBuffer != null)
			{
				m_aImageBuffer.Dispose();
				m_aImageBuffer = null;
			}
		}

		private static void _FillRoundedRect(Graphics g, Brush aBrush, Rectangle tRect, int nRadius)
		{
			// Traces the outline clockwise from the top edge, adding a quarter arc of diameter
			// 2*nRadius at each corner (start angles 270, 0, 90, 180), then fills the closed path.
			GraphicsPath path = new GraphicsPath();

			path.StartFigure();
			path.AddLine(nRadius, tRect.Y, tRect.Right - nRadius, tRect.Y);
			path.AddArc(tRect.Right - 2 * nRadius - 1, tRect.Y, 2 * nRadius, 2 * nRadius, 270, 90);

			path.AddLine(tRect.Right, tRect.Y + nRadius, tRect.Right, tRect.Bottom - nRadius); 
			path.AddArc(tRect.Right - 2 * nRadius - 1, tRect.Bottom - 2 * nRadius - 1, 2 * nRadius, 2 * nRadius, 0, 90);

			path.AddLine(tRect.Right - nRadius, tRect.Bottom, tRect.X + nRadius, tRect.Bottom);
			path.AddArc(tRect.X, tRect.Bottom - 2 * nRadius - 1, 2 * nRadius, 2 * nRadius, 90, 90);

			path.AddLine(tRect.X, tRect.Bottom - nRadius, tRect.X, tRect.Y + nRadius);
			path.AddArc(tRect.X, tRect.Y, 2 * nRadius, 2 * nRadius, 180, 90);
			path.CloseFigure();

			g.FillPath(aBrush, path);
		}
	}
}
