/*
 * Renders a table field as a Telerik grid with in-cell editing and sorting, with one column for
 * each of the field's validation fields. Column titles come from the matching definition in
 * Table.Fields. Updates and deletes go to the inherited UpdateHandler and DeleteHandler, and the
 * grid instance is kept in Grid once it has rendered.
 */
using System;
using System.Linq;
using CEActValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.Localization;
using CyteNix.Data.Validation.FieldsViewModels;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    public class ValidationGrid : ValidationGridModel
    {
        [Inject]
        private IStringLocalizer<ValidationBatch> L { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.OpenComponent<TelerikGrid<FieldTableRowViewModel>>(1);
            builder.AddAttribute(2, "Data", Field.Rows);
            builder.AddAttribute(3, "EditMode", GridEditMode.Incell);
            builder.AddAttribute(4, "Groupable", false);
            builder.AddAttribute(5, "Height", "500px");
            builder.AddAttribute(6, "OnUpdate", EventCallback.Factory.Create<GridCommandEventArgs>(this, UpdateHandler));
            builder.AddAttribute(7, "OnDelete", EventCallback.Factory.Create<GridCommandEventArgs>(this, DeleteHandler));
            builder.AddAttribute(8, "Sortable", true);
            builder.AddAttribute(9, "GridColumns", (RenderFragment)BuildColumns);
            builder.AddComponentReferenceCapture(13, grid => { Grid = (TelerikGrid<FieldTableRowViewModel>)grid; });
            builder.CloseComponent();
            builder.CloseElement();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            int i = 0;
            while (i < Field.ValidationFields.Count)
            {
                int inx = i;
                // Matches names ignoring case. First throws if the table defines no field with
                // that name, so every validation field needs a table entry.
                ValidationFormTableTextbox currentValidationLocalColumn = Table.Fields.First(p => p.Name.Equals(Field.ValidationFields[i].Name, StringComparison.InvariantCultureIgnoreCase));
                builder.OpenComponent<GridColumn>(10);
                builder.AddAttribute(11, "Title", currentValidationLocalColumn.DisplayName);
                // Binds by position into each row's Fields list, e.g. the third column shows
                // Fields[2].Value.
                builder.AddAttribute(12, "Field", "Fields[" + inx.ToString() + "].Value");
                builder.CloseComponent();
                i++;
            }
        }
    }
}
