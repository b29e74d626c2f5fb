/*
 * An action that adds its string value as a tag on an entry row, edited through EditTagDialog and
 * displayed as the tag text. ApplyToEntry skips rows of other types, empty values, and tags the
 * entry already has.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using calraFen;

public sealed class TagFilterAction : ActionBase {

    public TagFilterAction() {
    }

    public TagFilterAction(object value) {
        this.emptyText = ResourceStrings2.LocalizedText239();
        this.displayFormat = ResourceStrings2.LocalizedText001();
        this.value = value;
    }

    public override void ApplyToEntry(object target) {
        Data.EntriesRow erow = target as Data.EntriesRow;
        if (erow != null && IsString() && ! string.IsNullOrEmpty (value.ToString ()) && ! erow.Tags ().Contains (value.ToString ())) {
            Data.TagsRow tagsRow = AppData.Database.GetReportsTable().NewTagsRow ();
            tagsRow.EntryID = erow.ID;
            tagsRow.TagName = value.ToString ();
            AppData.Database.GetReportsTable().AddTagsRow(tagsRow);
        }
    }

    public override bool Edit (object owner) {
        Form ownerForm = (Form)owner;
        //Open Editor Dialog
        EditTagDialog dialog =  new EditTagDialog();
        // The dialog starts from the current value only when it is a string. Cancel keeps the old
        // value and returns false.
        if (dialog.ShowDialog (ownerForm, IsString() ? value.ToString() : String.Empty) == DialogResult.OK) {
            value = dialog.Value;
            return true;
        }
        return false;
    }

    public override string GetDisplayText() {
        if (IsString()) {
            return value.ToString ();
        }
        return base.GetDisplayText();
    }

    public override object Clone() {
        // Goes through the value constructor, so the localized texts are reloaded rather than
        // copied.
        return new TagFilterAction (this.value);
    }
}
