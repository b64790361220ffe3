/*
 * Hosts the validation page. It builds a ValidationBatchViewModel wired to this component's
 * refresh, focus and message callbacks, loads the batch from the PreviewPath setting, and renders
 * the header, documents, image, pages, fields and lookup panels. It also renders any dialogs that
 * the view model or ModalService flags as shown. Changes from either source reach the screen
 * through Refresh. Focus requests are stored and carried out after the next render, once the
 * target input exists. JavaScript setup runs only on the first render, and Dispose unhooks the
 * modal event and disposes the view model and interop.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages.Validation.Components;
using CyteNix.Services;

namespace CyteNix.Pages
{
    /// <summary>
    /// The validation page: opens the batch of the preview folder given by the PreviewPath setting.
    /// </summary>
    [Route("/")]
    public class ValidationBatch : ComponentBase, IDisposable
    {
        [Inject] private ModalService ModalService { get; set; }
        [Inject] private SpinnerService SpinnerService { get; set; }
        [Inject] private IStringLocalizer<ValidationBatch> Localize { get; set; }
        [Inject] private IConfiguration Configuration { get; set; }
        [Inject] private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Created on the first render, because JS interop cannot be used before it. It is null
        /// until then, hence the null check in Dispose.
        /// </summary>
        private JsInteropValidation jsInterop;
        /// <summary>
        /// Id of the input to focus after the next render. It is cleared before the JS call, so
        /// later renders do not focus it again.
        /// </summary>
        private string focusFieldId;
        /// <summary>
        /// Text shown in the header. It stays until the next ShowMessage replaces it.
        /// </summary>
        private string message;
        private bool isErrorMessage;

        public ValidationBatchViewModel ViewModel { get; private set; }

        protected override async Task OnInitializedAsync()
        {
            // The title argument of both message actions is dropped, and the region argument of
            // StateHasChanged is ignored, so every change re-renders the whole page.
            ViewModel = new ValidationBatchViewModel(ModalService, SpinnerService)
            {
                Localize = Localize,
                StateHasChanged = region => InvokeAsync(StateHasChanged),
                MoveToField = MoveToField,
                SendMessageAction = (title, key, parameters) => ShowMessage(key, parameters, false),
                SendErrorAction = (title, key, parameters) => ShowMessage(key, parameters, true)
            };
            // Subscribed before the batch loads, so a popup shown during loading still re-renders
            // the page.
            ModalService.OnChange += Refresh;
            await ViewModel.LoadBatch(Configuration["PreviewPath"]);
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            if (firstRender)
            {
                jsInterop = new JsInteropValidation(JSRuntime);
                await jsInterop.CallLoadEventsHelper(ViewModel);
                await jsInterop.CallInitalizeCanvasHelper(ViewModel);
            }
            // Checked on every render, not only the first. MoveToField sets the id and asks for a
            // render, and the focus happens here after the field's tab has been drawn.
            if (focusFieldId != null)
            {
                var id = focusFieldId;
                focusFieldId = null;
                await JSRuntime.InvokeVoidAsync("validationFunctions.focus", id);
            }
        }

        private void Refresh()
        {
            // InvokeAsync queues StateHasChanged on the component's dispatcher, since the view
            // model and the modal service may raise changes from outside a render. The returned
            // task is not awaited.
            InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Shows the tab of the field and focuses it.
        /// </summary>
        private void MoveToField(FieldBaseViewModel field)
        {
            // Selecting the field's tab first puts its input into the next render, so the focus
            // call in OnAfterRenderAsync can find it by its name.
            field.Parent.SelectedTabIndex = field.TabIndex;
            focusFieldId = field.Name;
            Refresh();
        }

        /// <summary>
        /// Shows a message translated through the localizer, with its parameters translated too.
        /// </summary>
        private void ShowMessage(string key, string[] parameters, bool isError)
        {
            // Each parameter is itself a resource key. With key "Saved {0}" and parameters
            // ["Batch"], the localized format is filled with the localized "Batch". A key without
            // a resource falls back to the key text, as IStringLocalizer does.
            message = parameters == null ? Localize[key] : Localize[key, parameters.Select(p => (object)Localize[p].Value).ToArray()];
            isErrorMessage = isError;
            Refresh();
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "batchheader");
            builder.OpenElement(2, "span");
            builder.AddContent(3, ViewModel.BatchHeader);
            builder.CloseElement();
            builder.OpenElement(4, "span");
            builder.AddAttribute(5, "class", isErrorMessage ? "message errtext" : "message");
            builder.AddContent(6, message);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "validationpage");
            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "documentspanel");
            builder.OpenComponent<DocumentsContainer>(11);
            builder.AddComponentParameter(12, "ViewModel", ViewModel);
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "imagepanel");
            builder.OpenComponent<ImageToolbarV>(15);
            builder.AddComponentParameter(16, "BatchVm", ViewModel);
            builder.CloseComponent();
            builder.OpenComponent<ImageView>(17);
            builder.AddComponentParameter(18, "ViewModel", ViewModel.ImageViewerViewModel);
            builder.CloseComponent();
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "pagespanel");
            builder.OpenComponent<PagesContainer>(21);
            builder.AddComponentParameter(22, "ViewModel", ViewModel.PagesViewModel);
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(23, "div");
            builder.AddAttribute(24, "class", "fieldspanel");
            // Document fields and batch fields use the same container. A set whose Tabs is null
            // gets no container at all.
            foreach (var fields in new[] { ViewModel.FieldsViewModel, ViewModel.BatchFieldsViewModel }.Where(p => p.Tabs != null))
            {
                builder.OpenComponent<FieldsContainer>(25);
                builder.AddComponentParameter(26, "FieldsViewModel", fields);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenComponent<LookupDialog>(27);
            builder.AddComponentParameter(28, "ViewModel", ViewModel);
            builder.CloseComponent();

            // Each flag is checked on its own, so several dialogs can be shown at once, stacked in
            // this order.
            if (ViewModel.IsShowBatchErrorDialog)
            {
                builder.AddContent(29, Dialog(ViewModel.BatchErrorMessage, null, () => ViewModel.IsShowBatchErrorDialog = false));
            }
            // One table serves both field-collection dialogs, with a row of key, value and display
            // value per entry. OK clears both flags, whichever one opened it.
            if (ViewModel.IsShowDocumentFieldsCollectionDialog || ViewModel.IsShowBatchFieldsCollectionDialog)
            {
                builder.AddContent(30, Dialog(null, content =>
                {
                    content.OpenElement(31, "table");
                    foreach (var info in ViewModel.FieldInfoCollection)
                    {
                        content.OpenElement(32, "tr");
                        foreach (var text in new[] { info.Key, info.Value, info.DisplayValue })
                        {
                            content.OpenElement(33, "td");
                            content.AddContent(34, text);
                            content.CloseElement();
                        }
                        content.CloseElement();
                    }
                    content.CloseElement();
                }, () => ViewModel.IsShowDocumentFieldsCollectionDialog = ViewModel.IsShowBatchFieldsCollectionDialog = false));
            }
            if (ViewModel.IsShowPageTextDialog)
            {
                var viewer = ViewModel.ImageViewerViewModel;
                // Uses the first OCR result of the current medium and its page whose PageIndex
                // matches the viewer. A null medium, result list or page gives an empty dialog
                // text.
                var page = viewer.CurrentMedium?.OcrResults?.FirstOrDefault()?.Pages.FirstOrDefault(p => p.PageIndex == viewer.PageIndex);
                builder.AddContent(35, Dialog(string.Join(" ", page?.Words.Select(p => p.Text) ?? Enumerable.Empty<string>()), null, () => ViewModel.IsShowPageTextDialog = false));
            }
            if (ModalService.IsVisible)
            {
                // OK closes with confirmation, which runs the stored action. Cancel is offered
                // only when the popup asked for it, and closes without running the action.
                builder.AddContent(36, Dialog(ModalService.Title, content => content.AddContent(37, ModalService.Message), () => ModalService.Close(true),
                    ModalService.IsCancelVisible ? () => ModalService.Close(false) : null));
            }
        }

        /// <summary>
        /// A dialog with a text, optional content, an OK button and an optional Cancel button.
        /// </summary>
        private RenderFragment Dialog(string text, RenderFragment content, Action close, Action cancel = null) => builder =>
        {
            // The fragment's sequence numbers start again at 0, because a fragment added through
            // AddContent forms its own region. A null content fragment renders nothing.
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dialog");
            builder.OpenElement(2, "div");
            builder.AddContent(3, text);
            builder.CloseElement();
            builder.AddContent(4, content);
            builder.OpenElement(5, "button");
            builder.AddAttribute(6, "class", "btn");
            // Because the callback's receiver is this page, the page re-renders after the click.
            // That is what hides a dialog whose close action only clears a flag.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, close));
            builder.AddContent(8, "OK");
            builder.CloseElement();
            if (cancel != null)
            {
                builder.OpenElement(9, "button");
                builder.AddAttribute(10, "class", "btn btnsecondary");
                builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, cancel));
                builder.AddContent(12, "Cancel");
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        public void Dispose()
        {
            // Unsubscribing first stops a late OnChange from re-rendering a component that is
            // being torn down.
            ModalService.OnChange -= Refresh;
            ViewModel?.Dispose();
            jsInterop?.Dispose();
        }
    }
}
