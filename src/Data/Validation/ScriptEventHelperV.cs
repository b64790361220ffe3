/*
 * Runs user validation scripts when validation events occur: a document loads, is validated,
 * reclassified or split, a field or table cell changes, a combo box opens, a button is clicked, a
 * lookup dialog closes, or a batch loads or closes. Most handlers first skip all work when the
 * global executing assembly is Extraction. They then find an exported type in the loaded script
 * assembly whose name matches the script name, create a fresh ValidationScriptBase instance, wrap
 * the batch and document in script-facing objects and call the matching script method.
 * ProcessBatchLoaded stores the batch in DocProcess, and the document-level handlers later wrap
 * that batch for the script, so it must run before them. Failures are logged and, depending on the
 * handler, reported through Parent.SendError, rethrown, swallowed or turned into a false return.
 */
using System.Data;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CyteNix.Data.Validation.FieldsViewModels;
using CEScriptObjects;
using Serilog;

namespace CyteNix.Data.Validation;

/// <summary>
/// Helper class for executing Validation script events.
/// </summary>
internal class ScriptEventHelperV : ScriptEventHelperBase
{
    /// <summary>
    /// Set once Dispose(bool) has done its work, so any later Dispose call does nothing.
    /// </summary>
    private bool isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScriptEventHelperV"/> class.
    /// </summary>
    /// <param name="parent">The parent batch view model.</param>
    public ScriptEventHelperV(BaseBatchViewModel parent)
        : base(parent)
    {
        // Each script instance created by the handlers below gets this value, except in
        // ProcessAfterDocumentSplit, which sets Validation directly.
        SourceApplication = SourceApplications.Validation;
    }

    /// <summary>
    /// Event raised when fields need to be refreshed after script execution.
    /// </summary>
    public event Action? RefreshFields;

    /// <inheritdoc />
    protected internal override void ProcessDocumentLoaded(WorkflowDocument doc, string scriptName)
    {
        // Scripts are not run when the executing assembly is Extraction, and the handler returns
        // before touching the script assembly.
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }

        // scriptAssembly is a base-class field; when it is null the handler throws instead of
        // skipping the event.
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        // The type is matched on its simple name, ignoring case with invariant culture, so a
        // scriptName of "invoicescript" would match a type named InvoiceScript. If several
        // exported types share the name, FirstOrDefault takes the first in ExportedTypes order.
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        // A script project with no class for this script name is not an error; the event is simply
        // skipped.
        if (scriptType == null)
        {
            return;
        }
        // A new script instance is created for every event, so field values on the script never
        // carry over between calls. Activator needs a public parameterless constructor, and the
        // cast throws if the type does not derive from ValidationScriptBase; both happen before
        // the try, so such failures are neither logged nor reported here.
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        // The script sees the batch through a new SCProcess initialized from DocProcess, which
        // ProcessBatchLoaded assigns.
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {
            script.Document_Loaded(new SCDocument(doc));

            // This handler clears the refresh flags without raising RefreshFields, so a refresh
            // requested during loading is not passed on to listeners.
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                // Every result's flag is reset, not only the flagged ones.
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            // Load failures are logged, shown through Parent.SendError with the event name as the
            // message argument, and then rethrown so the caller also sees the failure.
            Log.Error(ex, "Error executing script in 'Document_Loaded' event");
            Parent.SendError("Message_Error_Script", ["Document_Loaded"]);
            throw;
        }
    }

    /// <inheritdoc />
    protected internal override void ProcessDocumentValidated(WorkflowDocument doc, string scriptName)
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }

        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {
            script.Document_Validated(new SCDocument(doc));
            // If any extraction result was flagged, listeners are notified once through
            // RefreshFields and then every flag is cleared, so the next event starts with none
            // set. Because the event fires before the reset, listeners can still read the flags.
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            // Validation failures are logged and rethrown without a SendError call, unlike in
            // ProcessDocumentLoaded.
            Log.Error(ex, "Error executing script in 'Document_Validated' event");
            throw;
        }
    }

    /// <summary>
    /// Processes the before document reclassified event.
    /// </summary>
    /// <param name="doc">The workflow document.</param>
    /// <param name="scriptName">The name of the script to execute.</param>
    /// <param name="newType">The new document type.</param>
    /// <returns>True if the reclassification should be cancelled.</returns>
    internal bool ProcessBeforeDocumentReclassified(WorkflowDocument doc, string scriptName, string newType)
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            // When no script runs, the return value false means the reclassification is not
            // cancelled.
            return false;
        }

        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            // A missing script class also returns false, so the reclassification goes ahead.
            return false;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {
            // cancel starts false and is passed by ref, so the reclassification is cancelled only
            // if the script sets it to true. The value is returned after the refresh handling.
            bool cancel = false;
            script.Document_BeforeReclassified(new SCDocument(doc), newType, ref cancel);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
            return cancel;
        }
        catch (Exception ex)
        {
            // Errors propagate to the caller, so no cancel value is returned in that case.
            Log.Error(ex, "Error executing script in 'Document_BeforeReclassified' event");
            throw;
        }
    }

    /// <summary>
    /// Processes the after document reclassified event.
    /// </summary>
    /// <param name="doc">The workflow document.</param>
    /// <param name="scriptName">The name of the script to execute.</param>
    /// <param name="oldType">The old document type.</param>
    internal void ProcessAfterDocumentReclassified(WorkflowDocument doc, string scriptName, string oldType)
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }

        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {

            // oldType tells the script which document type was replaced.
            script.Document_AfterReclassified(new SCDocument(doc), oldType);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error executing script in 'Document_AfterReclassified' event");
            throw;
        }
    }

    /// <inheritdoc />
    protected internal override void ProcessBatchLoaded(IDocumentProcess batch, string scriptName)
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        // DocProcess is stored before the assembly and type checks, so later document events use
        // this batch even when no script class exists or the assembly check throws.
        DocProcess = batch;
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;

        try
        {
            // Here the wrapper is built from the batch argument rather than DocProcess. The same
            // SCProcess becomes script.Batch and is also passed to Batch_Loaded.
            var scriptBatch = new SCProcess();
            scriptBatch.Initialize(batch);
            script.Batch = scriptBatch;
            script.Batch_Loaded(scriptBatch);
        }
        catch (Exception ex)
        {
            // Errors are logged and rethrown with no SendError call.
            Log.Error(ex, "Error executing script in 'Batch_Loaded' event");
            throw;
        }
    }

    /// <inheritdoc />
    protected internal override bool ProcessBatchClosed(IDocumentProcess batch, string scriptName, ActivityStates state)
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            // True means closing proceeds. It is returned when scripts are not run, when no script
            // class exists, and when Batch_Closed completes.
            return true;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return true;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;

        try
        {
            var scriptBatch = new SCProcess();
            scriptBatch.Initialize(batch);
            script.Batch = scriptBatch;
            // state hands the script the activity state with which the batch is closing.
            script.Batch_Closed(scriptBatch, state);
            return true;
        }
        catch (Exception ex)
        {
            // A script failure is logged, reported through SendError and returned as false instead
            // of thrown, so the caller learns of it from the result.
            Log.Error(ex, "Error executing script in 'Batch_Closed' event");
            Parent.SendError("Message_Error_Script", new string[] { "Batch_Closed" });
            return false;
        }
    }

    /// <inheritdoc />
    protected internal override void ProcessAfterFieldChanged(
        WorkflowDocument doc,
        IExtractionResult field,
        string scriptName
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {
            var d = new SCDocument(doc);
            // The changed field is passed to the script through a new SCExtractionResult set up by
            // Initialize.
            SCExtractionResult f = new();
            f.Initialize(field);
            script.Field_AfterChanged(d, f);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            // Field script errors are logged and reported but not rethrown, so the caller returns
            // normally.
            Log.Error(ex, "Error executing script in 'Field_AfterChanged' event");
            Parent.SendError("Message_Error_Script", new string[] { "Field_AfterChanged" });
        }
    }

    /// <summary>
    /// Processes the after table cell changed event.
    /// </summary>
    /// <param name="doc">The workflow document.</param>
    /// <param name="field">The extraction result that was changed.</param>
    /// <param name="rowIndex">The row index of the table cell.</param>
    /// <param name="scriptName">The name of the script to execute.</param>
    internal void ProcessAfterTableCellChanged(
        WorkflowDocument doc,
        IExtractionResult field,
        int rowIndex,
        string scriptName
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);

        try
        {
            var d = new SCDocument(doc);
            SCExtractionResult f = new();
            f.Initialize(field);
            // rowIndex is passed through unchanged, so it uses the same numbering as the caller.
            script.TableCell_AfterChanged(d, f, rowIndex);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error executing script in 'TableCell_AfterChanged' event");
            Parent.SendError("Message_Error_Script", new string[] { "TableCell_Afterchanged" });
        }
    }

    /// <inheritdoc />
    protected internal override void ProcessBeforeComboBoxDropDown(
        WorkflowDocument doc,
        FieldComboboxViewModel field,
        string scriptName
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);


        try
        {
            // The field's first alternative is read before the script runs. If Alternatives is
            // empty, First throws, and the catch below logs and reports the error while the item
            // list is still untouched.
            var mostSelectedAlternative = field.Field.ExtractionResult.Alternatives.First();
            var d = new SCDocument(doc);
            // Each current item is wrapped in an SCValidationListItem inside a new list, which the
            // script may change before the field's items are rebuilt from it.
            List<SCValidationListItem> items = [.. field.Items.Select(p => new SCValidationListItem(p))];

            script.ComboBox_BeforeDropDown(d, field.Name, items);

            // The field list is rebuilt with the first alternative always on top. The script's
            // items follow in their order, minus any whose Value equals that alternative's Value,
            // so it appears only once. For example, with first alternative B and script items A,
            // B, C, the result is B, A, C.
            field.Items.Clear();
            field.Items.Add(
                new ValidationListItem(mostSelectedAlternative.DisplayValue, mostSelectedAlternative.Value)
            );
            foreach (var item in items.Where(p => (p.Item as ValidationListItem)?.Value != mostSelectedAlternative.Value))
            {
                field.Items.Add((item.Item as ValidationListItem)!);
            }
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            // Combo box script errors are logged and reported, not rethrown.
            Log.Error(ex, "Error executing script in 'ComboBox_BeforeDropDown' event");
            Parent.SendError("Message_Error_Script", new string[] { "ComboBox_BeforeDropDown" });
        }
    }

    /// <summary>
    /// Runs the script's Button_Clicked method for the named button, then opens the lookup view on
    /// the given view model with whatever dialog the script left on the SCDocument.
    /// </summary>
    internal void ProcessButtonClicked(
        WorkflowDocument doc,
        string buttonName,
        string scriptName,
        ValidationBatchViewModel vm
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);


        try
        {
            var d = new SCDocument(doc);
            script.Button_Clicked(d, buttonName);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }

            // These assignments run after every script call that does not throw, so the lookup
            // view is made visible with d.ActiveDialog even when the script set no dialog. They
            // are skipped when the script throws.
            vm.LookupDialog = d.ActiveDialog;
            vm.IsLookupVisible = true;
            vm.LookupDialogOrigin = LookupDialogOrigins.Script;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error executing script in 'Button_Clicked' event");
            Parent.SendError("Message_Error_Script", new string[] { "Button_Clicked" });
        }
    }

    /// <summary>
    /// Processes the action button clicked event.
    /// </summary>
    /// <param name="buttonName">The name of the button that was clicked.</param>
    internal void ProcessActionButtonClicked(
        WorkflowDocument doc,
        int mediumIndex,
        int pageIndex,
        string buttonName,
        string scriptName
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);
        // The SCDocument is created outside the try, so a failure while wrapping the document
        // propagates instead of being reported.
        var d = new SCDocument(doc);
        try
        {
            // The script receives the SCProcess already stored in script.Batch together with the
            // document.
            script.ActionButton_Clicked(script.Batch, d, buttonName);
            // Refresh flags are cleared here without raising RefreshFields, so listeners are not
            // told about a refresh requested by an action button script.
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error executing script in 'ActionButton_Clicked' event");
            Parent.SendError("Message_Error_Script", new string[] { "ActionButton_Clicked" });
        }
    }

    /// <summary>
    /// Processes the lookup dialog closed event.
    /// </summary>
    /// <param name="dialogName">The name of the dialog that was closed.</param>
    protected internal override void ProcessLookupDialogClosed(
        WorkflowDocument doc,
        string dialogName,
        string scriptName,
        SCLookupResult result
    )
    {
        if (Global.ExecutingAssembly == ExecutingAssembly.Extraction)
        {
            return;
        }
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        script.SourceApplication = SourceApplication;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);
        try
        {
            var d = new SCDocument(doc);
            // result carries the outcome of the named lookup dialog, as passed in by the caller.
            script.LookupDialog_Closed(d, dialogName, result);
            if (doc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                doc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception ex)
        {
            // Errors are logged and reported, not rethrown.
            Log.Error(ex, "Error executing script in 'LookupDialog_Closed' event");
            Parent.SendError("Message_Error_Script", new string[] { "LookupDialog_Closed" });
        }
    }

    /// <inheritdoc />
    protected internal override void ProcessAfterDocumentSplit(
        WorkflowDocument newDoc,
        WorkflowDocument oldDoc,
        string scriptName,
        bool isClear
    )
    {
        // Unlike the other handlers, this one does not check the executing assembly and does not
        // use the scriptAssembly field. It searches the assemblies loaded in the current AppDomain
        // for the first whose full name contains CurrentProjectId as text, and this local variable
        // shadows the field.
        var scriptAssembly = AppDomain
            .CurrentDomain.GetAssemblies()
            .FirstOrDefault(p => p.FullName!.Contains(CurrentProjectId.ToString()));
        if (scriptAssembly == null)
        {
            throw new Exception("Scripting assembly was not loaded");
        }
        var scriptType = scriptAssembly.ExportedTypes.FirstOrDefault(p =>
            p.Name.Equals(scriptName, StringComparison.InvariantCultureIgnoreCase)
        );
        if (scriptType == null)
        {
            return;
        }
        ValidationScriptBase script = (ValidationScriptBase)Activator.CreateInstance(scriptType)!;
        // SourceApplication is set to Validation directly instead of being copied from the
        // property.
        script.SourceApplication = SourceApplications.Validation;
        script.Batch = new SCProcess();
        script.Batch.Initialize(DocProcess);
        try
        {
            var n = new SCDocument(newDoc);
            var o = new SCDocument(oldDoc);
            script.Document_AfterSplit(n, o, isClear);
            // Only the new document's results are checked and cleared; flags on oldDoc are left as
            // they are.
            if (newDoc.ExtractionResults.Results.Any(p => p.IsValidationFieldRefreshRequired))
            {
                RefreshFields.Invoke();
                newDoc.ExtractionResults.Results.ForEach(p => p.IsValidationFieldRefreshRequired = false);
            }
        }
        catch (Exception)
        {
            throw;
        }
    }

    /// <summary>
    /// Public disposal runs the managed cleanup and suppresses finalization.
    /// </summary>
    public override void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Clears the references held by this helper and unloads the script code. The isDisposed guard
    /// makes every call after the first do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            if (disposing)
            {
                // Setting RefreshFields to null removes all subscribers, and clearing DocProcess
                // and Parent drops this helper's references to the batch and the parent view
                // model.
                DocProcess = null;
                RefreshFields = null;

                //Clear parent property
                Parent = null;

                //Clear the assembly created for the user script
                try
                {
                    // Any exception from Unload is swallowed, so scriptAssembly is still cleared
                    // and isDisposed is still set.
                    Alc.Unload();
                }
                catch (Exception)
                {
                    //Do nothing...
                }

                scriptAssembly = null;
            }
            isDisposed = true;
        }
    }
}
