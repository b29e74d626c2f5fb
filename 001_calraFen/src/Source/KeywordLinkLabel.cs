/*
 * A LinkLabel that turns keywords from linkTexts into links inside its Text, each link carrying
 * the linkValues entry at the same position as its data. Both lists are set as comma-separated
 * strings. The links are rebuilt whenever either list, the enabled flag or the Text changes.
 */
using calraFen;
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// A link label that turns the given keywords of its text into links
/// </summary>
public sealed class KeywordLinkLabel : LinkLabel
{
    private string[] linkValues;
    private string[] linkTexts;
    private IContainer components;
    private bool linksEnabled = true;

    public KeywordLinkLabel()
    {
        InitializeComponent();
        LinkBehavior = LinkBehavior.HoverUnderline;
        LinkColor = Theme.colorTable.GetLinkColor();
    }

    public bool AreLinksEnabled()
    {
        return linksEnabled;
    }

    public void SetLinksEnabled(bool value)
    {
        linksEnabled = value;
        UpdateLinks();
    }

    public string GetLinkValues()
    {
        if (linkValues == null)
        {
            return string.Empty;
        }
        return string.Join(StringResolver.DecodeString(678252957), linkValues);
    }

    public void SetLinkValues(string value)
    {
        // Splitting on commas keeps any surrounding spaces as part of each entry.
        linkValues = value.Split(new char[] { ',' });
        UpdateLinks();
        this.Invalidate();
    }

    private void UpdateLinks()
    {
        Links.Clear();
        // Links are built only when both lists exist and have equal counts; otherwise the label
        // has no links.
        if (!AreLinksEnabled() || linkValues == null || linkTexts == null || linkValues.Length != linkTexts.Length)
        {
            return;
        }
        int position = 0;
        // Keywords are searched case-insensitively and in list order, each starting after the
        // previous match. A keyword that is not found is skipped and the search position is kept.
        // For the text "Open file now" with keywords "file,open", "file" matches at 5, then "open"
        // is searched from 9, so only one link is created.
        for (int i = 0; i < linkTexts.Length; i++)
        {
            string keyword = linkTexts[i].ToLowerInvariant();
            int previous = position;
            position = this.Text.ToLowerInvariant().IndexOf(keyword, position);
            if (position > -1)
            {
                Links.Add(position, keyword.Length, linkValues[i]);
                position += keyword.Length;
            }
            else
            {
                position = previous;
            }
        }
    }

    protected override void OnTextChanged(EventArgs e)
    {
        base.OnTextChanged(e);
        UpdateLinks();
    }

    public string GetLinkTexts()
    {
        if (linkTexts == null)
        {
            return string.Empty;
        }
        return string.Join(StringResolver.DecodeString(678252957), linkTexts);
    }

    public void SetLinkTexts(string value)
    {
        linkTexts = value.Split(new char[] { ',' });
        UpdateLinks();
        this.Invalidate();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
    }
}
