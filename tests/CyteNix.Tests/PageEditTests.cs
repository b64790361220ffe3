/*
 * Checks page deletion and document splitting on the sample batch, whose first document has two
 * pages. Each edit is confirmed by closing sample.Modal with true, and the result is checked in
 * the view models, in the PDF file on disk through PdfSharpCore, in the OCR results and in the
 * field alternatives. The last test deletes the PDF file first and checks that the user is told
 * the edit failed.
 */
using CECommon.Structures;
using CyteNix.Data.Validation.StructureViewModels;
using PdfSharpCore.Pdf.IO;
using static CyteNix.Tests.Sample;

namespace CyteNix.Tests
{
    /// <summary>
    /// Deleting a page and splitting a document at a page, confirmed in the popup as the toolbar does.
    /// </summary>
    public class PageEditTests
    {
        private readonly Sample sample = new();

        /// <summary>
        /// Opens the medium's PDF in import mode only to count its pages; the using disposes it
        /// right after.
        /// </summary>
        private static int PdfPages(Medium medium)
        {
            using var pdf = PdfReader.Open(medium.FileName, PdfDocumentOpenMode.Import);
            return pdf.PageCount;
        }

        [Fact]
        public void DeletingAPageRemovesItFromThePdfPagesOcrAndZonesAndShowsTheNextPage()
        {
            var vm = sample.Load();
            var medium = vm.CurrentDocument.Document.Media[0];
            // The second page's image is recorded before the first page is selected, since the
            // first page is the one that gets removed.
            vm.PagesViewModel.SelectedPage = vm.PagesViewModel.Pages[1];
            var secondPage = vm.ImageViewerViewModel.CurrentImageBase64;
            vm.PagesViewModel.SelectedPage = vm.PagesViewModel.Pages[0];

            vm.PagesViewModel.RemovePage();
            // The deletion is checked only after the confirmation popup is closed with true.
            sample.Modal.Close(true);

            // One page is left in the thumbnails, the viewer, the PDF file and the first OCR
            // result.
            Assert.Equal((1, 1, 1, 1), (vm.PagesViewModel.Pages.Count, vm.ImageViewerViewModel.PageCount, PdfPages(medium), medium.OcrResults[0].Pages.Count));
            Assert.Equal((secondPage, true), (vm.ImageViewerViewModel.CurrentImageBase64, vm.PagesViewModel.Pages[0].IsSelected));
            // InvoiceNumber's alternative lay on the deleted page and loses its Line;
            // CustomerName's alternative moves from page index 1 to page index 0, and its zone is
            // still drawn.
            Assert.Null(Field(vm, "InvoiceNumber").Field.ExtractionResult.Alternatives[0].Line);
            Assert.Equal(0, Field(vm, "CustomerName").Field.ExtractionResult.Alternatives[0].PageIndex);
            Assert.Contains(vm.ImageViewerViewModel.Zones, p => p.Header == "CustomerName" && p.Y > 0);

            // Switching away and back reloads the first document, whose only OCR page now starts
            // with the word "Page".
            vm.CurrentDocumentViewer = vm.Documents[1];
            vm.CurrentDocumentViewer = vm.Documents[0];
            Assert.Equal("Page", vm.CurrentDocument.Document.Media[0].OcrResults[0].Pages.Single().Words[0].Text);
        }

        [Fact]
        public void SplittingKeepsTheFieldsInTheNewDocumentWithTheLaterPages()
        {
            var vm = sample.Load();
            var original = vm.CurrentDocument.Document;
            vm.PagesViewModel.SelectedPage = vm.PagesViewModel.Pages[1];

            // Splitting at the second page without clearing inserts the new document right after
            // the original, at index 1, and makes it current, so the batch grows to four
            // documents.
            vm.PagesViewModel.SplitDocument<TreeDocumentViewModelV>(false);
            sample.Modal.Close(true);

            var split = vm.Documents[1].Document;
            Assert.Equal(4, vm.Documents.Count);
            Assert.Same(split, vm.CurrentDocument.Document);
            // Each PDF keeps one page, and the moved OCR words are renumbered to page index 0.
            Assert.Equal((1, 1), (PdfPages(original.Media[0]), PdfPages(split.Media[0])));
            Assert.Equal(("Page", 0), (split.Media[0].OcrResults[0].Pages[0].Words[0].Text, split.Media[0].OcrResults[0].Pages[0].Words[0].PageIndex));
            var name = split.ExtractionResults.Results.First(p => p.ExtractionField.Name == "CustomerName");
            // CustomerName's value and alternative follow its page into the new document, while
            // the original's alternative loses its Line.
            Assert.Equal(("Acme Trading", 0), (name.Value, name.Alternatives[0].PageIndex));
            Assert.Null(original.ExtractionResults.Results.First(p => p.ExtractionField.Name == "CustomerName").Alternatives[0].Line);
            // The trailing space comes from the original's first field value "inv-1001 ".
            Assert.Equal("Split from inv-1001 ", Field(vm, "Reference").Value);
        }

        [Fact]
        public void SplittingAndClearingEmptiesTheNewDocumentsFields()
        {
            var vm = sample.Load();
            vm.PagesViewModel.SelectedPage = vm.PagesViewModel.Pages[1];

            // Clearing empties the new document's fields and marks them modified, while the
            // original keeps "inv-1001 ".
            vm.PagesViewModel.SplitDocument<TreeDocumentViewModelV>(true);
            sample.Modal.Close(true);

            var number = Field(vm, "InvoiceNumber");
            Assert.Equal(("", true), (number.Value, number.IsModified));
            Assert.Equal("inv-1001 ", vm.Documents[0].Document.ExtractionResults.Results[0].Value);
        }

        [Fact]
        public void DeletingAPageOfAMissingPdfTellsTheUser()
        {
            var vm = sample.Load();
            // With its PDF deleted, the page cannot be removed: exactly one error message is shown
            // and both pages remain.
            File.Delete(sample.TempFile("doc1.pdf"));

            vm.PagesViewModel.RemovePage();
            sample.Modal.Close(true);

            Assert.Equal("Message_Error_PageDeletion", sample.Messages.Single());
            Assert.Equal(2, vm.PagesViewModel.Pages.Count);
        }
    }
}
