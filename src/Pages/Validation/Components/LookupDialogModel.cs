using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CEScriptObjects;
using Microsoft.AspNetCore.Components;
using CyteNix.Data;
using CyteNix.Data.Validation;
using Serilog;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    /// <summary>
    /// Base of the lookup dialog: the records of the dialog's database and the row the user picks.
    /// </summary>
    public class LookupDialogModel : ComponentBase
    {
        /// <summary>
        /// The dialog the rows were loaded for. Rows are reset only when a different dialog
        /// instance arrives.
        /// </summary>
        private SCLookupDialog searchedDialog;

        [Parameter]
        public BaseBatchViewModel ViewModel { get; set; }

        protected List<Row> Rows { get; } = new List<Row>();
        protected bool? LoadingSignVisible { get; set; }
        protected TelerikGrid<Row> LookupGrid { get; set; }

        /// <summary>
        /// A record; column i of the dialog is held under the name "Field" + i.
        /// </summary>
        public class Row : Dictionary<string, string>
        {
        }

        protected override async Task OnParametersSetAsync()
        {
            // Reference comparison: a parameter update with the same dialog keeps the current
            // rows.
            if (ViewModel.LookupDialog != searchedDialog)
            {
                searchedDialog = ViewModel.LookupDialog;
                Rows.Clear();
                // Only external database dialogs with InstantSearch load records on opening.
                // Others stay empty until a search.
                if ((searchedDialog as SCLookupDialogExternalDb)?.InstantSearch == true)
                {
                    await OnLookupSearchRecords();
                }
            }
        }

        /// <summary>
        /// Fills the rows with the records matching the column headers' search values.
        /// </summary>
        protected Task OnLookupSearchRecords()
        {
            try
            {
                // Rows is not cleared here. It is cleared only when the dialog changes.
                var headers = ViewModel.LookupDialog.ColumnHeaders;
                foreach (var record in ViewModel.LookupDialog.GetRecords())
                {
                    var row = new Row();
                    for (var i = 0; i < headers.Count; i++)
                    {
                        // Column i is stored as "Field" + i, e.g. the third column as "Field2". A
                        // record lacking the binding gives "".
                        row["Field" + i] = record.GetValueOrDefault(headers[i].BindingName, "");
                    }
                    Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the list.
                Log.Error(ex, "Error searching the lookup records");
                ViewModel.SendError("Message_Error_DialogLookup");
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Hides the dialog and hands the picked record on to the fields it was opened for.
        /// </summary>
        protected void ItemSelectedHandler(Row row)
        {
            var headers = ViewModel.LookupDialog.ColumnHeaders;
            var result = new SCLookupResult();
            for (var i = 0; i < headers.Count; i++)
            {
                // Every "Field" + i key must be in the row, or the indexer throws. Rows built from
                // the same headers always have them.
                result.Results[headers[i].BindingName] = row["Field" + i];
            }

            ViewModel.IsLookupVisible = false;
            // Throws InvalidCastException unless ViewModel is a ValidationBatchViewModel.
            var fields = ((ValidationBatchViewModel)ViewModel).FieldsViewModel;
            // For any other origin the dialog closes but no field gets the result.
            switch (ViewModel.LookupDialogOrigin)
            {
                case LookupDialogOrigins.ValidationRule:
                    fields.ExecuteLookupValidationRuleClosed(result);
                    break;
                case LookupDialogOrigins.Database:
                    fields.ExecuteLookupDatabaseClosed(result);
                    break;
                case LookupDialogOrigins.Script:
                    fields.ExecuteLookupScriptClosed(result);
                    break;
            }
            // All regions are redrawn, since the result may have changed any field.
            ViewModel.StateHasChanged?.Invoke(ViewRegions.All);
        }
    }
}
