/*
 * Fills a scrollable host with a description label followed by a column of link labels. The links
 * cover a FilterDefinition's include rules, then its accepted values, then its exclude rules. Each
 * link's LinkTag records its item, its group (0, 1 or 2) and its index within that group. Clicking
 * a link calls the item's MatchesValue with the owner form. When that returns true, the link's
 * text is rebuilt with the same prefix. ValueEventArgs is a generic EventArgs that carries one
 * value.
 */
using calraFen;
using System;
using System.Windows.Forms;

public sealed class ValueEventArgs<T0> : EventArgs
{
    public T0 Value;

    public ValueEventArgs(T0 value)
    {
        Value = value;
    }
}
public sealed class LinkListPanel
{
    public LinkListPanel(Form owner, ScrollableControl parentControl)
    {
        // currentDefinition stays null until Populate is called.
        currentDefinition = null;
        ownerForm = owner;
        host = parentControl;
    }
    /// <summary>
    /// These localized separators prefix the second and later links of a group.
    /// </summary>
    string includeSeparator = ResourceStrings2.LocalizedText005();
    string excludeSeparator = ResourceStrings2.LocalizedText130();
    ScrollableControl host;
    Form ownerForm;
    FilterDefinition currentDefinition;

    public void Populate(FilterDefinition ToDisplayPanel)
    {
        currentDefinition = ToDisplayPanel;
        int Top = 4;
        int Left = 4;
        int Count = 0;
        string displayString = string.Empty;
        host.SuspendLayout();
        // Clearing the host discards the previous definition's labels; layout stays suspended
        // until all controls are added.
        host.Controls.Clear();
        Label DescriptionLabel = new Label();
        DescriptionLabel.Text = ToDisplayPanel.Description;
        DescriptionLabel.AutoSize = true;
        host.Controls.Add(DescriptionLabel);
        DescriptionLabel.SetBounds(2, Left, DescriptionLabel.Width, DescriptionLabel.Height);
        Top += DescriptionLabel.Height + 4;
        LinkLabel link;
        foreach (ComparisonFilter c in ToDisplayPanel.GetIncludeRules())
        {
            link = new LinkLabel();
            link.AutoSize = true;
            SetLinkText(link, displayString, c);
            link.Click += new EventHandler(OnLinkClick);
            link.SetBounds(Left, Top, link.Width, link.Height);
            link.Tag = new LinkTag(c, 0, Count);
            host.Controls.Add(link);
            Top += link.Height;
            // The first link of a group sits at x 4 with no prefix; later links are indented to 12
            // and get the separator prefix.
            Left = 12;
            displayString = includeSeparator + StringResolver.DecodeString(678239256);
            Count++;
        }
        // Left, the prefix and Count restart for each group, while Top keeps growing so the groups
        // stack vertically.
        Left = 4;
        displayString = string.Empty;
        Count = 0;
        LinkLabel debitLink;
        foreach (ActionBase c in ToDisplayPanel.GetAcceptedValues())
        {
            debitLink = new LinkLabel();
            debitLink.AutoSize = true;
            SetLinkText(debitLink, displayString, c);
            debitLink.Click += new EventHandler(OnLinkClick);
            debitLink.SetBounds(Left, Top, debitLink.Width, debitLink.Height);
            debitLink.Tag = new LinkTag(c, 1, Count);
            host.Controls.Add(debitLink);
            Top += debitLink.Height;
            Left = 12;
            // Accepted values use the include separator, the same as include rules.
            displayString = includeSeparator + StringResolver.DecodeString(678239256);
            Count++;
        }
        Left = 4;
        displayString = string.Empty;
        Count = 0;
        LinkLabel fixedLink;
        foreach (ComparisonFilter c in ToDisplayPanel.GetExcludeRules())
        {
            fixedLink = new LinkLabel();
            fixedLink.AutoSize = true;
            SetLinkText(fixedLink, displayString, c);
            fixedLink.Click += new EventHandler(OnLinkClick);
            fixedLink.SetBounds(Left, Top, fixedLink.Width, fixedLink.Height);
            fixedLink.Tag = new LinkTag(c, 2, Count);
            host.Controls.Add(fixedLink);
            Top += fixedLink.Height;
            Left = 12;
            // Only the exclude group uses excludeSeparator.
            displayString = excludeSeparator + StringResolver.DecodeString(678239256);
            Count++;
        }
        host.ResumeLayout();
    }

    void OnLinkClick(object sender, EventArgs e)
    {
        string displayString = string.Empty;
        LinkLabel link = (LinkLabel)sender;
        LinkTag tag = link.Tag as LinkTag;
        // The prefix is recomputed from the tag, because the first link of each group (Index 0)
        // never has one.
        if (tag.Item.MatchesValue(ownerForm))
        {
            if (tag.Index > 0)
            {
                if (tag.Group == 2) { displayString = excludeSeparator + StringResolver.DecodeString(678239256); }
                else { displayString = includeSeparator + StringResolver.DecodeString(678239256); }
            }
            SetLinkText(link, displayString, tag.Item);
        }
    }
    void SetLinkText(LinkLabel label, string prefix, FormattedValue value)
    {
        label.Text = prefix + value.FormatDisplay();
        // The link area starts at the item's placeholder position, shifted by the prefix length,
        // and spans the display text. A prefix of 4 characters, a placeholder at 6 and display
        // text "Amount" give LinkArea(10, 6).
        label.LinkArea = new LinkArea(value.FindPlaceholderIndex() + prefix.Length, value.GetDisplayText().Length);
        // Turning AutoSize off and on again makes the label re-measure for its new text.
        label.AutoSize = false;
        label.AutoSize = true;
    }
    /// <summary>
    /// The group is 0 for include rules, 1 for accepted values and 2 for exclude rules; Index is
    /// the position within that group.
    /// </summary>
    private sealed class LinkTag
    {
        public FormattedValue Item;
        public int Index;
        public int Group;

        public LinkTag(FormattedValue item, int group, int index)
        {
            Item = item;
            Group = group;
            Index = index;
        }
    }

}
