/*
 * A fixed-size about dialog whose layout and texts come from resources. Its button closes the
 * form, and its link label opens a web page through Process.Start.
 */
using System;
using System.Windows.Forms;

public sealed class AboutForm2 : Form
{
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button button_next;
    private System.Windows.Forms.LinkLabel linkLabel_email;
    private System.Windows.Forms.Label label_sourcecode;
    private CollapsiblePanel2 labelTextBox_license;

    public AboutForm2()
    {
        InitializeComponent();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AboutForm2));
        this.button_next = new System.Windows.Forms.Button();
        this.linkLabel_email = new System.Windows.Forms.LinkLabel();
        this.label_sourcecode = new System.Windows.Forms.Label();
        this.labelTextBox_license = new CollapsiblePanel2();
        this.SuspendLayout();
        // 
        // button_next
        // 
        resources.ApplyResources(this.button_next, "button_next");
        this.button_next.Name = "button_next";
        this.button_next.UseVisualStyleBackColor = true;
        this.button_next.Click += new System.EventHandler((object sender, EventArgs e)=>{ this.Close(); });
        // 
        // linkLabel_email
        // 
        resources.ApplyResources(this.linkLabel_email, "linkLabel_email");
        this.linkLabel_email.LinkColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(66)))), ((int)(((byte)(146)))));
        this.linkLabel_email.Name = "linkLabel_email";
        this.linkLabel_email.TabStop = true;
        this.linkLabel_email.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler((object sender, LinkLabelLinkClickedEventArgs e)=>{ System.Diagnostics.Process.Start("http://www.project.example/"); });
        // 
        // label_sourcecode
        // 
        resources.ApplyResources(this.label_sourcecode, "label_sourcecode");
        this.label_sourcecode.Name = "label_sourcecode";
        // 
        // labelTextBox_license
        // 
        resources.ApplyResources(this.labelTextBox_license, "labelTextBox_license");
        this.labelTextBox_license.SetExpandable(false);
        this.labelTextBox_license.Name = "labelTextBox_license";
        this.labelTextBox_license.Text = null;
        // 
        // AboutForm2
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.Controls.Add(this.labelTextBox_license);
        this.Controls.Add(this.label_sourcecode);
        this.Controls.Add(this.linkLabel_email);
        this.Controls.Add(this.button_next);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "InfoForm";
        this.ShowInTaskbar = false;
        this.ResumeLayout(false);
        this.PerformLayout();

    }
}
