/*
 * Backs a combo-box field in a validation form. It holds the list items, maps a chosen display
 * text onto the field's extraction result, and remembers the display value seen before the first
 * selection. When the field's rule is a list rule, the items come from that rule's generated
 * values. Otherwise, RefreshItems raises the script helper's before-drop-down event and keeps the
 * current selection across it. ValidateField compares the remembered value with the current one,
 * raises the after-changed event on a difference, and then runs base validation.
 */
using CECommon.Interfaces;
using CECommon.Structures;
using CEActValidation;
using CEActValidation.Settings.ValidationRules;
using System.Collections.ObjectModel;
using System;
using System.Linq;
using CECommon.Documents;

namespace CyteNix.Data.Validation.FieldsViewModels;

public class FieldComboboxViewModel : FieldBaseViewModel
{
    public FieldComboboxViewModel(CEActValidation.Settings.ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
    {
        // Items are only generated for list rules here; for other rules the list stays empty until
        // RefreshItems is called.
        if (Settings is not null)
            RefreshItems();
    }

    /// <summary>
    /// Null until the setter of SelectedDisplayValue first runs; ValidateField overwrites it
    /// whenever it raises the changed event.
    /// </summary>
    private string OrgValue { get; set; }

    /// <summary>
    /// Null when the rule is not a ValidationRuleList, which selects the branch RefreshItems takes.
    /// </summary>
    public ValidationRuleList Settings => Field.ValidationRule as ValidationRuleList;

    private ObservableCollection<ValidationListItem> items;
    public ObservableCollection<ValidationListItem> Items
    {
        get
        {
            if (items is null)
                items = new ObservableCollection<ValidationListItem>();
            return items;
        }
    }

    public override string Class
    {
        get
        {
            // Selection styling wins over read-only, and read-only fields get no class whatever
            // their validity.
            if (IsSelection)
                return "field-combobox-selected";

            if (IsReadOnly)
                return "";

            return IsValid ? "field-combobox-valid" : "field-combobox-invalid";
        }
        set
        {
            base.Class = value;
        }
    }

    public void RefreshItems()
    {
        if (Settings is not null)
        {
            Settings.ListTypeObject.GenerateValues(Parent.Document, Parent.DocProcess, Settings.AllowEmptyField);
            // Clearing before copying keeps repeated refreshes from duplicating entries.
            Items.Clear();
            Settings.ListTypeObject.ValuesList.ForEach(p => Items.Add(p));
        }
        else
        {
            // The selection is read before the event and assigned again after it, so it is matched
            // against whatever items exist then.
            var selected = SelectedDisplayValue;
            Parent.BaseParent.ScriptEventHelper.ProcessBeforeComboBoxDropDown(Parent.Document, this, Parent.Settings.Name);
            SelectedDisplayValue = selected;
        }
    }

    public string SelectedDisplayValue
    {
        get
        {
            // Reading can add an item: a nonblank field whose display text is not listed gets
            // appended, so the box can show it.
            if (!Items.Any(p => !string.IsNullOrWhiteSpace(p.DisplayValue) && p.DisplayValue.Equals(Field.ExtractionResult.DisplayValue, StringComparison.OrdinalIgnoreCase)) && !string.IsNullOrWhiteSpace(Value))
                Items.Add(new ValidationListItem(Field.ExtractionResult.DisplayValue, Field.ExtractionResult.Value));

            return Field.ExtractionResult.DisplayValue;
        }
        set
        {
            // Make a backup of the value that was already in the field before changing it
            if (OrgValue is null)
                OrgValue = Field.ExtractionResult.DisplayValue ?? "";
            // Matching ignores case and skips items with blank display text, and the first match
            // wins.
            var index = Items.ToList().FindIndex(p => !string.IsNullOrWhiteSpace(p.DisplayValue) && p.DisplayValue.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                // Picking the same item in other casing does not set the modified flag.
                if (!Field.ExtractionResult.Value.Equals(Items[index].Value, StringComparison.OrdinalIgnoreCase) 
                    || !Field.ExtractionResult.DisplayValue.Equals(Items[index].DisplayValue, StringComparison.OrdinalIgnoreCase))
                    Field.ExtractionResult.IsValidationModified = true;

                Field.ExtractionResult.Value = Items[index].Value;
                Field.ExtractionResult.Alternatives.First().DisplayValue = Items[index].DisplayValue ?? Items[index].Value;
            }
            else if (string.IsNullOrWhiteSpace(value))
            {
                Field.ExtractionResult.Value = "";
                Field.ExtractionResult.Alternatives.First().DisplayValue = "";
            }
        }
    }

    public ComboboxContentTypes ContentType { get; internal set; }

    internal override void ValidateField(IDocumentProcess docProcess, bool moveToNextField = true)
    {
        // Unlike the setter, this comparison is case-sensitive. For example, with OrgValue "" and
        // display "X", the event fires and OrgValue becomes "X", so a second validation does not
        // fire it again.
        if ((string.IsNullOrWhiteSpace(OrgValue) && !string.IsNullOrWhiteSpace(Field.ExtractionResult.DisplayValue)) || OrgValue?.Equals(Field.ExtractionResult.DisplayValue) == false)
        {
            OrgValue = Field.ExtractionResult.DisplayValue;
            Parent.BaseParent.ScriptEventHelper.ProcessAfterFieldChanged(Parent.Document, Field.ExtractionResult, Parent.Settings.Name);
        }

        // A blank Value with a display text takes that text before base validation runs.
        if (string.IsNullOrWhiteSpace(Field.ExtractionResult.Value) && !string.IsNullOrWhiteSpace(Field.ExtractionResult.DisplayValue))
            Field.ExtractionResult.Value = Field.ExtractionResult.DisplayValue;
        base.ValidateField(docProcess, moveToNextField);
    }
}
