/*
 * Drives a validation view model loaded from the sample batch of three documents, the first with
 * two pages. The tests cover choosing documents by next and previous, by direct assignment and by
 * the pager, a batch with one profile per document type, moving between pages by thumbnail,
 * toolbar and typed number, text search across documents, and zone selection on the page image
 * through JsInteropHelper. Each test loads its own batch, so state changed in one test does not
 * carry over to another.
 */
using CEActValidation.Settings;
using CyteNix.Data;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.ImageViewerViewModels;
using static CyteNix.Tests.Sample;

namespace CyteNix.Tests
{
    /// <summary>
    /// Moving through documents and pages, searching documents and selecting zones on the page image.
    /// </summary>
    public class NavigationTests
    {
        private readonly Sample sample = new();

        [Fact]
        public void DocumentsAreChosenByClickPreviousNextPagingAndCollapse()
        {
            var vm = sample.Load();
            // The same view model is used as a BaseBatchViewModel to reach the documents pager.
            BaseBatchViewModel list = vm;
            // The document and pager indexes shown to the user are one-based: the first document
            // is 1.
            Assert.Equal(1, list.DocumentsPagerIndex);

            vm.SelectNextDocument();
            Assert.Equal(2, vm.DocumentIndexViewer);
            Assert.Equal("Globex Retail", Field(vm, "CustomerName").Value);
            vm.SelectPrevDocument();
            Assert.Equal(1, vm.DocumentIndexViewer);
            // Assigning CurrentDocumentViewer jumps straight to the third document, whose
            // InvoiceNumber is INV-3003.
            vm.CurrentDocumentViewer = vm.Documents[2];
            Assert.Equal("INV-3003", Field(vm, "InvoiceNumber").Value);

            // Two next-page steps still leave pager index 1, because all three documents fit on
            // one page.
            list.SelectNextDocumentsPage();
            list.SelectNextDocumentsPage();
            Assert.Equal(1, list.DocumentsPagerIndex);
            vm.ToggleDocumentsMenuCollapse();
            Assert.False(vm.IsDocumentsMenuExpanded);
        }

        [Fact]
        public void InABatchWithAProfilePerDocumentTypeTheBatchFormKeepsTheBatchProfile()
        {
            var vm = sample.Load();
            // With a profile per document type, switching documents must not swap the batch form's
            // settings; Assert.Same checks that the batch form still holds the very Settings
            // object it was loaded with.
            vm.Settings.ProfileType = ValidationProfileTypes.Multiple;

            vm.CurrentDocumentViewer = vm.Documents[1];

            Assert.Same(vm.Settings, vm.BatchFieldsViewModel.Settings);
        }

        [Fact]
        public void PagesAreChosenByThumbnailToolbarAndNumber()
        {
            var vm = sample.Load();
            var image = vm.ImageViewerViewModel;
            var pages = vm.PagesViewModel.Pages;
            // The first page's base64 image is kept so that returning to page one can be compared
            // with it.
            var first = image.CurrentImageBase64;

            // The thumbnail and the viewer stay in step: selecting the second thumbnail sets the
            // zero-based PageIndex to 1, and PageFirst moves the thumbnail selection back.
            vm.PagesViewModel.SelectedPage = pages[1];
            Assert.Equal(1, image.PageIndex);
            Assert.NotEqual(first, image.CurrentImageBase64);
            image.PageFirst();
            Assert.Equal((first, true, false), (image.CurrentImageBase64, pages[0].IsSelected, pages[1].IsSelected));
            vm.PagesViewModel.SelectedPage = pages[1];
            Assert.Equal(1, image.PageIndex);
            // The steps trace 1 to 0, back to 1, then to 0.
            image.PagePrev();
            image.PageNext();
            image.PagePrev();
            Assert.Equal(0, image.PageIndex);
            image.PageLast();
            Assert.Equal(1, image.PageIndex);
            // SetPageIndexViewer takes the one-based page number as text; "3" is past the two
            // pages and is not applied, so "1" and the first thumbnail remain.
            image.SetPageIndexViewer("1");
            image.SetPageIndexViewer("3");
            Assert.Equal(("1", true), (image.PageIndexViewerString, pages[0].IsSelected));
        }

        [Fact]
        public void SearchMarksMatchingDocumentsAndStepsThroughThem()
        {
            var vm = sample.Load();

            // Search ignores case: "GLOBEX" marks only the second document, selects it and shows
            // match 1 of 1.
            vm.DocumentSearchText = "GLOBEX";
            vm.SearchDocument();
            Assert.Equal(new[] { false, true, false }, vm.Documents.Select(p => p.IsSearchMatchVisibility));
            Assert.Equal((1, 1), (vm.DocumentSearchIndexViewer, vm.DocumentSearchCount));
            Assert.Same(vm.Documents[1], vm.CurrentDocument);

            // "invoice" matches the first and third documents; the next match is document 3 at
            // position 2, and the previous match returns to document 1.
            vm.DocumentSearchText = "invoice";
            vm.SearchDocument();
            Assert.Equal((1, 2), (vm.DocumentSearchIndexViewer, vm.DocumentSearchCount));
            vm.SelectNextDocumentSearch();
            Assert.Equal((3, 2), (vm.DocumentIndexViewer, vm.DocumentSearchIndexViewer));
            vm.SelectPrevDocumentSearch();
            Assert.Equal(1, vm.DocumentIndexViewer);

            // With no match, the position and count are both 0; after clearing, the search bar is
            // hidden.
            vm.DocumentSearchText = "nothing like it";
            vm.SearchDocument();
            Assert.Equal((0, 0), (vm.DocumentSearchIndexViewer, vm.DocumentSearchCount));
            vm.ClearSearchDocument();
            vm.SearchDocument();
            Assert.False(vm.DocumentSearchVisibility);
        }

        [Fact]
        public void ZoneSelectionFillsTheSelectedFieldAndDrawsTheZones()
        {
            var vm = sample.Load();
            // JsInteropHelper receives the zone events the page image would send and writes into
            // the selected field.
            var image = new JsInteropHelper(vm);
            var number = Field(vm, "InvoiceNumber");
            vm.FieldsViewModel.SelectedField = number;

            // The drag starts at 210,205 and runs 70 left and 20 up; text selection fills the
            // field with "C-100", its zone turns green and selected, and other fields' zones such
            // as InvoiceType keep color "r".
            image.HandleZoneSelection(210, 205, -70, -20, MouseHandlingMode.TextSelection);
            Assert.Equal("C-100", number.Value);
            Assert.Equal(("green", "InvoiceNumber"), vm.ImageViewerViewModel.Zones.Where(p => p.GetIsSelected()).Select(p => (p.Color, p.Header)).Single());
            Assert.Contains(vm.ImageViewerViewModel.Zones, p => p.Header == "InvoiceType" && p.Color == "r");

            // A zero-size selection takes the single word at that point, "Paid:".
            image.HandleZoneSelection(50, 240, 0, 0, MouseHandlingMode.TextSelection);
            Assert.Equal("Paid:", number.Value);

            // Fixed selection keeps the drawn rectangle as the selected zone and leaves the field
            // empty.
            image.HandleZoneSelection(300, 400, 60, 40, MouseHandlingMode.FixedSelection);
            var zone = vm.ImageViewerViewModel.Zones.Single(p => p.GetIsSelected());
            Assert.Equal(("", 300, 400, 60, 40), (number.Value, Math.Round(zone.X), Math.Round(zone.Y), Math.Round(zone.Width), Math.Round(zone.Height)));
        }
    }
}
