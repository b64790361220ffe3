/*
 * Renders the ValidationBatch page with bUnit on a fresh copy of the sample preview folder and
 * drives it through DOM events, the way a user would. Render registers the services and the
 * PreviewPath setting, then waits until loading has either made a document current or raised the
 * batch error dialog. Each test then checks the markup, the view model or the JS interop calls
 * that bUnit records. xUnit builds a new instance of the class for each test, so every test gets
 * its own context and folder copy, and Dispose tears the context down.
 */
using Bunit;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages;
using CyteNix.Pages.Validation.Components;
using CyteNix.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace CyteNix.Tests
{
    /// <summary>
    /// The validation page as the program starts it, on the sample preview folder.
    /// </summary>
    public class PageTests : IDisposable
    {
        /// <summary>
        /// A new context for each test instance, so services registered in Render never collide
        /// with those of an earlier test.
        /// </summary>
        private readonly BunitContext context = new();
        /// <summary>
        /// The Sample constructor copies the examples into a new temp folder, so edits made by one
        /// test never reach another.
        /// </summary>
        private readonly Sample sample = new();

        private IRenderedComponent<ValidationBatch> Render(string previewPath)
        {
            // Loose mode answers JS calls that were never set up with default results instead of
            // throwing. It still records every invocation, which the zoom and focus tests read.
            context.JSInterop.Mode = JSRuntimeMode.Loose;
            context.Services.AddLocalization(options => options.ResourcesPath = "Resources");
            context.Services.AddScoped<ModalService>();
            context.Services.AddScoped<SpinnerService>();
            // The folder under test reaches the page only through the PreviewPath configuration
            // key.
            context.Services.AddSingleton<IConfiguration>(new ConfigurationBuilder()
                .AddInMemoryCollection(new Dictionary<string, string> { ["PreviewPath"] = previewPath }).Build());
            var page = context.Render<ValidationBatch>();
            // Loading runs asynchronously. Success shows as a current document, and a failed load
            // as the batch error flag. WaitForState throws if neither happens within 20 seconds.
            page.WaitForState(() => page.Instance.ViewModel.CurrentDocument != null || page.Instance.ViewModel.IsShowBatchErrorDialog, TimeSpan.FromSeconds(20));
            // Blocks on an empty action on the renderer's dispatcher, so work already queued there
            // finishes before the test queries the markup.
            page.InvokeAsync(() => { }).Wait();
            return page;
        }

        /// <summary>
        /// Chooses "Invoice" in the type combobox and presses Enter, as a user does.
        /// </summary>
        private static void ChooseInvoiceType(IRenderedComponent<ValidationBatch> page)
        {
            // A function rather than a stored element, because a re-render can replace the
            // container and leave an earlier reference stale.
            Func<AngleSharp.Dom.IElement> type = () => page.FindAll(".fieldcontainer").First(p => p.QuerySelector("#InvoiceType") != null);
            type().FocusIn();
            page.Find(".field-combobox-selected").Click();
            // Picks the list item by its exact text. First throws if the open list has no
            // "Invoice" item.
            page.FindAll(".k-list li").First(p => p.TextContent == "Invoice").Click();
            // The key goes to the container rather than the input, and Enter is what validates the
            // chosen value.
            type().KeyDown(new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" });
        }

        [Fact]
        public void OpensTheBatchAtTheFirstInvalidDocument()
        {
            var page = Render(sample.PreviewPath);

            // The batch header shows the batch number, and the three documents appear as tree
            // headers.
            Assert.Equal("1042", page.Find(".batchheader span").TextContent);
            Assert.Equal(3, page.FindAll(".docheader").Count);
            // The page opens on the document named inv-1001, and its first page image is inlined
            // as a jpg data URI.
            Assert.Contains("inv-1001", page.Find(".treeview-doc-active").TextContent);
            Assert.StartsWith("data:image/jpg;base64,", page.Find("#imagecanvas img").GetAttribute("src"));
            Assert.Equal(2, page.FindAll(".listview-item img").Count);
            Assert.Equal(new[] { "Invoice", "Details" }, page.FindAll(".mdc-tab").Select(p => p.TextContent));
            Assert.Equal("Batch reference", page.FindComponents<FieldsContainer>()[1].Find(".fieldlabel").TextContent);
            // The trailing space shows the value is displayed exactly as extracted, before any
            // formatter runs.
            Assert.Equal("inv-1001 ", page.Find("#InvoiceNumber").GetAttribute("value"));
            Assert.Contains("Green", page.Find("#InvoiceNumber").GetAttribute("style"));
            // The invoice type combobox carries the invalid style, while the number is green.
            Assert.NotNull(page.Find(".field-combobox-invalid #InvoiceType"));

            // Switching to the second document rebinds the same #InvoiceNumber element, now styled
            // red.
            page.FindAll(".docheader")[1].Click();
            Assert.Contains("Red", page.Find("#InvoiceNumber").GetAttribute("style"));
        }

        [Fact]
        public void AFolderWithoutABatchShowsTheBatchError()
        {
            var logged = new LogEvents();
            // Serilog's logger is global, so the test replaces it to capture the page's errors in
            // the list below.
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(logged).CreateLogger();

            var page = Render(Path.Combine(sample.PreviewPath, "missing"));
            // Flushes the sink and resets the global logger before the assertions read the
            // captured events.
            Log.CloseAndFlush();

            Assert.Equal("The batch could not be opened.", page.Find(".dialog div").TextContent);
            // Single requires exactly one Error event, and it must carry the exception from the
            // missing folder.
            Assert.IsType<DirectoryNotFoundException>(logged.Single(p => p.Level == LogEventLevel.Error).Exception);
        }

        /// <summary>
        /// A list that is also a sink, so the test can query the captured events with LINQ.
        /// </summary>
        private sealed class LogEvents : List<LogEvent>, ILogEventSink
        {
            public void Emit(LogEvent logEvent) => Add(logEvent);
        }

        [Fact]
        public void KeysOpenTheFieldAndPageTextDialogs()
        {
            var page = Render(sample.PreviewPath);
            // The key helper wraps the page's own view model, so the dialogs it opens show up in
            // the rendered page.
            var keys = new CyteNix.Data.Validation.JsInteropHelper(page.Instance.ViewModel);

            // Each key code opens a different dialog: the first the document fields, the second
            // the batch fields, the third the page text. Running on the dispatcher keeps the
            // change on the renderer's thread.
            page.InvokeAsync(() => keys.HandleKeyDown(68));
            // A row's text is the field name directly followed by its value, as in
            // "InvoiceTypeInvoicee".
            page.WaitForAssertion(() => Assert.Contains(page.FindAll(".dialog tr"), p => p.TextContent.Contains("InvoiceTypeInvoicee")));
            // Closes the open dialog before the next key, so the next Find reaches the new dialog.
            page.Find(".dialog button").Click();
            page.InvokeAsync(() => keys.HandleKeyDown(66));
            page.WaitForAssertion(() => Assert.Equal("BatchReferencePREVIEW-1042", page.Find(".dialog tr").TextContent));
            page.Find(".dialog button").Click();
            page.InvokeAsync(() => keys.HandleKeyDown(84));
            page.WaitForAssertion(() => Assert.StartsWith("INVOICE Invoice number: INV-1001", page.Find(".dialog div").TextContent));
        }

        [Fact]
        public void MessagesAreTranslatedWithTheirParameters()
        {
            var page = Render(sample.PreviewPath);

            // The parameter is itself a resource key. It is translated and inserted into the
            // message, giving "next" in the text below.
            page.InvokeAsync(() => page.Instance.ViewModel.SendError("Message_Error_MoveToDocument", ["Move_Next"]));

            page.WaitForAssertion(() => Assert.Equal("Could not move to the next document.", page.Find(".message.errtext").TextContent));
        }

        [Fact]
        public void ZoomButtonsCallTheCanvasFunctions()
        {
            var page = Render(sample.PreviewPath);

            // Toolbar buttons 4 to 7 are the zoom buttons, clicked in the order listed in the
            // assertion.
            for (var i = 4; i < 8; i++)
            {
                page.FindAll("#imagetoolbar button")[i].Click();
            }

            // The filter drops every interop call not made through canvasFunctions, such as focus
            // calls.
            Assert.Equal(new[] { "canvasFunctions.zoomIn", "canvasFunctions.zoomOut", "canvasFunctions.zoomFullPage", "canvasFunctions.zoomPageWidth" },
                context.JSInterop.Invocations.Select(p => p.Identifier).Where(p => p.StartsWith("canvasFunctions")));
        }

        [Fact]
        public void TheFormShowsTheActiveTabAndMissingFields()
        {
            var page = Render(sample.PreviewPath);
            var fields = page.FindComponent<FieldsContainer>();

            // The second tab holds an expansion panel and the line-item table.
            page.Find(".mdc-tab:nth-child(2)").Click();
            Assert.Equal("More", page.Find(".mat-expansion-panel-header").TextContent.Trim());
            Assert.Equal(new[] { "Description", "Amount" }, page.FindAll(".k-grid th").Select(p => p.TextContent));
            Assert.Equal("Consulting", page.Find(".k-grid td input").GetAttribute("value"));

            // The unqualified selector finds the first tab, which takes the form back to the
            // fields shown at load.
            page.Find(".mdc-tab").Click();
            Assert.True(page.Find("#Paid").HasAttribute("checked"));
            // Removing the field from the view model's list and re-rendering on the dispatcher
            // makes the panel report it as missing.
            fields.Instance.FieldsViewModel.Fields.RemoveAll(p => p.Name == "Supplier");
            page.InvokeAsync(() => fields.Instance.NotifyStateHasChanged());
            page.WaitForAssertion(() => Assert.Contains("Missing fields: Supplier", page.Find(".fieldspanel").TextContent));
        }

        [Fact]
        public void ACheckboxClickSetsTheOmrReturnValueThatStaysAfterSwitchingDocuments()
        {
            var page = Render(sample.PreviewPath);
            var viewModel = page.Instance.ViewModel;

            // Unchecking stores an empty string and checking stores "X", and each document keeps
            // its own value.
            page.Find("#Paid").Change(false);
            Assert.Equal("", Sample.Field(viewModel, "Paid").Value);
            page.FindAll(".docheader")[1].Click();
            page.Find("#Paid").Change(true);
            Assert.True(page.Find("#Paid").HasAttribute("checked"));
            // Back on the first document the checkbox shows its own unchecked state, not the
            // second document's.
            page.FindAll(".docheader")[0].Click();
            Assert.False(page.Find("#Paid").HasAttribute("checked"));
            page.FindAll(".docheader")[1].Click();
            Assert.Equal("X", Sample.Field(viewModel, "Paid").Value);
        }

        [Fact]
        public void AChosenComboboxValueIsValidatedOnEnterAndTheNextInvalidFieldIsFocusedOnItsTab()
        {
            var page = Render(sample.PreviewPath);

            ChooseInvoiceType(page);

            // The wait covers the asynchronous move from the combobox to Reference, the next
            // invalid field.
            page.WaitForAssertion(() => Assert.Contains("#5A8DEE", page.Find("#Reference").GetAttribute("style")));
            // The tab containing a span is the active one, so the form switched to Details, where
            // Reference lies.
            Assert.Equal("Details", page.Find(".mdc-tab:has(span)").TextContent);
            // Focus is requested through JS with the field's name as the first argument.
            Assert.Contains(context.JSInterop.Invocations, p => p.Identifier == "validationFunctions.focus" && (string)p.Arguments[0] == "Reference");
        }

        [Fact]
        public void ATableCellEditChangesItsRowAndIsValidatedInTheFlow()
        {
            var page = Render(sample.PreviewPath);
            var viewModel = page.Instance.ViewModel;
            var table = (FieldTableViewModel)viewModel.FieldsViewModel.Fields.Single(p => p is FieldTableViewModel);
            var enter = new Microsoft.AspNetCore.Components.Web.KeyboardEventArgs { Key = "Enter" };

            page.Find(".mdc-tab:nth-child(2)").Click();
            // In the two-column grid, input 3 is the second row's Amount. The table's Amount value
            // joins the rows with "|", as in "100.00|30.75".
            page.FindAll(".k-grid td input")[3].Change("30.75");
            Assert.Equal("100.00|30.75", table.ValidationFields[1].ExtractionResult.Value);
            // An edited cell leaves the table invalid until the flow validates it.
            Assert.False(table.IsValid);

            page.Find(".mdc-tab").Click();
            ChooseInvoiceType(page);
            page.Find("#Reference").FocusIn();
            page.Find("#Reference").Change("R-1");
            page.Find("#Reference").KeyUp(enter);
            // Enter on the valid Reference moves the selection into the table's fields, the next
            // field to check.
            Assert.IsType<FieldTableFieldViewModel>(viewModel.FieldsViewModel.SelectedField);
            page.Find("#Supplier").KeyUp(enter);

            // Enter on Supplier finishes the document, and the page moves on to the second one.
            page.WaitForAssertion(() => Assert.Same(viewModel.Documents[1], viewModel.CurrentDocument));
            page.FindAll(".docheader")[0].Click();
            page.Find(".mdc-tab:nth-child(2)").Click();
            // Back on the first document, the grid still holds the edited amount in its row.
            Assert.Equal(new[] { "Consulting", "100.00", "Travel", "30.75" }, page.FindAll(".k-grid td input").Select(p => p.GetAttribute("value")));
        }

        [Fact]
        public void ALookupButtonShowsTheDialogWithItsRecords()
        {
            var page = Render(sample.PreviewPath);

            // The lookup button is found by its caption, and First throws if no button has it.
            page.FindAll(".fields-btn-cont button").First(p => p.TextContent == "Find customer").Click();

            page.WaitForAssertion(() => Assert.Equal(2, page.FindAll(".animatelookupshow tbody tr").Count));
        }

        [Fact]
        public void TheConfirmPopupRunsTheActionOnOk()
        {
            var page = Render(sample.PreviewPath);
            var viewModel = page.Instance.ViewModel;
            // Set directly on the view model, so the delete button acts on the second page.
            viewModel.PagesViewModel.SelectedPage = viewModel.PagesViewModel.Pages[1];

            // The third button from the end of the toolbar is the delete button, and it asks for
            // confirmation first.
            page.Find("#imagetoolbar button:nth-last-child(3) svg").Click();
            page.WaitForAssertion(() => Assert.Equal("Delete page", page.Find(".dialog div").TextContent));
            // The secondary button cancels, so both pages remain.
            page.Find(".dialog .btnsecondary").Click();
            Assert.Equal(2, viewModel.ImageViewerViewModel.PageCount);

            page.Find("#imagetoolbar button:nth-last-child(3) svg").Click();
            // The primary button confirms, leaving one thumbnail.
            page.Find(".dialog .btn").Click();
            page.WaitForAssertion(() => Assert.Single(page.FindAll(".listview-item img")));
        }

        public void Dispose()
        {
            context.Dispose();
        }
    }
}
