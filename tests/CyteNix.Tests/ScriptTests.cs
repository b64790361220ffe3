/*
 * Raises the events of the sample project's script class through the same view model calls the
 * form uses, and checks what each handler did. Every test loads the batch synchronously with
 * Sample.Load, so the BatchLoaded and DocumentLoaded handlers have run before the test acts.
 * Results are read from field values, the lookup dialog state or the message keys the Sample
 * collects.
 */
using CEScriptObjects;
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;
using static CyteNix.Tests.Sample;

namespace CyteNix.Tests
{
    /// <summary>
    /// The events of the sample project's script class, raised as the view models raise them.
    /// (Document_AfterSplit: see PageEditTests.)
    /// </summary>
    public class ScriptTests
    {
        /// <summary>
        /// A fresh folder copy per test, so script writes to document results stay within one test.
        /// </summary>
        private readonly Sample sample = new();

        [Fact]
        public void BatchLoadedRuns()
        {
            var vm = sample.Load();

            // The load-time handler fills the single batch field.
            Assert.Equal("PREVIEW-1042", vm.BatchFieldsViewModel.Fields.Single().Value);
        }

        [Fact]
        public void DocumentLoadedRunsForEachOpenedDocument()
        {
            var vm = sample.Load();
            // Opening the next document runs the load handler on it, so its Category becomes
            // "General". The third document still holds "Office" in its stored results.
            vm.SelectNextDocument();

            Assert.Equal("General", Field(vm, "Category").Value);
            Assert.Equal("Office", vm.Documents[2].Document.ExtractionResults.Results.First(p => p.ExtractionField.Name == "Category").Value);
        }

        [Fact]
        public void ButtonClickedOpensTheScriptsLookupDialog()
        {
            var vm = sample.Load();

            // The button is named by its script name, and its handler both sets Reference and
            // opens a lookup dialog.
            vm.FieldsViewModel.ButtonClicked("ApplyDefaults");

            Assert.Equal("REF-inv-1001 ", Field(vm, "Reference").Value);
            Assert.Equal(("ScriptCustomers", LookupDialogOrigins.Script, true), (vm.LookupDialog.Name, vm.LookupDialogOrigin, vm.IsLookupVisible));
            Assert.Equal(4, vm.LookupDialog.GetRecords().Count);
        }

        [Fact]
        public void LookupDialogClosedGetsThePickedRecord()
        {
            var vm = sample.Load();
            vm.FieldsViewModel.ButtonClicked("ApplyDefaults");

            // Simulates the dialog closing, with the picked record given as field name and value
            // pairs.
            vm.FieldsViewModel.ExecuteLookupScriptClosed(new SCLookupResult { Results = { ["CustomerNumber"] = "C-3001", ["CustomerName"] = "Umbrella Foods" } });

            Assert.Equal(("C-3001", "Umbrella Foods", "Picked in ScriptCustomers"), (Field(vm, "CustomerNumber").Value, Field(vm, "CustomerName").Value, Field(vm, "Reference").Value));
        }

        [Fact]
        public void ComboBoxBeforeDropDownAddsTheScriptsItem()
        {
            var vm = sample.Load();

            // Selecting the combobox raises the before-drop-down event, whose handler appends the
            // last item.
            vm.FieldsViewModel.SelectedField = Field(vm, "Category");

            Assert.Equal("Script item", ((FieldComboboxViewModel)Field(vm, "Category")).Items.Last().DisplayValue);
        }

        [Fact]
        public void FieldAfterChangedRunsWhenAComboboxValueChanges()
        {
            var vm = sample.Load();
            var type = (FieldComboboxViewModel)Field(vm, "InvoiceType");

            type.SelectedDisplayValue = "Credit note";
            // Setting the display value alone does not raise the event; validation does.
            type.ValidateField(vm.DocProcess);

            Assert.Equal("Refunds", Field(vm, "Category").Value);
        }

        [Fact]
        public async Task DocumentValidatedRunsWhenMovingOn()
        {
            var vm = sample.Load();

            // Leaving the first document raises its validated event, which writes into that
            // document's stored results.
            await vm.MoveToNextDocument();

            Assert.Equal("No supplier", vm.Documents[0].Document.ExtractionResults.Results.First(p => p.ExtractionField.Name == "Supplier").Value);
        }

        [Fact]
        public void AFailingScriptEventTellsTheUser()
        {
            var vm = sample.Load();
            // With Category gone from the results, the after-changed handler fails, and the error
            // reaches the user as a message.
            vm.CurrentDocument.Document.ExtractionResults.Results.RemoveAll(p => p.ExtractionField.Name == "Category");
            var type = (FieldComboboxViewModel)Field(vm, "InvoiceType");

            type.SelectedDisplayValue = "Invoice";
            type.ValidateField(vm.DocProcess);

            // The key and the failing event's name are joined by a colon, the format Sample's
            // SendErrorAction builds.
            Assert.Equal("Message_Error_Script:Field_AfterChanged", sample.Messages.Single());
        }
    }
}
