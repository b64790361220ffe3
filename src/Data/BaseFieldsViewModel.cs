/*
 * Holds the field view models shown on a validation form and rebuilds them when the bound data
 * changes. Assigning Document to a document-level form, or DocProcess to a batch-level form, calls
 * the subclass's GenerateFieldsCollection with that object's extraction results. AddFields lets
 * subclasses turn each configured field into a view model: table fields are grouped under one
 * table view model, and other fields become a checkbox, combobox or textbox view model. Assigning
 * a document also raises the script document-loaded event once per document id, tracked in a set
 * on the parent batch view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CECommon.Settings;
using CEActValidation;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CEImport;
using static CECommon.ValidationTypes;
using CyteNix.Data.Validation.FieldsViewModels;
using CEScriptObjects;

namespace CyteNix.Data
{
    /// <summary>
    /// Lowest level Abstract Field View Model
    /// </summary>
    public abstract class BaseFieldsViewModel
    {
        private List<DesignTabItem> tabItems;
        internal WorkflowDocument document;
        private IDocumentProcess docProcess;
        protected List<FieldBaseViewModel> fields;
        protected bool isDisposed;
        public System.Text.StringBuilder StringBuilder = new System.Text.StringBuilder();

        public BaseBatchViewModel BaseParent { get; set; }

        internal abstract void MoveToNextField();
        internal abstract void ExecuteLookupValidationRule(ValidationRuleLookup rule, int alternativeIndex = 0);
        internal abstract void ExecuteLookupDatabaseClosed(SCLookupResult res);
        internal abstract void ExecuteLookupScriptClosed(SCLookupResult res);
        internal abstract void ExecuteLookupValidationRuleClosed(SCLookupResult res);
        internal abstract void ExecuteLookupDatabase(ValidationFormLookupBaseDatabase db, string dialogTitle);
        internal abstract void ButtonClicked(string name);
        internal abstract void GenerateFieldsCollection(IExtractionResults results);
        internal abstract void ExecuteLookup(ValidationFormLookupButton button);

		/// <summary>
		/// Selected field property abstract implementation
		/// </summary>
		public abstract FieldBaseViewModel SelectedField { get; set; }
        public IAlternative LastValidatedAlternative { get; set; }
        /// <summary>
        /// Created on first read, so this getter never returns null.
        /// </summary>
        public List<DesignTabItem> TabItems => tabItems??=new List<DesignTabItem>();
        public List<ValidationFormTab> Tabs { get; set; }
        public DesignTabItem SelectedTabItem { get; set; }
        public int SelectedTabIndex { get; set; }

        public WorkflowDocument Document
        {
            get => document;
            set
            {
                // Reassigning the current document returns here, so it neither regenerates fields
                // nor raises the loaded event again.
                if (document == value) return;
                document = value;
                if (document != null)
                {
                    // Only document-level forms rebuild their fields here; batch-level forms
                    // rebuild them from DocProcess.
                    if (FieldType == FieldTypes.Document && value!= null)
                    {
                        GenerateFieldsCollection(document.ExtractionResults);
                    }

                    // The id is recorded on the parent before the script runs, so going back to a
                    // document already seen skips the script. For example, moving A → B → A raises
                    // the event for A only once.
                    if (Settings != null && !BaseParent.DocumentLoadedProcessedIds.Contains(document.DocumentId))
                    {
                        BaseParent.DocumentLoadedProcessedIds.Add(document.DocumentId);
                        BaseParent.ScriptEventHelper.ProcessDocumentLoaded(value, Settings.Name);
                    }
                }
            }
        }

        public IDocumentProcess DocProcess
        {
            get => docProcess;
            set
            {
                if (docProcess == value) return;
                docProcess = value;
                if (FieldType == FieldTypes.Batch && value != null)
                {
                    GenerateFieldsCollection(docProcess.ExtractionResults);
                }
            }
        }

        public ValidationSettings Settings { get; set; }

        public FieldTypes FieldType { get; set; }

        internal void RefreshAllFields()
        {
            // Instead of refreshing fields one by one, asks the parent to re-render the whole
            // Fields region.
            BaseParent.StateHasChanged.Invoke(ViewRegions.Fields);
        }

        internal void RefreshAllComboboxItems()
        {
	        // Filtering by type first keeps the cast in the foreach valid.
	        var fs = Fields.Where(p=> p is FieldComboboxViewModel);
            foreach (FieldComboboxViewModel f in fs)
            {
                f.RefreshItems();
            }
        }

        public List<FieldBaseViewModel> Fields => fields ??= new List<FieldBaseViewModel>();

        protected void AddFields(IExtractionResults results, ValidationField fieldVal, ValidationFormTemplate template, int tabIndex)
        {
            // Matches the extraction result by field name, ignoring case, so "InvoiceNo" matches
            // "invoiceno". The first match wins, and if nothing matches, nothing is added.
            var field = results.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));
            if (fieldVal != null && field != null)
            {
                // The result is linked even when the field is hidden, so hidden fields still carry
                // their extraction result.
                fieldVal.ExtractionResult = field;
                if (fieldVal.IsVisible)
                {
                    // Fields that belong to a template table share one FieldTableViewModel per
                    // table Id. The first such field creates it and later ones are appended. The
                    // return skips the per-type switch, and tabIndex is not applied to tables.
                    var table = template.GetFieldTable(field.ExtractionField.Name);
                    if (table != null)
                    {
                        if (Fields.FirstOrDefault(p => p is FieldTableViewModel m && m.Settings.Id == table.Id) is not FieldTableViewModel fieldTable)
                        {
                            fieldTable = new FieldTableViewModel(table, this);
                            fields.Add(fieldTable);
                        }

                        fieldTable.ValidationFields.Add(fieldVal);
                        return;
                    }

                    // Any design type other than Checkbox or Combobox gets a textbox.
                    switch (fieldVal.DesignFieldType)
                    {
                        case DesignFieldTypes.Checkbox:
                            Fields.Add(new FieldCheckboxViewModel(fieldVal, this) { TabIndex = tabIndex });
                            break;
                        case DesignFieldTypes.Combobox:
                            Fields.Add(new FieldComboboxViewModel(fieldVal, this) { TabIndex = tabIndex });
                            break;
                        default:
                            Fields.Add(new FieldTextboxViewModel(fieldVal, this) { TabIndex = tabIndex });
                            break;
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // This goes through the setter, but a null value only clears the field and
                // triggers no regeneration or script event.
                Document = null;
                Settings = null;
                // Each field is disposed before the list is cleared and dropped; a later read of
                // Fields creates a new empty list.
                Fields?.ForEach(p => p.Dispose());
                Fields?.Clear();
                fields = null;

                BaseParent = null;
            }

            // Set whether or not disposing is true, so any later call returns at the guard.
            isDisposed = true;
        }
    }
}
