/*
 * Overrides the host's validation-script events so that each one writes a recognisable value into
 * batch or document fields: defaults for an empty Category and Supplier, a Category set from any
 * changed field, an extra combobox item, and a CSV customer lookup opened by any button, whose
 * pick fills the customer fields. The host calls each event, and the script keeps no state between
 * calls. Button_Clicked and LookupDialog_Closed are linked only by the dialog name
 * ScriptCustomers.
 */
using CECommon.Structures;
using CEScriptObjects;

namespace SampleScript
{
    /// <summary>
    /// Script of the sample project; named like its validation settings. Each event leaves a visible trace.
    /// </summary>
    public class InvoiceValidation : ValidationScriptBase
    {
        public override void Batch_Loaded(SCProcess batch)
        {
            batch.Fields["BatchReference"].Value = "PREVIEW-1042";
        }

        public override void Document_Loaded(SCDocument document)
        {
            if (string.IsNullOrEmpty(document.Fields["Category"].Value))
            {
                document.Fields["Category"].Value = "General";
            }
        }

        public override void Document_Validated(SCDocument document)
        {
            if (string.IsNullOrEmpty(document.Fields["Supplier"].Value))
            {
                document.Fields["Supplier"].Value = "No supplier";
            }
        }

        public override void Field_AfterChanged(SCDocument document, SCExtractionResult field)
        {
            // This runs for whichever field changed, not just one field. A value of exactly
            // "Credit note" gives Refunds, and anything else, empty included, gives Sales. It
            // overwrites the General default set in Document_Loaded.
            document.Fields["Category"].Value = field.Value == "Credit note" ? "Refunds" : "Sales";
        }

        public override void ComboBox_BeforeDropDown(SCDocument document, string fieldName, List<SCValidationListItem> items)
        {
            items.Add(new SCValidationListItem(new ValidationListItem("Script item")));
        }

        public override void Button_Clicked(SCDocument document, string buttonName)
        {
            document.Fields["Reference"].Value = "REF-" + document.Fields["InvoiceNumber"].Value;
            // The button name is ignored, so every button writes Reference and opens this dialog.
            // The CSV path is resolved from the script assembly's folder: an assembly in /x/bin
            // gives /x/bin/../lookup/customers.csv.
            document.ActiveDialog = new SCLookupDialogExternalDb(null, "ScriptCustomers", null)
            {
                DatabaseType = LookupDatabaseTypes.Csv,
                Delimiter = ";",
                ConnectionString = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "..", "lookup", "customers.csv"),
                InstantSearch = true,
                ColumnHeaders = [new SCGridHeader("CustomerNumber", "Customer") { IsVisible = true }, new SCGridHeader("CustomerName", "Name") { IsVisible = true }]
            };
        }

        public override void LookupDialog_Closed(SCDocument document, string dialogName, SCLookupResult result)
        {
            document.Fields["Reference"].Value = "Picked in " + dialogName;
            // Reference is written for every closed dialog. The customer fields are written only
            // for the dialog opened in Button_Clicked, read from result columns named like its
            // grid headers.
            if (dialogName == "ScriptCustomers")
            {
                document.Fields["CustomerNumber"].Value = result.Results["CustomerNumber"];
                document.Fields["CustomerName"].Value = result.Results["CustomerName"];
            }
        }

        public override void Document_AfterSplit(SCDocument newDocument, SCDocument oldDocument, bool isClear)
        {
            // This runs whatever isClear is, and takes the invoice number from the document that
            // was split.
            newDocument.Fields["Reference"].Value = "Split from " + oldDocument.Fields["InvoiceNumber"].Value;
        }
    }
}
