/*
 * A base wizard that keeps its pages in a TabControl but shows one page at a time by moving that
 * page's controls onto the form. The pageChanged delegate runs UpdateNavigation and then ShowPage
 * on every switch. Next checks CanLeavePage before advancing, while Back moves to PreviousIndex
 * without any check. Finish requires CanLeavePage to pass for the current page and every page
 * after it. Subclasses can override NextIndex, PreviousIndex, CanLeavePage and OnPageShown.
 */
using System;
using System.Collections;
using System.Windows.Forms;

public class TabWizardForm : Form {

    protected Button finishButton;
    protected Button nextButton;
    protected Button backButton;
    protected Button closeButton;
    protected TabControl tabPages;

    /// <summary>
    /// Index of the page whose controls are on the form. ShowDialogAt sets it before the dialog
    /// loads, so Load starts there.
    /// </summary>
    int currentIndex;

    /// <summary>
    /// A multicast delegate built in the constructor. Because UpdateNavigation runs before
    /// ShowPage, one invoke updates the buttons and swaps the content.
    /// </summary>
    protected PageChangedHandler pageChanged;
    protected bool backEnabled = true;
    protected string titlePrefix = string.Empty;
    protected CollapsiblePanel2 helpPanel;

    ArrayList pageFlags;

    private System.ComponentModel.Container components;

    #region Windows Form-Designer generierter Code

    public delegate void PageChangedHandler(int pageIndex);

    public TabWizardForm() {
        InitializeComponent();

        pageChanged = new PageChangedHandler (this.UpdateNavigation);
        pageChanged += new PageChangedHandler (this.ShowPage);
    }

    private PageChangedHandler GetPageChangedHandler() {
        return pageChanged;
    }
    
    protected void NotifyPageChanged() {
        if (tabPages.TabCount > 0) {
            // Detaching the TabControl keeps the tab strip off the form, so the pages only hold
            // controls between visits.
            tabPages.Parent = null;
            GetPageChangedHandler().Invoke(GetCurrentIndex());
        }
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent() {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TabWizardForm));
        this.finishButton = new System.Windows.Forms.Button();
        this.nextButton = new System.Windows.Forms.Button();
        this.backButton = new System.Windows.Forms.Button();
        this.closeButton = new System.Windows.Forms.Button();
        this.tabPages = new System.Windows.Forms.TabControl();
        this.helpPanel = new CollapsiblePanel2();
        this.SuspendLayout();
        // 
        // NextButton
        // 
        resources.ApplyResources(this.finishButton, "NextButton");
        this.finishButton.Name = "NextButton";
		this.finishButton.Click += new System.EventHandler((object _1, System.EventArgs _2) => {
            for (int i = GetCurrentIndex(); i < tabPages.TabCount; i++) {
                if (CanLeavePage (i) == false)
                    return;
            }

            this.DialogResult = DialogResult.OK;
            this.Close();
        });
        // 
        // PrevButton
        // 
        resources.ApplyResources(this.nextButton, "PrevButton");
        this.nextButton.Name = "PrevButton";
        this.nextButton.Click += new System.EventHandler(this.NextButtonClick);
        // 
        // FinishButton
        // 
        resources.ApplyResources(this.backButton, "FinishButton");
        this.backButton.Name = "FinishButton";
        this.backButton.Click += new System.EventHandler((object _1, System.EventArgs _2) => {
            GetPageChangedHandler().Invoke(PreviousIndex(currentIndex));
        });
        // 
        // CancelButton
        // 
        resources.ApplyResources(this.closeButton, "CancelButton");
        this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.closeButton.Name = "CancelButton";
        this.closeButton.Click += new System.EventHandler(this.CloseButtonClick);
        // 
        // wizardTabs
        // 
        resources.ApplyResources(this.tabPages, "wizardTabs");
        this.tabPages.Name = "wizardTabs";
        this.tabPages.SelectedIndex = 0;
        // 
        // label2
        // 
        resources.ApplyResources(this.helpPanel, "label2");
        this.helpPanel.SetExpandable(false);
        this.helpPanel.Name = "label2";
        this.helpPanel.Text = null;
        // 
        // WizardDialog
        // 
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.helpPanel);
        this.Controls.Add(this.closeButton);
        this.Controls.Add(this.nextButton);
        this.Controls.Add(this.finishButton);
        this.Controls.Add(this.backButton);
        this.Controls.Add(this.tabPages);
        this.Name = "WizardDialog";
        this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
        this.Load += new System.EventHandler((object _1, System.EventArgs _2) => {
            if (tabPages.TabCount > 0) {
                NotifyPageChanged ();
                int step = GetCurrentIndex ();
                for (int i = 0; i <= step; i++)  {
                    ShowPage (i);
                    if (i > 0)
                        CanLeavePage (i);
                }
            }
		});
        this.ResumeLayout(false);
    }
    #endregion

    public virtual int NextIndex(int step) {
        return ++step;
    }

    public virtual int PreviousIndex(int step) {
        return --step;
    }

    void NextButtonClick(object Sender, System.EventArgs e) {
        // Checks apply only when moving forward, and the handler gets whatever NextIndex returns.
        if (CanLeavePage(currentIndex))
            GetPageChangedHandler().Invoke(NextIndex(currentIndex));
    }

    protected void UpdateNavigation(int step) {
        if (step == 0) {
            this.backButton.Enabled = false;
        } else if (backEnabled) {
            this.backButton.Enabled = true;
        } else {
            this.backButton.Enabled = false;
        }
        // Next turns off on the last tab; with five tabs, step 4 disables it.
        if (step == tabPages.TabCount - 1) {
            this.nextButton.Enabled = false;
        } else {
            this.nextButton.Enabled = true;
        }
    }

    protected virtual void ShowPage(int step) {
        // oldStep is kept because currentIndex is overwritten before controls go back to the page
        // being left.
        int oldStep = currentIndex;
        currentIndex = step;
        // A negative step is stored but changes nothing on screen.
        if (currentIndex >= 0) {
            //Set Dialog Caption
            if (string.IsNullOrEmpty(titlePrefix)) {
                this.Text = tabPages.TabPages[step].Text;
            } else {
                this.Text = titlePrefix + ": " + tabPages.TabPages[step].Text;
            }
            // Controls moved onto the form carry Tag true, and they are put back into the old
            // page. The pass repeats until it finds no tagged control left on the form.
            if (oldStep != currentIndex) {
                bool found = true;
                while (found) {
                    found = false;
                    for (int i = this.Controls.Count - 1; i >= 0; --i) {
                        Control c = this.Controls[i];
                        if (c.Tag is bool && ((bool)c.Tag)) {
                            tabPages.TabPages[oldStep].Controls.Add(c);
                            found = true;
                        }
                    }
                }
            }
            // This runs after the old controls are returned but before the new page's controls
            // move, so overrides still see them on the tab page.
            OnPageShown(step);

            //Add Controls
            while (tabPages.TabPages[step].Controls.Count > 0) {
                Control c = tabPages.TabPages[step].Controls[0];
                // Tag true marks the control for return on the next switch. Adding it to the form
                // takes it out of the page, so the loop ends once the page is empty.
                c.Tag = true;
                this.Controls.Add(c);
            }

            //adapt buttons
            UpdateNavigation(step);
        }
    }

    void CloseButtonClick(object Sender, System.EventArgs e) {
        this.DialogResult = closeButton.DialogResult;
        this.Close();
    }

    protected virtual bool CanLeavePage(int step) {
        return true;
    }

    public int GetCurrentIndex() {
        return currentIndex;
    }

    protected virtual void OnPageShown(int step) {
    }

    /// <summary>
    /// Only presets the starting page. The Load handler then shows pages 0 through step in order
    /// and runs CanLeavePage on each page after the first.
    /// </summary>
    public DialogResult ShowDialogAt(IWin32Window owner, int step) {
        currentIndex = step;
        return this.ShowDialog(owner);
    }

    public void ResetFlagsFrom(int step) {
        // Clears entries from step to the end; it does nothing while pageFlags is null or has no
        // entry at step.
        if (pageFlags != null && pageFlags.Count > step) {
            for (int i = step; i < pageFlags.Count; i++) {
                pageFlags[i] = false;
            }
        }
    }

    public void SetBackEnabled(bool available) {
        backEnabled = available;
    }
}
