/*
 * A user control that shows a link label above a plain label, lets callers get and set both texts,
 * and passes link clicks on as its own event. Callers subscribe with AddLinkClicked and
 * unsubscribe with RemoveLinkClicked. A click on the link label calls every subscriber with this
 * control as sender. The Paint handler draws an icon behind the labels and a one-pixel rule along
 * the bottom in a theme colour.
 */
using calraFen;
using System;
using System.Drawing;
using System.Windows.Forms;

	public sealed class LinkPanel2 : System.Windows.Forms.UserControl
    {
        #region startup events

        public void AddLinkClicked(EventHandler eventHandler)
        {
            // Delegate.Combine returns a new multicast delegate, and combining with a null field
            // yields the handler itself, so the first subscriber needs no special case.
            LinkClicked = (EventHandler)Delegate.Combine(LinkClicked, eventHandler);
        }

        public void RemoveLinkClicked(EventHandler eventHandler)
        {
            // Delegate.Remove drops the last matching entry; removing the only subscriber leaves
            // the field null, which pnlPuffer_LinkClicked checks for.
            LinkClicked = (EventHandler)Delegate.Remove(LinkClicked, eventHandler);
        }
        #endregion //startup events

        private EventHandler LinkClicked;
        private System.ComponentModel.IContainer components;
        
        # region painter

		private void mypaint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            // The icon rectangle starts 3 pixels above the top and is 3 pixels taller, so its
            // bottom edge still lines up with the control's bottom.
            e.Graphics.DrawIconUnstretched(ResourceStrings2.LocalizedIcon011(), new Rectangle(0, -3, Width, Height+3));
            // The rule sits on the last pixel row (Height - 1) and runs from the link label's left
            // edge to the width minus the right padding.
            e.Graphics.DrawLine(new Pen(new SolidBrush(Theme.colorTable.OverflowButtonGradientEnd)), pnlPuffer.Left, Height - 1, Width - Padding.Right, Height - 1);
        }
		#endregion

        #region Methods

        #region Sequence Properties
        public string GetMainText()
        {
            return pnlPuffer.Text;
        }
        public void SetMainText(string value)
        {
            pnlPuffer.Text = value;
        }
        public string GetSubText()
        {
            return pnlPuffer2.Text;
        }
        public void SetSubText(string value)
        {
            pnlPuffer2.Text = value;
        }
        #endregion //Methods

        #region Events

        private void pnlPuffer_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // With no subscribers nothing is raised; the link arguments are dropped and plain
            // EventArgs are sent.
            if (LinkClicked != null) LinkClicked(this, new EventArgs());
        }
        #endregion //Events

        # endregion //Painter

        # region Construction and Termination

        public LinkPanel2()
		{
            InitializeComponent();
        }
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion // Construction and Termination

		# region Designercode
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.pnlPuffer = new System.Windows.Forms.LinkLabel();
            this.pnlPuffer2 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // pnlPuffer
            // 
            this.pnlPuffer.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPuffer.AutoEllipsis = true;
            this.pnlPuffer.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.pnlPuffer.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(146)))));
            this.pnlPuffer.Location = new System.Drawing.Point(12, 0);
            this.pnlPuffer.Name = "pnlPuffer";
            this.pnlPuffer.Size = new System.Drawing.Size(135, 16);
            this.pnlPuffer.TabIndex = 0;
            this.pnlPuffer.TabStop = true;
            this.pnlPuffer.Text = "label1";
            this.pnlPuffer.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.pnlPuffer_LinkClicked);
            // 
            // pnlPuffer2
            // 
            this.pnlPuffer2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlPuffer2.AutoEllipsis = true;
            this.pnlPuffer2.Location = new System.Drawing.Point(12, 15);
            this.pnlPuffer2.Name = "pnlPuffer2";
            this.pnlPuffer2.Size = new System.Drawing.Size(135, 16);
            this.pnlPuffer2.TabIndex = 1;
            this.pnlPuffer2.Text = "label1";
            // 
            // LinkPanel2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pnlPuffer2);
            this.Controls.Add(this.pnlPuffer);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ucLinkPair";
            this.Size = new System.Drawing.Size(150, 32);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.mypaint);
            this.ResumeLayout(false);

		}

        #endregion // Designercode
        private System.Windows.Forms.LinkLabel pnlPuffer;
        private System.Windows.Forms.Label pnlPuffer2;
    }
