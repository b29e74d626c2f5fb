using System;
using System.Linq;
using System.Windows.Forms;
using calraFen;

public sealed class TagFilterAction : ActionBase {

    public TagFilterAction() {
    }

    public TagFilterAction(object value) {
        this.tagColumn = ResourceStrings2.LocalizedText239();
        this.tagCaption = ResourceStrings2.LocalizedText001();
        this.tagValue = value;
    }

    public override void ApplyToEntry(object target) {
        Data.EntriesRow erow = target as Data.EntriesRow;
        if (erow != null && IsString() && ! string.IsNullOrEmpty (tagValue.ToString ()) && ! erow.Tags ().Contains (tagValue.ToString ())) {
            Data.TagsRow tagsRow = AppData.Database.GetReportsTable().NewTagsRow ();
            tagsRow.EntryID = erow.ID;
            tagsRow.TagName = tagValue.ToString ();
            AppData.Database.GetReportsTable().AddTagsRow(tagsRow);
        }
    }

    public override bool Edit (object owner) {
        Form ownerForm = (Form)owner;
        //Open Editor Dialog
        EditTagDialog dialog =  new EditTagDialog();
        if (dialog.ShowDialog (ownerForm, IsString() ? tagValue.ToString() : String.Empty) == DialogResult.OK) {
            tagValue = dialog.Value;
            return true;
        }
        return false;
    }

    public override string GetDisplayText() {
        if (IsString()) {
            return tagValue.ToString ();
        }
        return base.GetDisplayText();
    }

    public override object Clone() {
        return new TagFilterAction (this.tagValue);
    }
}
