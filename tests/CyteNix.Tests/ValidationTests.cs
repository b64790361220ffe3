/*
 * Validates form fields the way the form does when Enter is pressed, then checks validity, error
 * texts and where the selection moves next. The Enter helper selects a field, optionally sets a
 * value, marks it modified and runs ValidateField on its parent's document process. Moves and
 * messages are read from the Sample, which records them through the view model's callbacks.
 */
using CEActValidation.Settings.ValidationRules;
using CECommon.Structures;
using CyteNix.Data.Validation.FieldsViewModels;
using static CyteNix.Tests.Sample;

namespace CyteNix.Tests
{
    /// <summary>
    /// Validating fields as the form does on Enter: formatter, rules, error texts and moving on.
    /// </summary>
    public class ValidationTests
    {
        private readonly Sample sample = new();

        /// <summary>
        /// Without a value, the field is validated with whatever it already holds, such as the
        /// extracted "Invoicee".
        /// </summary>
        private static void Enter(FieldBaseViewModel field, string value = null)
        {
            field.Parent.SelectedField = field;
            if (value != null)
            {
                field.Value = value;
            }
            // Marks the field modified, as typing would, before validating.
            field.IsModified = true;
            field.ValidateField(field.Parent.DocProcess, true);
        }

        [Fact]
        public void EnterValidatesAndMovesToTheNextInvalidFieldDocumentBatchFieldAndCloseConfirm()
        {
            var vm = sample.Load();
            var type = (FieldComboboxViewModel)Field(vm, "InvoiceType");

            Enter(type);
            Assert.False(type.IsValid);
            Assert.Equal("'Invoicee' is not a value of the list", type.ErrDescription);

            // After a valid choice, the selection moves to Reference, the next invalid field, on
            // tab index 1.
            type.SelectedDisplayValue = "Invoice";
            Enter(type);
            Assert.True(type.IsValid);
            Assert.Equal("Reference", vm.FieldsViewModel.SelectedField.Name);
            Assert.Equal(1, vm.FieldsViewModel.SelectedField.TabIndex);

            // A valid Reference completes the first document, so the second becomes current, and
            // the move lands on its InvoiceNumber.
            Enter(Field(vm, "Reference"), "R-1");
            Assert.Same(vm.Documents[1], vm.CurrentDocument);
            Assert.Equal("InvoiceNumber", sample.Moves.Last());

            // The formatter trims and upper-cases the value, so " inv-2002 " is stored as
            // "INV-2002".
            Enter(Field(vm, "InvoiceNumber"), " inv-2002 ");
            Assert.Equal("INV-2002", vm.Documents[1].Document.ExtractionResults.Results[0].Value);
            // With no invalid document left, the selection moves to the batch field and no modal
            // is open yet.
            Assert.Equal("BatchReference", sample.Moves.Last());
            Assert.False(sample.Modal.IsVisible);

            // Validating the batch field opens the close confirmation, and every document is
            // marked valid.
            Enter(vm.BatchFieldsViewModel.SelectedField);
            Assert.Equal("Close batch", sample.Modal.Title);
            Assert.True(vm.Documents.All(p => p.Document.IsExternalProcessValid));
        }

        [Fact]
        public void RequiredAlwaysValidForcedAndSecondRuleDecideValidity()
        {
            var vm = sample.Load();
            vm.CurrentDocumentViewer = vm.Documents[1];
            var number = Field(vm, "InvoiceNumber");
            Assert.False(number.IsValid);

            var type = Field(vm, "InvoiceType");
            // A second rule with a restricted list holding only "Invoice" rejects the second
            // document's "Credit note".
            type.Field.ValidationRule2 = new ValidationRuleList { IsRestricted = true, ListTypeObject = new ValidationListType { Items = { new ValidationListItem("Invoice") } } };
            Enter(type);
            Assert.Equal("'Credit note' is not a value of the list", type.ErrDescription);

            // IsAlwaysValid overrides the failing rule, so Enter moves on to InvoiceNumber.
            type.Field.IsAlwaysValid = true;
            Enter(type);
            Assert.Equal("InvoiceNumber", sample.Moves.Last());

            var customer = Field(vm, "CustomerNumber");
            // A forced field keeps the typed value without running the rule, so the first
            // alternative's rule result stays null.
            customer.IsForced = true;
            Enter(customer, "unknown");
            Assert.Equal("unknown", customer.Value);
            Assert.Null(customer.Field.ExtractionResult.Alternatives[0].IsValidationRuleValid);
        }

        [Fact]
        public void TheLookupRuleAcceptsOneRecordAndOpensTheDialogOnTheSecondFailure()
        {
            var vm = sample.Load();
            var customer = Field(vm, "CustomerNumber");

            // "C-100" matches several records. The first failure only sets the error, and the
            // second Enter on the same value opens the dialog, prefilled with it.
            Enter(customer, "C-100");
            Assert.Equal("Several records found in CustomerLookup", customer.ErrDescription);
            Assert.False(vm.IsLookupVisible);
            Enter(customer);
            Assert.True(vm.IsLookupVisible);
            Assert.Equal("C-100", ((CEScriptObjects.SCLookupDialogExternalDb)vm.LookupDialog).InitialValues["CustomerNumber"]);
            Assert.Equal("Customers", vm.LookupDialog.DialogTitle);

            // No match gives a different error text.
            Enter(customer, "C-9999");
            Assert.Equal("No record found in CustomerLookup", customer.ErrDescription);

            // Exactly one record makes the field valid and fills CustomerName from that record.
            Enter(customer, "C-1002");
            Assert.True(customer.IsValid);
            Assert.Equal("Initech Supplies", Field(vm, "CustomerName").Value);
        }

        [Fact]
        public void AFormWithoutExtractionResultsHasItsTabsAndNoFields()
        {
            var vm = sample.Load();

            // With null results, no fields are built, but the form's two tabs remain.
            vm.FieldsViewModel.GenerateFieldsCollection(null);

            Assert.Empty(vm.FieldsViewModel.Fields);
            Assert.Equal(2, vm.FieldsViewModel.Tabs.Count);
        }

        [Fact]
        public void AnEmptyTableThatMayNotBeEmptyGetsARowWithTheMessage()
        {
            var vm = sample.Load();
            vm.CurrentDocumentViewer = vm.Documents[1];
            var table = (FieldTableViewModel)vm.FieldsViewModel.Fields.Single(p => p is FieldTableViewModel);
            Assert.False(table.IsValid);

            // Entering the invoice number carries validation on to the empty table, which gains
            // one row holding the error text.
            Enter(Field(vm, "InvoiceNumber"), "INV-2002");

            Assert.Single(table.Rows);
            Assert.Equal("The table cannot be empty.", table.Rows[0].Fields[0].ErrDescription);
        }

        [Fact]
        public void TheTrainingIndicatorTogglesAndTellsTheUser()
        {
            var vm = sample.Load();
            var number = Field(vm, "InvoiceNumber");
            Assert.True(number.IsTrainable);

            // Each call toggles the indicator and sends a message naming the field.
            number.UpdateTrainingIndicator();
            Assert.Equal("#5A8DEE", number.TrainingIndicatorColor);
            number.UpdateTrainingIndicator();
            Assert.Equal("black", number.TrainingIndicatorColor);
            vm.CurrentDocumentViewer = vm.Documents[1];
            // The second document's InvoiceNumber is not linked for training, so the third call
            // sends a different message.
            Field(vm, "InvoiceNumber").UpdateTrainingIndicator();

            Assert.Equal(new[] { "Message_FieldNowEnabledForTraining:InvoiceNumber", "Message_FieldNotEnabledForTraining:InvoiceNumber",
                "Message_FieldNotLinkedNoTraining:InvoiceNumber" }, sample.Messages);
        }
    }
}
