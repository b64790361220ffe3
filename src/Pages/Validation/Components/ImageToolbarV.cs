/*
 * Renders the validation screen's image toolbar as a hand-built render tree with page navigation,
 * a page index box, zoom controls and page or document editing buttons. Navigation and the index
 * box forward to the image viewer model, zoom buttons call browser-side canvas functions through
 * JS interop, and delete and split forward to the pages model. Both models are read through the
 * BatchVm parameter at the moment of use, so without a batch the view-model buttons do nothing.
 * NotifyStateHasChanged lets outside code request a re-render, and HandleBtnEnterKey passes Enter
 * presses on to the batch.
 */
using CEActValidation;
using CECommon;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Extensions.Localization;
using Telerik.Blazor.Components;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Data.Validation.StructureViewModels;

namespace CyteNix.Pages.Validation.Components
{
    public class ImageToolbarV: ComponentBase
    {
        /// <summary>
        /// Used only by the zoom buttons, which call functions on the global canvasFunctions object
        /// by name.
        /// </summary>
        [Inject] private IJSRuntime JSRuntime { get; set; }
        /// <summary>
        /// Supplies the tooltip texts; each key is looked up again on every render, and with the
        /// standard resource-based localizer a missing key shows the key name itself.
        /// </summary>
        [Inject] private IStringLocalizer<ValidationBatch> L { get; set; }

        /// <summary>
        /// Everything the toolbar acts on hangs off this parameter; it may be null, and the
        /// handlers guard against that with null-conditional calls.
        /// </summary>
        [Parameter] public ValidationBatchViewModel BatchVm { get;set; }
        /// <summary>
        /// Computed on each access rather than stored, so a click reaches whatever model the batch
        /// holds at that moment, even if it changed after the last render.
        /// </summary>
        public ImageViewerViewModel? ImgVm => BatchVm?.ImageViewerViewModel;
        public PagesViewModel? PagesVm => BatchVm?.PagesViewModel;


        //=====================================================================================================================

        public void HandleBtnEnterKey(KeyboardEventArgs e)
        {
            // Code names the physical key, so both the main Enter key and the keypad one match;
            // any other key is ignored.
            if(e.Code == "Enter" ||  e.Code == "NumpadEnter") 
            {
                BatchVm?.EnterKeyPressed();
            }
        }

        /// <summary>
        /// InvokeAsync runs StateHasChanged on the renderer's dispatcher, so code running outside
        /// it can still trigger a re-render; the returned true is constant and carries no status.
        /// </summary>
        public async Task<bool> NotifyStateHasChanged()
        {
            await InvokeAsync(StateHasChanged);
            return true;
        }

        /// <summary>
        /// Sequence numbers are literal constants that rise in source order, which Blazor's diff
        /// uses to match elements between renders; new elements need their own unique, increasing
        /// numbers rather than computed ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "imagetoolbar");

            // page navigation
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(4, "style", "margin-left: 32px;");
            builder.AddAttribute(5, "title", L["Button_Page_First_ToolTip"].Value);
            // Passing this as the receiver makes Blazor re-render the toolbar after the handler
            // runs, so the index box shows the new page.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageFirst(); }));
            builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleleft\"></use></svg>");
            builder.CloseElement();
            // Whitespace text nodes between the inline buttons give the same gaps a markup file
            // would; removing them changes the button spacing.
            builder.AddMarkupContent(8, "\r\n\r\n    ");

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(11, "title", L["Button_Page_Previous_ToolTip"].Value);
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PagePrev(); }));
            builder.AddMarkupContent(13, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowleft\"></use></svg>");
            builder.CloseElement();

            // The index group is left out while no image viewer model exists; its fixed sequence
            // numbers let the diff insert or drop it as one block without disturbing the buttons
            // around it.
            if (ImgVm != null)
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "style", "display: inline-flex;");
                builder.OpenComponent<TelerikTextBox>(16);
                builder.AddComponentParameter(17, "Class", "indexbox");
                // Value flows one way from the model's string form; an edit gets back to the model
                // only through OnChange.
                builder.AddComponentParameter(18, "Value", ImgVm?.PageIndexViewerString);
                // The method group is bound to the ImgVm instance current at render time, unlike
                // the click lambdas, which read ImgVm again when invoked; Telerik hands the new
                // value over as object.
                builder.AddComponentParameter(19, "OnChange", EventCallback.Factory.Create<object>(this, ImgVm.SetPageIndexViewer));
                builder.CloseComponent();
                builder.AddMarkupContent(20, "<div class=\"spanindex\">/</div>");
                builder.OpenElement(21, "div");
                builder.AddAttribute(22, "class", "spanindex");
                builder.AddAttribute(23, "style", "width: 45px; margin-right: -8px;");
                // Shows the total after the slash, falling back to 0 when the expression yields
                // null.
                builder.AddContent(24, ImgVm?.PageCount ?? 0);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(25, "button");
            builder.AddAttribute(26, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(27, "title", L["Button_Page_Next_ToolTip"].Value);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageNext(); }));
            builder.AddMarkupContent(29, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowright\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(30, "\r\n\r\n    ");

            builder.OpenElement(31, "button");
            builder.AddAttribute(32, "class", "iconbutton icongrey iconsmall");
            builder.AddAttribute(33, "title", L["Button_Page_Last_ToolTip"].Value);
            builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { ImgVm?.PageLast(); }));
            builder.AddMarkupContent(35, "<svg class=\"icon\"><use xlink:href=\"#icon-arrowdoubleright\"></use></svg>");
            builder.CloseElement();
            // The grey vertical divider separates the navigation group from the zoom group; a
            // second one follows the zoom group.
            builder.AddMarkupContent(36, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n\r\n    ");

            // zoom
            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "iconbutton icongrey");
            builder.AddAttribute(39, "title", L["Button_Zoom_In_ToolTip"].Value);
            // The lambda awaits the interop call, so an error from the browser side surfaces
            // through the event callback instead of being dropped.
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomIn"); }));
            builder.AddMarkupContent(41, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomin\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(42, " \r\n\r\n    ");

            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "iconbutton icongrey");
            builder.AddAttribute(45, "title", L["Button_Zoom_Out_ToolTip"].Value);
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomOut"); }));
            builder.AddMarkupContent(47, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomout\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(48, "\r\n\r\n    ");

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "iconbutton icongrey");
            builder.AddAttribute(51, "title", L["Button_Zoom_Page_ToolTip"].Value);
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomFullPage"); }));
            builder.AddMarkupContent(53, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomfullpage\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(54, "  \r\n\r\n    ");

            builder.OpenElement(55, "button");
            builder.AddAttribute(56, "id", "btnzoomfullpage");
            builder.AddAttribute(57, "class", "iconbutton icongrey");
            builder.AddAttribute(58, "title", L["Button_Zoom_Width_ToolTip"].Value);
            builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, async () => { await JSRuntime.InvokeVoidAsync("canvasFunctions.zoomPageWidth"); }));
            builder.AddMarkupContent(60, "<svg class=\"icon\"><use xlink:href=\"#icon-zoomwidth\"></use></svg>");
            builder.CloseElement();
            builder.AddMarkupContent(61, "\r\n\r\n    <div class=\"vlgrey\"></div>\r\n    \r\n    ");

            // page and document editing
            builder.OpenElement(62, "button");
            builder.AddAttribute(63, "class", "iconbutton icongrey");
            builder.AddAttribute(64, "title", L["Button_Page_Delete_ToolTip"].Value);
            builder.OpenElement(65, "svg");
            builder.AddAttribute(66, "class", "icon");
            // Unlike the navigation and zoom buttons, the click handler here sits on the inner svg
            // element, so the click reaches it through the icon.
            builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PagesVm?.RemovePage(); }));
            builder.AddMarkupContent(68, "<use xlink:href=\"#icon-delete\"></use>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(69, "\r\n\r\n    ");

            builder.OpenElement(70, "button");
            builder.AddAttribute(71, "class", "iconbutton icongrey");
            builder.AddAttribute(72, "title", L["Button_Page_SplitAndKeep_ToolTip"].Value);
            builder.OpenElement(73, "svg");
            builder.AddAttribute(74, "class", "icon");
            // The two split buttons differ only in this boolean, false here and true on the next
            // button; the type argument is passed to the pages model unchanged.
            builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PagesVm?.SplitDocument<TreeDocumentViewModelV>(false); }));
            builder.AddMarkupContent(76, "<use xlink:href=\"#icon-splitcopy\"></use>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(77, "\r\n\r\n    ");

            builder.OpenElement(78, "button");
            builder.AddAttribute(79, "class", "iconbutton icongrey");
            builder.AddAttribute(80, "title", L["Button_Page_SplitAndClear_ToolTip"].Value);
            builder.OpenElement(81, "svg");
            builder.AddAttribute(82, "class", "icon");
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { PagesVm?.SplitDocument<TreeDocumentViewModelV>(true); }));
            builder.AddMarkupContent(84, "<use xlink:href=\"#icon-splitclear\"></use>");
            builder.CloseElement();
            builder.CloseElement();

            // Closes the outer imagetoolbar div; every OpenElement above must have its
            // CloseElement before this point or the tree is unbalanced.
            builder.CloseElement();
        }
    }

}
