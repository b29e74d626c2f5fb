using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace calraFen
{
    public sealed class SuggestionListControl : UserControl
    {
        private EventHandler itemClicked;

        private System.ComponentModel.IContainer components;
        private ListBox listBox;

        public AutoCompleteStringCollection suggestions = new AutoCompleteStringCollection();

        public SuggestionListControl()
        {
            InitializeComponent();
        }

        public void AddItemClicked(EventHandler handler)
        {
            EventHandler current = itemClicked;
            EventHandler previous;
            do {
                previous = current;
                EventHandler combined = (EventHandler)System.Delegate.Combine(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref itemClicked, combined, previous);
            } while (current != previous);
        }

        public void RemoveItemClicked(EventHandler handler)
        {
            EventHandler current = itemClicked;
            EventHandler previous;
            do {
                previous = current;
                EventHandler remaining = (EventHandler)System.Delegate.Remove(previous, handler);
                current = System.Threading.Interlocked.CompareExchange(ref itemClicked, remaining, previous);
            } while (current != previous);
        }

        public void SelectNext()
        {
            if (listBox.SelectedIndex < listBox.Items.Count - 1) {
                listBox.SelectedIndex += 1;
            }
        }

        public void SelectPrevious()
        {
            if (listBox.SelectedIndex > 0) {
                listBox.SelectedIndex -= 1;
            }
        }

        public void PageUp()
        {
            if (listBox.SelectedIndex > 0) {
                listBox.SelectedIndex -= 1;
            }
            int index = listBox.SelectedIndex - listBox.Height / listBox.ItemHeight;
            if (index < 0) {
                index = 0;
            }
            listBox.SelectedIndex = index;
        }

        public void PageDown()
        {
            int index = listBox.SelectedIndex + listBox.Height / listBox.ItemHeight;
            if (index >= listBox.Items.Count) {
                index = listBox.Items.Count - 1;
            }
            listBox.SelectedIndex = index;
        }

        public void SelectFirst()
        {
            listBox.SelectedIndex = 0;
        }

        public void SelectLast()
        {
            listBox.SelectedIndex = listBox.Items.Count - 1;
        }

        public string GetSelectedText()
        {
            if (listBox.SelectedItem != null) {
                return listBox.SelectedItem.ToString();
            }
            return string.Empty;
        }

        public void FilterItems(string filter)
        {
            filter = filter.ToLowerInvariant();
            listBox.BeginUpdate();
            listBox.Items.Clear();
            listBox.IntegralHeight = false;
            foreach (string item in suggestions) {
                if (string.IsNullOrEmpty(filter) || item.ToLowerInvariant().Contains(filter)) {
                    listBox.Items.Add(item);
                }
            }
            {
                int height = listBox.Items.Count * listBox.ItemHeight + listBox.Margin.Vertical;
                listBox.Height = height > 150 ? 150 : height;
                listBox.EndUpdate();
                listBox.Refresh();
                if (listBox.Items.Count > 0) {
                    listBox.SelectedIndex = 0;
                }
            }
        }

        public int GetListHeight()
        {
            return listBox.Height;
        }

        public int GetItemCount()
        {
            return listBox.Items.Count;
        }

        private void OnListMouseClick(object sender, MouseEventArgs e)
        {
            if (listBox.SelectedIndex > -1 && itemClicked != null) {
                itemClicked(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            listBox = new ListBox();
            this.SuspendLayout();

            listBox.Anchor = (AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right;
            listBox.BorderStyle = BorderStyle.FixedSingle;
            listBox.FormattingEnabled = true;
            listBox.Location = new System.Drawing.Point(0, 0);
            listBox.Name = StringResolver.DecodeString(678264816);
            listBox.Size = new System.Drawing.Size(165, 93);
            listBox.TabIndex = 0;
            listBox.MouseClick += OnListMouseClick;

            AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(listBox);
            this.Name = StringResolver.DecodeString(678250681);
            this.Size = new System.Drawing.Size(165, 107);
            this.ResumeLayout(false);

        }
    }
}
