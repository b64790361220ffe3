using CEActValidation;
using CECommon;
using Microsoft.AspNetCore.Components;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Data.Validation;
using Telerik.Blazor.Components;
using Telerik.Blazor;

namespace CyteNix.Pages.Validation.Components
{
    /// <summary>
    /// Base of the grid for a table field. Grid commands edit the field's view model directly.
    /// </summary>
    public class ValidationGridModel : ComponentBase
    {
        //=====================================================================================================================

        [Parameter] public ValidationFormTable Table { get; set; }
        [Parameter] public FieldTableViewModel Field { get; set; }
        [Parameter] public FieldsViewModel Parent { get; set; }

        protected TelerikGrid<FieldTableRowViewModel> Grid { get; set; }

        protected FieldTableRowViewModel currentItem { get; set; }

        protected async Task CloseEditor()
        {
        }


        #region MANUAL CRUD
        /// <summary>
        /// A sample handler for the Cancel command
        /// Required due to manual CRUD implementation.
        /// </summary>
        /// <param name="args">Information about the invoked command and the item it is invoked for</param>
        protected void ClearHandler(GridCommandEventArgs args)
        {
            // Empties the whole table; the row in args is not used.
            Field.ClearTable();

            StateHasChanged();
        }

        /// <summary>
        /// A sample handler for the Update command
        /// Required as we use manual CRUD operations.
        /// </summary>
        /// <param name="args">Information about the invoked command and the item it is invoked for</param>
        protected async Task UpdateHandler(GridCommandEventArgs args)
        {
            var row = (FieldTableRowViewModel)args.Item;
            // The first run of digits in the column's field name is the index into row.Fields,
            // e.g. "Field3" gives 3. A name without digits makes int.Parse throw FormatException.
            // A null value is stored as null.
            row.Fields[int.Parse(System.Text.RegularExpressions.Regex.Match(args.Field, @"\d+").Value)].Value = args.Value?.ToString();
            StateHasChanged();
        }

        /// <summary>
        /// A sample handler for the Create command
        /// Required as we use manual CRUD operations.
        /// </summary>
        /// <param name="args">Information about the invoked command and the item it is invoked for</param>
        protected async Task CreateHandler(GridCommandEventArgs args)
        {
            // The new row is appended through the field view model; args.Item is ignored.
            Field.AddRow();
            System.Console.WriteLine("create");

            StateHasChanged();
        }

        /// <summary>
        /// A sample handler for the Delete command
        /// Required as we use manual CRUD operations.
        /// </summary>
        /// <param name="args">Information about the invoked command and the item it is invoked for</param>
        protected async Task DeleteHandler(GridCommandEventArgs args)
        {
        }

        #endregion 

    }
}
