/*
 * Renders a lookup panel as a fixed, animated overlay holding a Telerik grid of lookup rows, with
 * one text filter box per visible column. The grid is built only once the view model holds a
 * lookup definition. Pressing Enter in a filter box clears the rows and runs the inherited search,
 * and a delayed spinner is driven by the three-state LoadingSignVisible flag. Clicking a row hands
 * that row to the inherited ItemSelectedHandler, and the grid instance is kept in LookupGrid.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    public class LookupDialog : LookupDialogModel
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, @"<style>
    .lookupdialogwrapper {
        position: fixed;
        transition: all 0.5s;
        -webkit-transition: all 0.5s;
        height: 100px;
        /*transform: translateY(+400px);*/
        flex-direction: column;
        z-index: 3;
        width: 100%
    }

    .animatelookupshow {
        animation-direction: alternate;
        -webkit-transition: all 0.5s;
        transform: translateY(-400px);
        transition: all 0.5s;
        height: 400px;
    }

    div.bottomBorder table td,
    div.bottomBorder table th {
        border: 1px solid #EBEBEB;
    }

    .k-grid tr.k-alt {
        background-color: #FAFBFB;
    }

    .usergrid {
        margin: 32px 40px 40px 40px;
        height: 100%;
    }

    .k-grid thead {
        font-size: 15px;
        font-weight: 500;
        padding-left: 32px;
    }

    .k-grid tr {
        font-family: Rubik;
        font-size: 15px;
        height: 46px;
    }

    .k-grid td, .k-grid th {
        padding-left: 32px !important;
    }

    .k-grid tbody tr:hover, .k-grid tbody tr.k-state-hover {
        background-color: #E7EDF3;
    }
</style>

");
            builder.OpenElement(1, "div");
            // The show class moves the wrapper up by 400px and raises its height to 400px, and the
            // 0.5s transition animates that change whenever IsLookupVisible flips.
            builder.AddAttribute(2, "class", "lookupdialogwrapper " + (ViewModel.IsLookupVisible ? "animatelookupshow" : ""));
            if (LoadingSignVisible == true)
            {
                builder.AddMarkupContent(3, "<div class=\"spinner\" style=\"z-index: 4;\"></div>");
            }
            if (ViewModel.LookupDialog != null)
            {
                builder.OpenComponent<TelerikGrid<LookupDialogModel.Row>>(4);
                builder.AddAttribute(5, "Data", Rows);
                builder.AddAttribute(6, "Height", "100%");
                builder.AddAttribute(7, "SelectionMode", GridSelectionMode.Single);
                builder.AddAttribute(8, "Resizable", false);
                builder.AddAttribute(9, "Pageable", false);
                // The clicked item is cast with as, so anything other than a LookupDialogModel.Row
                // reaches the handler as null.
                builder.AddAttribute(10, "OnRowClick", EventCallback.Factory.Create<GridRowClickEventArgs>(this, p => { ItemSelectedHandler(p.Item as LookupDialogModel.Row); }));
                builder.AddAttribute(11, "FilterMode", GridFilterMode.FilterRow);
                builder.AddAttribute(12, "GridColumns", (RenderFragment)BuildColumns);
                // LookupGrid is assigned only after the grid has rendered.
                builder.AddComponentReferenceCapture(25, grid => { LookupGrid = (TelerikGrid<LookupDialogModel.Row>)grid; });
                builder.CloseComponent();
            }
            builder.CloseElement();
        }

        private void BuildColumns(RenderTreeBuilder builder)
        {
            for (var i = 0; i < ViewModel.LookupDialog.ColumnHeaders.Count; i++)
            {
                // Copies the loop counter so each filter template lambda keeps its own column
                // index instead of the counter's final value.
                var index = i;
                if (ViewModel.LookupDialog.ColumnHeaders[index].IsVisible == true)
                {
                    builder.OpenComponent<GridColumn>(13);
                    builder.AddAttribute(14, "Title", ViewModel.LookupDialog.ColumnHeaders[index].Label);
                    // Columns bind by header position, not by visible position: if header 0 is
                    // hidden, header 1 still binds to Field1.
                    builder.AddAttribute(15, "Field", "Field" + index.ToString());
                    builder.AddAttribute(16, "FilterCellTemplate", (RenderFragment<FilterCellTemplateContext>)(filterCellContext => filterBuilder => BuildFilterCell(filterBuilder, index)));
                    builder.CloseComponent();
                }
            }
        }

        private void BuildFilterCell(RenderTreeBuilder builder, int index)
        {
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "style", "width: 100%");
            // The key handler sits on the wrapping div, so Enter pressed in the text box bubbles
            // up to it and starts a search.
            builder.AddAttribute(19, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => { OnKeyDown(e, index); }));
            builder.OpenComponent<TelerikTextBox>(20);
            builder.AddAttribute(21, "Width", "100%");
            builder.AddAttribute(22, "Value", ViewModel.LookupDialog.ColumnHeaders[index].SearchValue);
            // Each edit is written to the column header's SearchValue rather than held only in the
            // text box.
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { ViewModel.LookupDialog.ColumnHeaders[index].SearchValue = value; }));
            builder.AddAttribute(24, "ValueExpression", (Expression<Func<string>>)(() => ViewModel.LookupDialog.ColumnHeaders[index].SearchValue));
            builder.CloseComponent();
            builder.CloseElement();
        }

        private async void OnKeyDown(KeyboardEventArgs args, int index)
        {
            if (args.Key.Equals("Enter"))
            {
                await OnLookupSearchRecordsAsync();
            }
        }

        private async Task OnLookupSearchRecordsAsync()
        {
            // Null marks a running search whose spinner is not yet shown; ShowSpinner turns it on
            // only if the flag is still null when its delay ends.
            this.LoadingSignVisible = null;
            // Not awaited, so the 800 ms wait runs alongside the search. If the search takes 500
            // ms, the flag is already false at 800 ms and no spinner appears; if it takes 2 s, the
            // spinner appears at 800 ms and goes away at 2 s.
            ShowSpinner();
            Rows.Clear();
            await OnLookupSearchRecords();
            LoadingSignVisible = false;
            StateHasChanged();
            // Queues the RefreshLookup action on the view model for its after-render step.
            ViewModel.AfterRenderAction = AfterRenderActions.RefreshLookup;
        }

        private async Task ShowSpinner()
        {
            await Task.Delay(800);

            if (this.LoadingSignVisible == null)
            {
                LoadingSignVisible = true;
                StateHasChanged();
            }
        }
    }
}
