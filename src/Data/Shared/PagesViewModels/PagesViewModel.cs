/*
 * Keeps the page list for one tree document in a validation batch. It builds one TreePageViewModel
 * per validation page of the document's first medium, tracks which page is selected and which
 * pager page shows it, and reports selection changes back to the parent batch view model. Setting
 * Document calls LoadPages, which rebuilds the list and selects the first page. RemovePage and
 * SplitDocument act only after the user confirms a popup. They edit the medium's validation pages,
 * OCR results file and extraction result positions so page indexes stay consistent, then rebuild
 * the list or insert a new document view model into the batch.
 */
using System.Text.Json.Serialization;
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;

using CEActValidation;
using MatBlazor;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyteNix.Data.Shared.PagesViewModels;




public class PagesViewModel : IDisposable
{

    /// <summary>
    /// Backing field for Document; RemovePage reads it directly inside its confirmation callback.
    /// </summary>
    internal TreeDocumentViewModel document;

    private TreePageViewModel? selectedPage;

    /// <summary>
    /// One-based number of the pager page; SelectedPageIndex derives it from the page index and
    /// ItemsPerPage.
    /// </summary>
    private int pagerIndex = 0;

    public int ItemsPerPage { get; set; } = 8;

    /// <summary>
    /// Created lazily by Pages; LoadPages and RemovePage replace it with a freshly built list
    /// rather than refilling it.
    /// </summary>
    private List<TreePageViewModel>? pages;

    private bool isDisposed;

    /// <summary>
    /// Parent and Settings are assigned before Document because the Document setter calls
    /// LoadPages, which needs Settings to build pages and, through SelectedPage, Parent to report
    /// the selection.
    /// </summary>
    public PagesViewModel(TreeDocumentViewModel doc, SettingsProfile settings, BaseBatchViewModel parent)
    {
        this.Settings = settings;
        this.Parent = parent;
        this.Document = doc;
    }

    internal BaseBatchViewModel Parent { get; set; }

    public TreeDocumentViewModel Document
    {
        get
        {
            return document;
        }
        set
        {
            // Assigning the same document again does not reload; assigning null stores it without
            // touching the page list.
            if (document != value)
            {
                document = value;
                if (document != null)
                {
                    LoadPages();
                }
            }
        }
    }

    public SettingsProfile? Settings { get; set; }

    /// <summary>
    /// Write-only setter: selects Pages[value] when it differs from the current selection, then
    /// moves the pager so that page is visible. With ItemsPerPage 8, index 10 gives 10 / 8 = 1 by
    /// integer division, plus 1, so pager page 2. It writes pagerIndex directly, so unlike
    /// PagerIndex it raises no redraw of its own.
    /// </summary>
    public int SelectedPageIndex
    {
        set
        {
            if(value != Pages.IndexOf(selectedPage))
                SelectedPage = Pages[value];
            pagerIndex = (value / ItemsPerPage) + 1;
        }

    }

    public TreePageViewModel? SelectedPage
    {
        get
        {
            return selectedPage;
        }
        set
        {
            // Every page is deselected before the new one is marked, so at most one page carries
            // IsSelected; a null value leaves none selected.
            if (selectedPage != value)
            {
                foreach (TreePageViewModel item in Pages)
                {
                    item.IsSelected = false;
                }
                if (value != null)
                {
                    value.IsSelected = true;
                }
                this.selectedPage = value;
                // IndexOf yields -1 when the selection is null or not in Pages, and that value is
                // passed on to the parent as is.
                Parent.SetCurrentPageIndex(Pages.IndexOf(selectedPage));
                Parent.StateHasChanged(ViewRegions.All);
            }
        }
    }
    public int PagerIndex
    {
        get
        {
            return pagerIndex;
        }
        set
        {
            if (pagerIndex != value)
            {
                pagerIndex = value;
                Parent.StateHasChanged(ViewRegions.All);
            }
        }
    }

    /// <summary>
    /// Never returns null; the list is created on first access.
    /// </summary>
    internal List<TreePageViewModel> Pages
    {
        get
        {
            if (pages == null)
            {
                pages = new List<TreePageViewModel>();
            }
            return pages;
        }
    }

    public void LoadPages()
    {
        // The current list is cleared even when Settings is null and nothing is rebuilt.
        Pages.Clear();
        var tempPages = new List<TreePageViewModel>();

        if (Settings != null)
        {
            // PageCount must not exceed the ValidationPages count, and must be at least one, since
            // First() on an empty list throws.
            for (int i = 0; i < Document.Document.Media[0].PageCount; i++)
            {
                tempPages.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
            }
            pages = tempPages;
            SelectedPage = tempPages.First();
        }
    }
    internal void RemovePage()
    {

        Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Confirm_PageDelete_Title"), Parent.GetTranslation("Confirm_PageDelete_Message"), () =>
        {

            Medium medium = document.Document.Media[0];
            medium.IsZonesUpdated = true;
            TreePageViewModel selectedpage = SelectedPage;
            // idx is the removed page's own PageIndex, captured before any index is decremented,
            // and drives every renumbering below.
            int idx = selectedpage.PageIndex;
            try
            {
                // The PDF is updated before the validation page list is edited; its result is
                // stored on the removed page's view model.
                selectedpage.PdfPage = new Validator(null, 0, System.Threading.CancellationToken.None).UpdateDocumentPdf(medium, idx, null);
                medium.ValidationPages.Remove(selectedpage.Page);
                // Later pages shift down so indexes stay contiguous: removing index 2 of pages
                // 0..4 turns 3 and 4 into 2 and 3.
                foreach (ValidationPage page in medium.ValidationPages.Where(p => p.Index > idx))
                {
                    page.Index--;
                }
                foreach (var result in document.Document.ExtractionResults.Results)
                {
                    // Alternatives pointing into the removed page of medium 0 lose their Line, and
                    // those on later pages move down one; alternatives already without a Line are
                    // skipped and keep their PageIndex.
                    foreach (var alt in result.Alternatives.Where(p => p.Line != null))
                    {
                        if (alt.MediaIndex == 0 && alt.PageIndex == idx)
                        {
                            alt.Line = null;
                        }
                        if (alt.Line != null && alt.MediaIndex == 0 && alt.PageIndex > idx)
                        {
                            alt.PageIndex--;
                        }

                    }
                }

                
              
                // OCR results are loaded before editing; each profile's page at idx is kept in
                // StoredOcrPages under its ProfileId before DeletePage removes it.
                Parent.LoadOcrResults(document.Document);
                foreach (OcrResult ocrResult in document.Document.Media[0].OcrResults)
                {
                    selectedpage.StoredOcrPages.Add(ocrResult.ProfileId, ocrResult.Pages[idx]);
                    ocrResult.DeletePage(idx);
                }
                // The edited OCR results are written to the export path with a .tmp suffix, added
                // only when the path does not already end in it.
                Crypto.SerializeOcrResults(medium.OcrResultsExportFile + (medium.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), medium.OcrResults, Parent.DocProcess.ProcessId);
                // PageCount is synced from the trimmed list so the rebuild loop covers exactly the
                // remaining pages.
                medium.PageCount = medium.ValidationPages.Count;
                Pages.Clear();
                var tempPages = new List<TreePageViewModel>();

                if (Settings != null)
                {
                    for (int i = 0; i < Document.Document.Media[0].PageCount; i++)
                    {
                        tempPages.Add(new TreePageViewModel(Document.Document.Media[0], Document.Document.Media[0].ValidationPages[i], Document));
                    }
                    pages = tempPages;
                    // -1 is sent to the parent before the new selection reports its own index
                    // through the SelectedPage setter.
                    Parent.SetCurrentPageIndex(-1);
                    // Keeps the position where possible: removing index 2 of five pages selects
                    // the page now at 2; removing the last, index 4, selects Math.Min(4, 3) = 3.
                    // The list was just replaced, so the new object differs from the old selection
                    // and the setter runs.
                    SelectedPage = tempPages[Math.Min(idx, tempPages.Count - 1)];
                }

            }
            catch(Exception ex)
            {
                // A failure anywhere in the callback is logged with the page and document index
                // and reported through the parent by message key.
                Serilog.Log.Error(ex, $"Error removing page {idx} in document {(Parent.DocumentIndexViewer - 1)}");
                Parent.SendError("Message_Error_PageDeletion");
            }

        }, true);
    }

    /// <summary>
    /// After confirmation, cuts the current document at the selected page: the original keeps the
    /// earlier pages, and a cloned document with a new id keeps the selected page and the rest. The
    /// clone is wrapped in a view model of type T inserted right after the original; T needs a
    /// constructor taking the document, batch, process and settings, since Activator.CreateInstance
    /// passes those four.
    /// </summary>
    internal void SplitDocument<T>(bool clearFields) where T : TreeDocumentViewModel
    {
        Parent.ModalService.ShowPopupConfirm(Parent.GetTranslation("Confirm_SplitDocument_Title"), Parent.GetTranslation("Confirm_SplitDocument_Message"), async () =>
        {
            var batch = Parent;
            var doc = Document;
            var index = Pages.IndexOf(selectedPage);

            // Index 0 or -1 does nothing, since a split needs a page on each side.
            if (index > 0)
            {
                var origMedium = Document.Document.Media[0];
                try
                {
                    // The clone starts as a full copy of every page, OCR result and extraction
                    // result; the steps below trim each side.
                    var splitDoc = ObjectCopier.Clone(doc.Document);
                    splitDoc.DocumentId = Guid.NewGuid();

                    var splitMedium = splitDoc.Media[0];
                    new Validator(null, 0, System.Threading.CancellationToken.None).SplitDocumentPdf(doc.Document.Media[0], splitMedium, index);
                    splitMedium.IsZonesUpdated = true;
                    try
                    {
                        
                        // The clone gets its own OCR export file, a copy of the original in the
                        // same directory under a new GUID name, so both documents can be trimmed
                        // separately.
                        splitMedium.OcrResultsExportFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(origMedium.OcrResultsExportFile), Guid.NewGuid().ToString());
                        System.IO.File.Copy(origMedium.OcrResultsExportFile, splitMedium.OcrResultsExportFile);
                        batch.LoadOcrResults(doc.Document);

                        foreach (OcrResult result in origMedium.OcrResults)
                        {
                            // Deleting from the end keeps the remaining indexes valid; with 5
                            // pages and index 3, pages 4 then 3 go, leaving 0..2.
                            for (int i = result.Pages.Count - 1; i >= index; i--)
                            {
                                result.DeletePage(i);
                            }
                        }
                        Crypto.SerializeOcrResults(origMedium.OcrResultsExportFile + (origMedium.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), origMedium.OcrResults, batch.DocProcess.ProcessId);

                        batch.LoadOcrResults(splitDoc);

                        foreach (OcrResult result in splitMedium.OcrResults)
                        {
                            // With index 3, pages 2, 1 and 0 are removed from the clone, so the
                            // former page 3 becomes page 0.
                            for (int i = index - 1; i >= 0; i--)
                            {
                                result.DeletePage(i);
                            }
                        }
                        Crypto.SerializeOcrResults(splitMedium.OcrResultsExportFile + (splitMedium.OcrResultsExportFile.EndsWith(".tmp") ? "" : ".tmp"), splitMedium.OcrResults, batch.DocProcess.ProcessId);
                        // Pages are split by their stored Index, then the clone's pages are
                        // renumbered: with index 3, pages 3 and 4 become 0 and 1.
                        origMedium.ValidationPages.RemoveAll(p => p.Index >= index);
                        splitMedium.ValidationPages.RemoveAll(p => p.Index < index);
                        foreach (ValidationPage page in splitMedium.ValidationPages)
                        {
                            page.Index -= index;
                        }

                        foreach (var result in doc.Document.ExtractionResults.Results)
                        {
                            foreach (var alt in result.Alternatives.Where(p => p.Line != null))
                            {
                                if (alt.MediaIndex == 0 && alt.PageIndex >= index)
                                {
                                    alt.Line = null;
                                }
                            }
                        }

                        foreach (var result in splitDoc.ExtractionResults.Results)
                        {
                            foreach (var alt in result.Alternatives.Where(p => p.Line != null))
                            {
                                // In the clone, alternatives on pages left with the original lose
                                // their Line and point at page 0, which is below index, so the
                                // second branch cannot also apply; alternatives on moved pages
                                // shift down by index, so page 4 with index 3 becomes page 1.
                                if (alt.MediaIndex == 0 && alt.PageIndex < index)
                                {
                                    alt.Line = null;
                                    alt.PageIndex = 0;
                                }
                                if (alt.MediaIndex == 0 && alt.PageIndex >= index)
                                {
                                    alt.PageIndex -= index;
                                }

                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        throw;
                    }

                    // Each clone result keeps only its first alternative, with its texts emptied,
                    // and every result not marked always valid is flagged as modified.
                    if (clearFields)
                    {
                        foreach (var result in splitDoc.ExtractionResults.Results)
                        {
                            var alt = result.Alternatives.FirstOrDefault();
                            result.Alternatives.Clear();
                            if (alt != null)
                            {
                                result.Alternatives.Add(alt);
                                alt.Value = "";
                                alt.DisplayValue = "";
                                alt.DescriptionValue = "";
                                // Only a passed rule is reset; null or false stays as it was.
                                if (alt.IsValidationRuleValid == true)
                                {
                                    alt.IsValidationRuleValid = false;
                                }
                            }
                            if (!result.IsValidationAlwaysValid)
                            {
                                result.IsValidationModified = true;
                            }
                        }
                    }

                    origMedium.PageCount = origMedium.ValidationPages.Count;
                    splitMedium.PageCount = splitMedium.ValidationPages.Count;

                    // The new view model goes right after the original in the batch list, and the
                    // viewer switches to it by matching its document object.
                    var splitDocumentViewModel = Activator.CreateInstance(typeof(T), splitDoc, batch, batch.DocProcess, this.Settings) as T;
                    this.Parent.Documents.Insert(this.Parent.Documents.IndexOf(doc) + 1, splitDocumentViewModel);
                    batch.CurrentDocumentViewer = batch.Documents.First(p => p?.Document == splitDoc);
                    batch.ScriptEventHelper.ProcessAfterDocumentSplit(splitDoc, doc.Document, this.Settings.Name, clearFields);
                }
                catch(Exception ex)
                {
                    Serilog.Log.Error(ex, $"Error splitting document {(Parent.DocumentIndexViewer - 1)} at page {index}");
                    Parent.SendError("Message_Error_SplitDocument");
                }
            }
        }, true);

    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Cleanup runs once; later calls return at once.
        if (isDisposed)
        {
            return;
        }
        if (disposing)
        {
            // Assigned through the property, whose null branch skips LoadPages; the page view
            // models are disposed before the list is cleared.
            this.Document = null;
            this.Settings = null;
            this.Parent = null;
            this.pages?.ForEach(p => p?.Dispose());
            this.pages?.Clear();
        }
        isDisposed = true;
    }
}
