/*
 * Builds and drives the field list of one validation form, for either the batch or the document
 * level, chosen by FieldType. GenerateFieldsCollection walks the form template and feeds each
 * field's settings to AddFields, then attaches extraction results and builds the tables.
 * MoveToNextField moves the selection to the next field that is invalid or modified but not
 * forced. When no such field is left, it hands over to the parent batch view model to open the
 * next document. Lookup dialogs work in pairs: an Execute method builds the dialog and stores the
 * active rule or database, and the matching Closed method reads that state back to write the
 * picked row into the fields.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using CEActExtraction.DbTypes;
using CEActExtraction.Settings.ExtractionTypes;
using CEActValidation;
using CEActValidation.Settings;
using CEActValidation.Settings.ValidationRules;
using CECommon.Structures;
using CEScriptObjects;
using CyteNix.Data.Validation;

namespace CyteNix.Data.Validation.FieldsViewModels;

public class FieldsViewModel : BaseFieldsViewModel, IDisposable
{
    #region Constructor operations

    public FieldsViewModel()
    {

    }

    /// <summary>
    /// Creates the view model for one document. A parent whose ScriptEventHelper is not a
    /// ScriptEventHelperV makes the cast throw. The RefreshFields subscription made here is removed
    /// in Dispose.
    /// </summary>
    public FieldsViewModel(WorkflowDocument doc, ValidationSettings settings, ValidationBatchViewModel parent, FieldTypes fieldType)
    {
        Document = doc;
        Settings = settings;
        FieldType = fieldType;
        BaseParent = parent;
        ((ScriptEventHelperV)parent.ScriptEventHelper).RefreshFields += ScriptEventHelper_RefreshFields;
    }

    #endregion

    #region Lookup Dialog

    /// <summary>
    /// Rule of the validation-rule lookup dialog that is open now. ExecuteLookupValidationRule sets
    /// it, and ExecuteLookupValidationRuleClosed reads it and then resets it to null.
    /// </summary>
    private ValidationRuleLookup ActiveLookupDialogRule { get; set; }

    /// <summary>
    /// Database lookup that is open now. ExecuteLookupDatabase sets it, and
    /// ExecuteLookupDatabaseClosed reads its field mappings and then resets it.
    /// </summary>
    private ValidationFormLookupBaseDatabase ActiveLookupDialogDatabase { get; set; }

    /// <summary>
    /// Index of the extraction alternative the open rule lookup was started for. The closed handler
    /// writes the picked row back into this same alternative.
    /// </summary>
    private int ActiveLookupDialogAlternativeIndex { get; set; }

    #endregion

    #region Public operations

    private void ScriptEventHelper_RefreshFields()
    {
    }

    private FieldBaseViewModel selectedField;

    /// <summary>
    /// Selected field of the form. The setter clears IsSelection on the old field, points the image
    /// viewer at the new one and sets IsSelection on it. It then redraws the fields region.
    /// </summary>
    public override FieldBaseViewModel SelectedField
    {
        get => selectedField;
        set
        {
            // Assigning the field that is already selected does nothing, so no redraw and no item
            // reload take place.
            if (selectedField != value)
            {
                if (selectedField != null)
                {
                    selectedField.IsSelection = false;
                }

                ((ValidationBatchViewModel)BaseParent).ImageViewerViewModel.Field = value;

                selectedField = value;

                if (value != null)
                {
                    value.IsSelection = true;
                }

                // Dynamiskt ladda nya fält (categories)
                if (selectedField is FieldComboboxViewModel { Settings: null } fieldComboboxViewModel)
                {
                    // A combobox with no Settings reloads its items each time it becomes the
                    // selected field.
                    fieldComboboxViewModel.RefreshItems();
                }

                BaseParent.StateHasChanged?.Invoke(ViewRegions.Fields);
            }
        }
    }

    /// <summary>
    /// Rebuilds Fields and Tabs from scratch. The Batch field type uses the batch field list and
    /// template, and every other value uses the document ones.
    /// </summary>
    internal override void GenerateFieldsCollection(IExtractionResults results)
    {
        StringBuilder.Clear();
        Fields.Clear();

        List<ValidationField> fields;

        // Template items find their field definitions by name, ignoring case. For example, a
        // template field "INVOICE" matches a definition named "Invoice". First throws if the
        // template names a field that has no definition.
        fields = FieldType switch
        {
            FieldTypes.Batch => Settings.BatchValFields,
            _ => Settings.DocumentValFields
        };

        ValidationFormTemplate template = FieldType switch
        {
            FieldTypes.Batch => Settings.BatchTemplate,
            _ => Settings.DocumentTemplate
        };

        // With null results no field view models are created. The template tabs are still copied
        // to Tabs at the end.
        if (results != null)
        {
            // Zero-based position of the tab being walked. It is passed to AddFields, so each
            // field knows its tab: fields on the second tab get 1.
            int tabIndex = 0;

            foreach (ValidationFormTab tab in template.Tabs)
            {
                foreach (ValidationFormBaseItem item in tab.Items)
                {
                    switch (item)
                    {
                        case ValidationFormField field:
                            AddFields(results, fields.First(p => p.Name.Equals(field.Name, StringComparison.InvariantCultureIgnoreCase)), template, tabIndex);
                            break;
                        // Tables are skipped here, wherever they sit in the template.
                        case ValidationFormTable:
                            break;
                        // Fields can sit on a tab, inside a combiner, inside an expander, or
                        // inside a combiner nested in an expander. Each of these paths ends in the
                        // same AddFields call.
                        case ValidationFormCombiner combiner:
                        {
                            foreach (ValidationFormBaseItem combinerItem in combiner.Items)
                            {
                                switch (combinerItem)
                                {
                                    case ValidationFormTable:
                                        break;
                                    case ValidationFormField innerField:
                                        AddFields(results, fields.First(p => p.Name.Equals(innerField.Name, StringComparison.InvariantCultureIgnoreCase)), template, tabIndex);
                                        break;
                                }
                            }

                            break;
                        }
                        case ValidationFormExpander expander:
                        {
                            foreach (ValidationFormBaseItem expanderItem in expander.Items)
                            {
                                switch (expanderItem)
                                {
                                    case ValidationFormTable:
                                        break;
                                    case ValidationFormField innerfield:
                                        AddFields(results, fields.First(p => p.Name.Equals(innerfield.Name, StringComparison.InvariantCultureIgnoreCase)), template, tabIndex);
                                        break;
                                    case ValidationFormCombiner combiner2:
                                    {
                                        foreach (ValidationFormBaseItem combinerItem in combiner2.Items)
                                        {
                                            switch (combinerItem)
                                            {
                                                case ValidationFormTable:
                                                    break;
                                                case ValidationFormField innerfield2:
                                                    AddFields(results, fields.First(p => p.Name.Equals(innerfield2.Name, StringComparison.InvariantCultureIgnoreCase)), template, tabIndex);
                                                    break;
                                            }
                                        }

                                        break;
                                    }
                                }
                            }

                            break;
                        }
                    }
                }

                tabIndex++;
            }
        }

        // Attaches each field definition to the extraction result of the same name, ignoring case.
        // A definition with no matching result keeps its current ExtractionResult. With null
        // results no definition is changed.
        foreach (ValidationField fieldVal in fields)
        {
            IExtractionResult match = results?.Results.FirstOrDefault(p => p.ExtractionField.Name.Equals(fieldVal.Name, StringComparison.InvariantCultureIgnoreCase));
            if (fieldVal != null && match != null)
                fieldVal.ExtractionResult = match;
        }

        // Tables build their rows only after all results are attached above.
        Fields.Where(p => p is FieldTableViewModel).Select(p => p as FieldTableViewModel).ToList().ForEach(p => p.GenerateTable());

        // Tabs is set last, after every field of every tab has been created.
        Tabs = template.Tabs.ToList();
    }

    /// <summary>
    /// Finds the first field that is invalid or modified and not forced. It either selects that
    /// field or, when none is left, closes out the document and moves on.
    /// </summary>
    internal override void MoveToNextField()
    {
        FieldBaseViewModel firstInvalidField = Fields.FirstOrDefault(p => ((!p.IsValid) || p.IsModified) && !p.IsForced);

        // A table that may not be empty and has no rows becomes invalid. Each of its column fields
        // gets an unconfirmed alternative that carries a translated "table cannot be empty" error,
        // and the table is rebuilt so that the error shows.
        if (firstInvalidField is FieldTableViewModel { Settings.AllowEmptyTable: false } fieldTableViewModel && !fieldTableViewModel.Rows.Any())
        {
            foreach (ValidationField field in fieldTableViewModel.ValidationFields)
            {
                field.ExtractionResult.Alternatives.Add(new Alternative
                {
                    IsValidationConfirmed = false,
                    ErrDescription = BaseParent.GetTranslation("Message_TableCannotBeEmpty")
                });
            }

            fieldTableViewModel.GenerateTable();
        }

        // The search goes down into the table, so a single invalid cell is picked rather than the
        // whole table.
        if (firstInvalidField is FieldTableViewModel invalidTable)
            firstInvalidField = invalidTable.FirstInvalidField;

        // If the next field is already selected and sits on the first tab, it is validated again
        // in place. In this case the selection stays the same and the view does not scroll. A null
        // TabIndex makes the comparison false.
        if (SelectedField == firstInvalidField && SelectedField?.TabIndex <= 0 && firstInvalidField != null)
        {
            firstInvalidField.ValidateField(DocProcess, true);
            return;
        }

        if (firstInvalidField != null)
        {
            SelectedField = firstInvalidField;

            // A table cell has no place of its own to scroll to, so the view moves to the table
            // that contains the cell.
            if (firstInvalidField is FieldTableFieldViewModel fieldTableFieldViewModel)
            {
                MoveToField(fieldTableFieldViewModel.ParentRow.ParentTable);
                return;
            }
            
            MoveToField(SelectedField);
        }
        else
        {
            // All fields are done. The modified flags are cleared on every result of the document
            // before the parent opens the next document.
            Document.ExtractionResults.Results.Where(p => p.IsValidationModified).ToList().ForEach(p => { p.IsValidationModified = false; });

            BaseParent.MoveToNextDocument();
        }
    }

    private void MoveToField(FieldBaseViewModel field)
    {
        BaseParent.MoveToField?.Invoke(field);
    }

    /// <summary>
    /// Scrolls the view to the current selection. A selected table cell scrolls to its parent
    /// table. With nothing selected the method does nothing.
    /// </summary>
    internal void MoveToSelectedField()
    {
        if (SelectedField != null)
        {
            switch (SelectedField)
            {
                case FieldTableFieldViewModel fieldTableFieldViewModel:
                    MoveToField(fieldTableFieldViewModel.ParentRow.ParentTable);
                    break;
                default:
                    MoveToField(SelectedField);
                    break;
            }
        }
    }

    /// <summary>
    /// Selects the first textbox field and scrolls to it. If the form has no textbox, nothing
    /// happens.
    /// </summary>
    internal void MoveToFirstField()
    {
        FieldBaseViewModel field = Fields.FirstOrDefault(p => p is FieldTextboxViewModel);
        if (field != null)
        {
            SelectedField = field;

            MoveToField(SelectedField);

            // The region is redrawn even when the field was already selected, because the setter
            // only redraws on a change.
            BaseParent.StateHasChanged.Invoke(ViewRegions.Fields);
        }
    }

    /// <summary>
    /// Rebuilds the design tab items from the template of the current field type.
    /// </summary>
    internal void LoadCanvasSavedTemplate()
    {
        ValidationFormTemplate template = FieldType switch
        {
            FieldTypes.Batch => Settings.BatchTemplate,
            _ => Settings.DocumentTemplate
        };

        TabItems.Clear();

        foreach (ValidationFormTab tab in template.Tabs)
        {
            TabItems.Add(new DesignTabItem(tab, null));
        }

        // An empty template gets a single "Main" tab, so First below always has an item to return.
        if (!TabItems.Any())
            TabItems.Add(new DesignTabItem(new ValidationFormTab { Name = "Main" }));

        SelectedTabItem = TabItems.First();
    }

    #endregion

    /// <summary>
    /// Passes the button click to the script helper. All fields are then refreshed, so any values
    /// the script changed are shown.
    /// </summary>
    internal override void ButtonClicked(string name)
    {
        ((ScriptEventHelperV)BaseParent.ScriptEventHelper).ProcessButtonClicked(Document, name, Settings.Name, BaseParent as ValidationBatchViewModel);

        RefreshAllFields();
    }

    #region Lookup dialog operations

    /// <summary>
    /// Opens the lookup dialog for the lookup type set on the button. A lookup of any other type
    /// does nothing.
    /// </summary>
    internal override void ExecuteLookup(ValidationFormLookupButton button)
    {
        ValidationFormLookupBase lookup = button.LookupTypeObject;

        switch (lookup)
        {
            case ValidationFormLookupValidationRule lookupValidationRule:
                ExecuteLookupValidationRule(lookupValidationRule.ValidationRule);
                return;
            case ValidationFormLookupLocalDatabase localDatabase:
                ExecuteLookupDatabase(localDatabase, button.DialogTitle);
                return;
            case ValidationFormLookupRelationalDatabase relationalDatabase:
                ExecuteLookupDatabase(relationalDatabase, button.DialogTitle);
                return;
        }
    }

    /// <summary>
    /// Builds a lookup dialog for a validation rule, prefilled from the given alternative of the
    /// bound fields, and shows it. Any exception shows the translated dialog-lookup error instead.
    /// When that happens before the dialog is assigned to the parent, no dialog is opened.
    /// </summary>
    internal override void ExecuteLookupValidationRule(ValidationRuleLookup rule, int alternativeIndex = 0)
    {
        try
        {
            Guid activeLookupId = rule.Id;
            var dialog = new SCLookupDialogExternalDb(null, activeLookupId.ToString(), null)
            {
                DialogTitle = !string.IsNullOrWhiteSpace(rule.DialogCaption) ? LookupTranslation(rule.DialogCaption) : BaseParent.GetTranslation("Message_Table_Lookup_Title"),
                ColumnHeaders = new List<SCGridHeader>(),
                InitialValues = new Dictionary<string, string>(),
                InstantSearch = true,
                RequireWildCard = rule.IsRequireWildcard
            };

            // Columns follow VisibleIndex order. Fields with VisibleIndex 0 or less are added
            // hidden, so their values still come back in the picked row.
            List<IValidationRuleField> fields = rule.Fields.OrderBy(p => p.VisibleIndex).ToList();

            foreach (IValidationRuleField field in fields)
            {
                dialog.ColumnHeaders.Add(new SCGridHeader(field.Name, LookupTranslation(field.DisplayName)) { IsVisible = (field.VisibleIndex > 0) });
            }

            // The record id column is added as a hidden column when no rule field already covers
            // it. This lets the closed handler read the record id from the result.
            if (!string.IsNullOrEmpty(rule.Database.RecordIdColumn) && !dialog.ColumnHeaders.Any(p => p.BindingName.Equals(rule.Database.RecordIdColumn, StringComparison.InvariantCultureIgnoreCase)))
            {
                dialog.ColumnHeaders.Add(new SCGridHeader(rule.Database.RecordIdColumn, rule.Database.RecordIdColumn) { IsVisible = false });
            }

            // A local database is read as a CSV file. A relational database maps its type onto the
            // dialog's database types, and any other type throws into the catch below.
            switch (rule.Database)
            {
                case LocalDatabase localDatabase:
                    dialog.DatabaseType = LookupDatabaseTypes.Csv;
                    dialog.Delimiter = localDatabase.Delimiter;
                    // A path whose second and third characters are ":\" (as in "C:\data.csv"), or
                    // that starts with "\\", is used as it is. Any other path is taken as relative
                    // to the folder of the stored project whose id matches these settings.
                    if (rule.Database.ConnectionString.Substring(1, 2).Equals(@":\") || rule.Database.ConnectionString.StartsWith(@"\\"))
                        dialog.ConnectionString = rule.Database.ConnectionString;
                    else
                        dialog.ConnectionString = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DocProcess.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath), rule.Database.ConnectionString);
                    break;
                case RelationalDatabase db:
                    dialog.TableName = db.Table;
                    dialog.TablePrefix = db.Prefix;

                    switch (db.DbType)
                    {
                        case RelationalDbTypes.MsSql:
                            dialog.DatabaseType = LookupDatabaseTypes.MsSql;
                            break;
                        case RelationalDbTypes.MariaDb:
                            dialog.DatabaseType = LookupDatabaseTypes.MariaDb;
                            break;
                        case RelationalDbTypes.MySql:
                            dialog.DatabaseType = LookupDatabaseTypes.MySql;
                            break;
                        default:
                            throw new Exception("Unhandled database type: " + db.DbType);
                    }

                    dialog.ConnectionString = rule.Database.ConnectionString;
                    break;
                default:
                    throw new Exception("Unhandled database type: " + rule.Database.DatabaseType);
            }

            // Sätt värden för första rutan som behöver matchas (dokumentrutor för databasvärden)
            List<ValidationField> docFields = Settings.DocumentValFields;
            // Document fields bound to this rule through a search rule field prefill both the
            // column filter and the initial values with the chosen alternative. InitialValues.Add
            // throws on a duplicate column name, and the catch then reports the lookup error.
            foreach (ValidationField fieldVal in docFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals(rule.Id) && p.ValidationRuleField.IsSearch))
            {
                dialog.ColumnHeaders.First(p => p.BindingName.Equals(fieldVal.ValidationRuleField.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value;
                dialog.InitialValues.Add(fieldVal.ValidationRuleField.Name, fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value);
            }

            // Sätt värden för andra databasrutan som behöver matchas
            foreach (ValidationField fieldVal in docFields.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals(rule.Id) && p.ValidationRuleField2.IsSearch))
            {
                // The second rule binding of a field is handled in the same way. A field bound to
                // this rule in both slots adds its value under both rule field names.
                dialog.ColumnHeaders.First(p => p.BindingName.Equals(fieldVal.ValidationRuleField2.Name, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value;
                dialog.InitialValues.Add(fieldVal.ValidationRuleField2.Name, fieldVal.ExtractionResult.Alternatives[alternativeIndex].Value);
            }

            // The dialog is made visible before it is redrawn. LookupDialogOrigin tells the
            // closing code which Closed handler to call.
            BaseParent.LookupDialog = dialog;
            BaseParent.IsLookupVisible = true;
            BaseParent.LookupDialogOrigin = LookupDialogOrigins.ValidationRule;

            // The rule and the alternative index are stored only after the dialog is built. A
            // failed build leaves the previous values in place.
            ActiveLookupDialogRule = rule;
            ActiveLookupDialogAlternativeIndex = alternativeIndex;

            BaseParent.StateHasChanged?.Invoke(ViewRegions.LookupDialog);
        }
        catch (Exception)
        {
            // Every failure above, including a missing column header or an unknown database type,
            // ends in this one translated message.
            BaseParent.SendError("Message_Error_DialogLookup");
        }
    }

    /// <summary>
    /// Writes the picked row into the document fields that are bound to the active rule through a
    /// replace rule field. It needs ExecuteLookupValidationRule to have stored the rule first. A
    /// null or empty result changes no field.
    /// </summary>
    internal override void ExecuteLookupValidationRuleClosed(SCLookupResult result)
    {
        if (result != null && result.Results.Any())
        {
            // For example, with alternative index 1, each replace field gets the picked column
            // value in Alternatives[1].
            foreach (ValidationField fieldVal in Settings.DocumentValFields.Where(p => p.ValidationRule != null && p.ValidationRule.Id.Equals(ActiveLookupDialogRule.Id) && p.ValidationRuleField.IsReplace))
            {
                // The record id and database id are stored only when the database defines a record
                // id column.
                if (!string.IsNullOrEmpty(ActiveLookupDialogRule.Database.RecordIdColumn))
                {
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule.Database.RecordIdColumn];
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule.DatabaseId;
                }

                // The value comes from the result column named after the rule field, so that
                // column must exist in the picked row.
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField.Name];
                // The display value is cleared, and the alternative is marked confirmed, not
                // modified, rule-valid and free of errors.
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;
                fieldVal.ExtractionResult.IsValidationModified = false;
                fieldVal.ExtractionResult.IsValidationConfirmed = true;
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
            }

            // Fields bound through the second rule slot get the same update, using the second rule
            // field's column name.
            foreach (ValidationField fieldVal in Settings.DocumentValFields.Where(p => p.ValidationRule2 != null && p.ValidationRule2.Id.Equals(ActiveLookupDialogRule.Id) && p.ValidationRuleField2.IsReplace))
            {
                if (!string.IsNullOrEmpty(ActiveLookupDialogRule.Database.RecordIdColumn))
                {
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordIndex = result.Results[ActiveLookupDialogRule.Database.RecordIdColumn];
                    fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].RecordDatabaseId = ActiveLookupDialogRule.DatabaseId;
                }

                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].Value = result.Results[fieldVal.ValidationRuleField2.Name];
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].DisplayValue = null;
                fieldVal.ExtractionResult.IsValidationModified = false;
                fieldVal.ExtractionResult.IsValidationConfirmed = true;
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].IsValidationRuleValid = true;
                fieldVal.ExtractionResult.Alternatives[ActiveLookupDialogAlternativeIndex].ErrDescription = "";
            }

            // Trigger event if defined
            BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, ActiveLookupDialogRule.Name, Settings.Name, result);

            // Move to next field
            MoveToNextField();
        }

        // The stored rule and index are reset on every close, whether a row was picked or the
        // dialog was cancelled.
        ActiveLookupDialogRule = null;
        ActiveLookupDialogAlternativeIndex = 0;
    }

    /// <summary>
    /// Builds and shows a dialog for a database lookup button. Any exception shows the translated
    /// dialog-lookup error.
    /// </summary>
    internal override void ExecuteLookupDatabase(ValidationFormLookupBaseDatabase db, string dialogTitle)
    {
        try
        {
            Guid activeLookupId = db.DatabaseId;
            var dialog = new SCLookupDialogExternalDb(null, activeLookupId.ToString(), null)
            {
                DialogTitle = LookupTranslation(dialogTitle),
                ColumnHeaders = new List<SCGridHeader>(),
                InitialValues = new Dictionary<string, string>(),
                InstantSearch = true
            };

            // Each configured visible field becomes a shown column.
            foreach (LookupFieldVisibility field in db.FieldVisibilities)
            {
                dialog.ColumnHeaders.Add(new SCGridHeader(field.Name, LookupTranslation(field.DisplayName)) { IsVisible = true });
            }

            // Mapped columns that are not already shown are added as hidden columns, so the closed
            // handler can read their values. The names are compared exactly, case included.
            foreach (LookupFieldMapping mapping in db.FieldMappings)
            {
                if (!dialog.ColumnHeaders.Any(p => p.BindingName.Equals(mapping.LookupName)))
                {
                    dialog.ColumnHeaders.Add(new SCGridHeader(mapping.LookupName) { IsVisible = false });
                }
            }

            switch (db.Database)
            {
                case LocalDatabase localDatabase:
                    dialog.DatabaseType = LookupDatabaseTypes.Csv;
                    dialog.Delimiter = localDatabase.Delimiter;
                    // Relative CSV paths are resolved against the project folder in the same way
                    // as for rule lookups.
                    if (db.Database.ConnectionString.Substring(1, 2).Equals(@":\") || db.Database.ConnectionString.StartsWith(@"\\"))
                        dialog.ConnectionString = db.Database.ConnectionString;
                    else
                        dialog.ConnectionString = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DocProcess.StoredProjects.First(p => p.ProjectId == Settings.ProjectId).ProjectPath), db.Database.ConnectionString);
                    break;
                case RelationalDatabase relationalDb:
                    dialog.TableName = relationalDb.Table;
                    dialog.TablePrefix = relationalDb.Prefix;
                    dialog.ConnectionString = db.Database.ConnectionString;
                    switch (relationalDb.DbType)
                    {
                        case RelationalDbTypes.MsSql:
                            dialog.DatabaseType = LookupDatabaseTypes.MsSql;
                            break;
                        case RelationalDbTypes.MariaDb:
                            dialog.DatabaseType = LookupDatabaseTypes.MariaDb;
                            break;
                        case RelationalDbTypes.MySql:
                            dialog.DatabaseType = LookupDatabaseTypes.MySql;
                            break;
                        default:
                            throw new Exception("Unhandled database type: " + relationalDb.DbType);
                    }

                    break;
                default:
                    throw new Exception("Unhandled database type: " + db.Database.DatabaseType);
            }

            // Sätt värden för första rutan som behöver matchas
            List<ValidationField> validationFields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;
            // Only instant-search mappings prefill the dialog. Field definitions come from the
            // document list for the Document type and from the batch list for any other type.
            foreach (LookupFieldMapping item in db.FieldMappings.Where(p => p.IsInstantSearch))
            {
                ValidationField fieldVal = validationFields.First(p => p.Name.Equals(item.FieldName, StringComparison.InvariantCultureIgnoreCase));

                // A mapped field that has no extraction result in this document throws. The catch
                // turns this into the lookup error message.
                if (fieldVal.ExtractionResult == null)
                    throw new Exception("Mapped field '" + fieldVal.Name + "' does not exist for this document");

                // The field's current value becomes both the initial value and the column filter.
                dialog.InitialValues.Add(item.FieldName, fieldVal.ExtractionResult.Value);
                dialog.ColumnHeaders.First(p => p.BindingName.Equals(item.FieldName, StringComparison.InvariantCultureIgnoreCase)).SearchValue = fieldVal.ExtractionResult.Value;
            }

            // The database is stored before the dialog is shown, so the closed handler can find
            // its mappings.
            ActiveLookupDialogDatabase = db;
            BaseParent.LookupDialog = dialog;
            BaseParent.IsLookupVisible = true;
            BaseParent.LookupDialogOrigin = LookupDialogOrigins.Database;
            BaseParent.StateHasChanged?.Invoke(ViewRegions.LookupDialog);
        }
        catch (Exception)
        {
            BaseParent.SendError("Message_Error_DialogLookup");
        }
    }

    /// <summary>
    /// Copies the picked row into every mapped field, not only the instant-search ones. It then
    /// moves on and validates the newly selected field. It needs ExecuteLookupDatabase to have
    /// stored the database first.
    /// </summary>
    internal override void ExecuteLookupDatabaseClosed(SCLookupResult result)
    {
        if (result != null && result.Results.Any())
        {
            // The list is chosen with the same Document-or-batch rule as when the dialog was
            // opened.
            List<ValidationField> validationFields = FieldType == FieldTypes.Document ? Settings.DocumentValFields : Settings.BatchValFields;

            // First throws if a mapping names a field that has no definition in the chosen list.
            foreach (LookupFieldMapping mapping in ActiveLookupDialogDatabase.FieldMappings)
            {
                ValidationField fieldVal = validationFields.First(p => p.Name.Equals(mapping.FieldName, StringComparison.InvariantCultureIgnoreCase));
                fieldVal.ExtractionResult.Value = result.Results[mapping.LookupName];
                // Only the first alternative has its display value cleared. Unlike rule lookups,
                // the field is marked modified as well as confirmed.
                fieldVal.ExtractionResult.Alternatives.First().DisplayValue = null;
                fieldVal.ExtractionResult.IsValidationModified = true;
                fieldVal.ExtractionResult.IsValidationConfirmed = true;
            }

            // Trigger event if defined
            BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, ActiveLookupDialogDatabase.Database.Name, Settings.Name, result);

            // Move to next field
            MoveToNextField();

            // The validation runs after MoveToNextField, so it applies to the field that is
            // selected once the move is done.
            SelectedField.ValidateField(BaseParent.DocProcess, true);
        }

        // The stored database is reset on every close, cancelled or not.
        ActiveLookupDialogDatabase = null;
    }

    /// <summary>
    /// Handles a lookup dialog opened by a script. The script event is named after the dialog, and
    /// then the next field is selected and validated.
    /// </summary>
    internal override void ExecuteLookupScriptClosed(SCLookupResult result)
    {
        // Trigger event if defined
        BaseParent.ScriptEventHelper.ProcessLookupDialogClosed(Document, BaseParent.LookupDialog.Name, Settings.Name, result);
        // Move to next field
        MoveToNextField();

        // The null check covers the case where no field is left to select after the move.
        SelectedField?.ValidateField(BaseParent.DocProcess, true);
    }

    /// <summary>
    /// A caption that starts with "{" is treated as a translation key. All braces are removed and
    /// the key is looked up in the English translations. For example, "{Title}" looks up "Title".
    /// </summary>
    private string LookupTranslation(string res)
    {
        if (res.StartsWith("{"))
        {
            if (DocProcess?.Translations != null)
            {
                try
                {
                    // A missing language or key throws, and the raw caption with its braces is
                    // returned instead. Without translations the raw caption is also returned.
                    return DocProcess?.Translations["English"].Values[res.Replace("{", "").Replace("}", "")];
                }
                catch (Exception)
                {
                    return res;
                }
            }
        }

        return res;
    }
    #endregion
    
    #region Dispose

    /// <summary>
    /// Disposing a second time does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }

        if (disposing)
        {
            Document = null;
            Settings = null;
            // Each field view model is disposed before the list is cleared.
            Fields?.ForEach(p => p.Dispose());
            Fields?.Clear();
            fields = null;
            ((ScriptEventHelperV)BaseParent.ScriptEventHelper).RefreshFields -= ScriptEventHelper_RefreshFields;
            // The RefreshFields handler is removed before BaseParent is set to null, because the
            // helper is reached through BaseParent.
            BaseParent = null;
        }

        isDisposed = true;
    }
    #endregion

}
