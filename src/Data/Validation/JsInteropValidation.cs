/*
 * Connects a validation batch view model to browser script through Blazor JS interop.
 * JsInteropValidation creates a JsInteropHelper for the view model, wraps it in a
 * DotNetObjectReference and passes it to the script function LoadEvents. After that the script can
 * call the helper's JSInvokable methods for rectangle selections on the page image and for key
 * presses. CallInitalizeCanvasHelper sends the same reference to initializeCanvas, so
 * CallLoadEventsHelper must run first or the script receives null.
 */
using CECommon.Structures;
using CEScriptObjects;
using CyteNix.Data.Validation.ImageViewerViewModels;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.JSInterop;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using MatBlazor;
using CECommon.Settings;
using CECommon;
using System.Text.Json;

namespace CyteNix.Data.Validation;

public class JsInteropValidation : IDisposable
{
    private readonly IJSRuntime jsRuntime;

    private DotNetObjectReference<JsInteropHelper>? objRef;

    private bool isDisposed = false;

    private JsInteropHelper? jsInteropHelper;

    public JsInteropValidation(IJSRuntime jsRuntime)
    {
        this.jsRuntime = jsRuntime;
    }

    /// <summary>
    /// Each call builds a fresh helper and reference and passes the literal "test" plus the
    /// reference to LoadEvents.
    /// </summary>
    public ValueTask<string> CallLoadEventsHelper(ValidationBatchViewModel vm)
    {
        jsInteropHelper = new JsInteropHelper(vm);
        objRef = DotNetObjectReference.Create(jsInteropHelper);
        return jsRuntime.InvokeAsync<string>(
            "LoadEvents", "test", objRef);
    }

    public ValueTask<string> CallInitalizeCanvasHelper(ValidationBatchViewModel vm)
    {
        return jsRuntime.InvokeAsync<string>(
            "initializeCanvas", objRef);

    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (isDisposed)
        {
            return;
        }
        if (disposing)
        {
            // Disposing the reference stops further script calls into the helper before the helper
            // drops its view model.
            objRef?.Dispose();
            jsInteropHelper?.Dispose();
            jsInteropHelper = null;
            
        }
        isDisposed = true;
    }
}

public class JsInteropHelper : IDisposable
{
    private bool isDisposed = false;

    public JsInteropHelper(ValidationBatchViewModel vm)
    {
        this.ViewModel = vm;
    }

    public ValidationBatchViewModel ViewModel { get; set; }

    /// <summary>
    /// Receives a dragged rectangle in image pixels and first deselects every zone. Corners become
    /// fractions of the image size clamped to 0..1, and min and max order them so any drag
    /// direction gives the same box: startX 400 with width -100 on an 800-wide image gives 0.5 and
    /// 0.375, used as 0.375..0.5.
    /// </summary>
    [JSInvokable]
    public void HandleZoneSelection(double startX, double startY, double width, double height, MouseHandlingMode mouseHandlingMode)
    {
        try
        {
            var vm = ViewModel.ImageViewerViewModel;
            ViewModel.ImageViewerViewModel.Zones.ForEach(p =>
            {
                p.IsSelected = false;
                p.IsActive = false;
            });


            if (mouseHandlingMode == MouseHandlingMode.TextSelection)
            {
                var relativeStartX = Math.Max(Math.Min(startX / vm.ImageWidth, 1), 0);
                var relativeStartY = Math.Max(Math.Min(startY / vm.ImageHeight, 1), 0);

                var relativeEndX = Math.Max(Math.Min((startX + width) / vm.ImageWidth, 1), 0);
                var relativeEndY = Math.Max(Math.Min((startY + height) / vm.ImageHeight, 1), 0);

                (OcrLine? line, bool isZone) =  vm.GetZoneFromRect(Math.Min(relativeStartX, relativeEndX), Math.Min(relativeStartY, relativeEndY), Math.Max(relativeStartX, relativeEndX), Math.Max(relativeStartY, relativeEndY));

                // Only a matched OCR line sets the field, using the line's own text and bounds;
                // zones are redrawn whether or not a line was found.
                if (line != null)
                {
                    vm.SetFieldValue(line.Text, line.Left, line.Top, line.Width, line.Height, line.PageIndex, isZone);
                }
                ViewModel.StateHasChanged(ViewRegions.Zones);
            }
            if (mouseHandlingMode == MouseHandlingMode.FixedSelection)
            {
                // define zone corners according to actual image w/h ratio
                var relativeStartX = Math.Max(Math.Min(startX / vm.ImageWidth, 1), 0);
                var relativeStartY = Math.Max(Math.Min(startY / vm.ImageHeight, 1), 0);

                var relativeEndX = Math.Max(Math.Min((startX + width) / vm.ImageWidth, 1), 0);
                var relativeEndY = Math.Max(Math.Min((startY + height) / vm.ImageHeight, 1), 0);
                // Fixed selection stores the box itself with empty text on the current page; width
                // and height are the absolute differences of the clamped corners.
                vm.SetFieldValue("", Math.Min(relativeStartX, relativeEndX), Math.Min(relativeStartY, relativeEndY), relativeEndX > relativeStartX ? relativeEndX - relativeStartX : relativeStartX - relativeEndX, relativeEndY > relativeStartY ? relativeEndY - relativeStartY : relativeStartY - relativeEndY, vm.PageIndex, true);

            }
        }
        catch (Exception ex)
        {
            // Failures are logged, reported by message key, and zones are redrawn to show the
            // cleared selection.
            Log.Error(ex, "Error handling zone selection");
            ViewModel.SendError("Message_Error_GeneralError");
            ViewModel.StateHasChanged(ViewRegions.Zones);
        }
    }

    [JSInvokable]
    public void HandleKeyDown(int key)
    {
        try
        {
            var vm = ViewModel.ImageViewerViewModel;

            switch (key)
            {
                case 27:
                    // Only a visible lookup is closed, and only then is the whole view redrawn.
                    if (ViewModel.IsLookupVisible)
                    {
                        ViewModel.IsLookupVisible = false;
                        ViewModel.StateHasChanged(ViewRegions.All);
                    }
                    break;
                case 68:
                    ViewModel.IsShowDocumentFieldsCollectionDialog = true;
                    break;
                case 66:
                    ViewModel.IsShowBatchFieldsCollectionDialog = true;
                    break;
                case 84:
                    ViewModel.IsShowPageTextDialog = true;
                    break;
                case 13: //Enter
                    break;
            }
            ViewModel.StateHasChanged(ViewRegions.Dialogs);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Error handling key down {key}", key);
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The view model reference is dropped once; later calls return early.
        if (isDisposed)
        {
            return;
        }
        if (disposing)
        {
            ViewModel = null;
        }
        isDisposed = true;
    }
}
