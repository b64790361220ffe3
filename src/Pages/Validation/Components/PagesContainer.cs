/*
 * Shows a batch's pages as a Telerik list view of clickable thumbnails. Items, page size and
 * current pager page come from the ViewModel parameter, pager changes are written back to it, and
 * a click on a thumbnail makes that page the selected one. The highlight is a CSS class read from
 * each item, so it follows the model on the next render. ViewModel is dereferenced unchecked and
 * must be set before the first render.
 */
using CEActValidation;
using CECommon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Telerik.Blazor.Components;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation;
using System.ComponentModel.Design;

namespace CyteNix.Pages.Validation.Components
{
    public class PagesContainer : ComponentBase, IDisposable
    {
        [Parameter]
        public PagesViewModel ViewModel { get; set; }

        //=====================================================================================================================

        int itemWidth = 36;

        private bool _isMediumUp = true;
        private bool _isLargeUp = true;

        protected override void OnAfterRender(bool firstRender)
        {
        }

        void IDisposable.Dispose()
        {
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<TelerikListView<TreePageViewModel>>(0);
            builder.AddComponentParameter(1, "Data", ViewModel.Pages);
            builder.AddComponentParameter(2, "Pageable", false);
            builder.AddComponentParameter(3, "PageSize", ViewModel.ItemsPerPage);
            builder.AddComponentParameter(4, "Page", ViewModel.PagerIndex);
            // Writing the new page back keeps model and list in step, because the next render
            // passes PagerIndex in again.
            builder.AddComponentParameter(5, "PageChanged", EventCallback.Factory.Create<int>(this, value => { ViewModel.PagerIndex = value; }));
            builder.AddComponentParameter(6, "Template", (RenderFragment<TreePageViewModel>)(context => itemBuilder =>
            {
                itemBuilder.OpenElement(7, "div");
                itemBuilder.AddAttribute(8, "class", "listview-item " + (context.IsSelected ? "selected-item" : ""));
                // Each item's lambda captures its own context, so a click selects exactly that
                // page; the receiver makes this component re-render afterwards.
                itemBuilder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, _ => { ViewModel.SelectedPage = context; }));
                itemBuilder.OpenElement(10, "img");
                // Used as given, so it must already be a URL or data URI the browser can load.
                itemBuilder.AddAttribute(11, "src", context.PageBase64);
                itemBuilder.AddAttribute(12, "alt", "foo");
                itemBuilder.AddAttribute(13, "width", context.ImageWidth);
                itemBuilder.AddAttribute(14, "height", context.ImageHeight);
                itemBuilder.AddAttribute(15, "style", "border: 1px solid var(--color-greydark);");
                itemBuilder.CloseElement();
                itemBuilder.CloseElement();
            }));
            builder.CloseComponent();
        }
    }

}
