/*
 * Provides an abstract base for wizard pages. Each page starts hidden at fixed bounds of 468 by
 * 312 in the form colours, with a heading label above a content label whose texts come from the
 * constructor. Subclasses override the hook methods, which all receive the owning FinWizardForm.
 * The defaults do nothing, and OnPanelNext returns true, so a page that overrides nothing never
 * blocks advancing.
 */
namespace Galvira.FinTS.Admin
{
	using System.Windows.Forms;
	using System.Drawing;

	using Galvira.FinTS;
	using Galvira.FinTS.Online;

	public abstract class FinWizardPanel : Panel
	{
		private Label m_aHeadingLabel;
		private Label m_aContentLabel;
		private bool m_fFinish;
		
		public FinWizardPanel(string sHeading, string sContent)
		{
			Visible = false;
			ForeColor = FinUI.FormTextColor;
			BackColor = FinUI.FormFillColor; 
			Bounds = new Rectangle(0, 0, 468, 312);

			m_aHeadingLabel = new Label();
			m_aContentLabel = new Label();

			m_aHeadingLabel.Font = FinUI.HeadingTextFont;
			m_aHeadingLabel.ForeColor = FinUI.MainInstructionColor;
			m_aHeadingLabel.FlatStyle = FlatStyle.System;
			m_aHeadingLabel.Bounds = new Rectangle(16, 16, 436, 24);
			m_aHeadingLabel.Text = sHeading;

			m_aContentLabel.Font = FinUI.FormFont;
			m_aContentLabel.ForeColor = FinUI.FormTextColor;
			m_aContentLabel.FlatStyle = FlatStyle.System;
			m_aContentLabel.Bounds = new Rectangle(16, 40, 436, 32);
			m_aContentLabel.Text = sContent;

            // Setting Parent adds each label to this panel's Controls, so both are drawn inside
            // the page.
            m_aHeadingLabel.Parent = this;
            m_aContentLabel.Parent = this;
        }

		internal bool PanelFinish
		{
			get { return(m_fFinish); }
			set { m_fFinish = value; }
		}

		internal virtual void OnPanelEnter(FinWizardForm aWiz)
		{ }

		internal virtual void OnPanelActivate(FinWizardForm aWiz)
		{ }

		internal virtual void OnPanelDeactivate(FinWizardForm aWiz)
		{ }

		internal virtual bool OnPanelNext(FinWizardForm aWiz)
		{
			return(true);
		}
	}
}
