/*
 * Runs a validation batch. LoadBatch deserializes a document process from the preview folder and
 * assigns DocProcess, which loads profiles, projects and script events. It then builds one tree
 * document per export document and opens the first invalid one. Selecting a document through
 * CurrentDocument or CurrentDocumentViewer finds the validation profile for its document types and
 * passes that profile and the document to the four child view models. MoveToNextDocument looks for
 * the next invalid document or batch field, and StateHasChanged tells the view which regions to
 * redraw.
 */
using System.Collections.ObjectModel;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActValidation.Settings;
using CECommon.Settings;
using CEImport;
using Microsoft.Extensions.Localization;
using Microsoft.JSInterop;
using CyteNix.Data.Shared;
using CyteNix.Data.Shared.PagesViewModels;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Data.Validation.ImageViewerViewModels;
using CyteNix.Data.Validation.StructureViewModels;
using CyteNix.Pages;
using CyteNix.Services;
using Serilog;
using CEActRouting.Settings;
using Process = CECommon.Structures.Process;

namespace CyteNix.Data.Validation
{
    public class ValidationBatchViewModel : BaseBatchViewModel, IDisposable
    {
        /// <summary>
        /// The field is assigned only by the DocProcess setter. The lambda in LoadBatch declares a
        /// local of the same name, so it sets this field only through DocProcess.
        /// </summary>
        BaseDocumentProcess docProcess;
        internal IStringLocalizer<ValidationBatch> Localize { get; set; }    

        private bool isActionsMenuExpanded = true;
        private bool isDisposed;

        /// <summary>
        /// Pager arithmetic divides by this value, so it must stay above zero.
        /// </summary>
        public int DocumentsPerPage { get; set; } = 15;
        public bool IsShowLookupDialog { get; set; } = true;

        /// <summary>
        /// The child view models start with no settings or document. They get both later from the
        /// DocProcess and CurrentDocument setters, and each receives this instance as its parent.
        /// </summary>
        public ValidationBatchViewModel(ModalService modalService, SpinnerService spinnerService)
        {
            ModalService = modalService;
            SpinnerService = spinnerService;
            ScriptEventHelper = new ScriptEventHelperV(this);
            FieldsViewModel = new FieldsViewModel(null, null, this, FieldTypes.Document);
            BatchFieldsViewModel = new FieldsViewModel(null, null, this, FieldTypes.Batch);
            PagesViewModel = new PagesViewModel(null, null, this);
            ImageViewerViewModel = new ImageViewerViewModel(null, null, this, modalService);
        }

        public bool IsActionsMenuExpanded
        {
            get => isActionsMenuExpanded;
            // Collapsing the menu refreshes the image viewer's zone selection zones. Expanding it
            // only stores the flag.
            set
            {
                isActionsMenuExpanded = value;
                if (!value)
                {
                    ImageViewerViewModel.UpdateZoneSelectionZones();
                    Log.Debug("Set IsActionsMenuExpanded {@isactionsmenuexpanded}", value);
                }
            }
        }


        public override BaseDocumentProcess DocProcess
        {
            get => docProcess;
            // Order matters here. ProjectBasePath and Settings must already be set, as LoadBatch
            // does, because the setter searches that folder for a DLL and passes Settings.Name to
            // ProcessBatchLoaded. Assigning null only unhooks the old process's events and clears
            // the process on both field view models.
            set
            {
                if (docProcess != null && docProcess != value)
                {
                    docProcess.DeInitializeValidationEvents();              
                }
                if (value!=null)
                {
                    Log.Debug("Set DocProcess");
                    // Replaces the shared list of validation profiles with the new process's
                    // stored profiles.
                    CEImport.Settings.ProfilesCollection.ValidationSettingsProfiles = new List<SettingsProfile>();
                    CEImport.Settings.ProfilesCollection.ValidationSettingsProfiles.AddRange(value.StoredProfiles);

                    var prjId = value.ExternalActivitySettings.ProjectId;
                    // The first DLL in the project's Assemblies folder goes to the script helper.
                    // A folder with no DLL stops the load with an exception.
                    var file = new DirectoryInfo(ProjectBasePath).GetFiles("*.dll").FirstOrDefault()?.FullName;
                    if (file == null)
                    {
                        throw new Exception("");
                    }
                    ScriptEventHelper.Initialize(file);
                    
                    value.InitializeValidationEvents();

                    ProjectsCollection.Projects.Clear();
                    // The project collection is cleared and refilled. A stored project that is not
                    // a Project is added as null by the as cast.
                    value.StoredProjects.ForEach(p => ProjectsCollection.Projects.Add(p as Project));
                    ScriptEventHelper.CurrentProjectId = prjId;

                }
                docProcess = value;
                if (value!=null)
                {
                    TempFilesList.Clear();
                }
                BatchFieldsViewModel.Settings = Settings;
                BatchFieldsViewModel.DocProcess = value;
                FieldsViewModel.DocProcess = value;
                if (value!=null)
                {
                    ScriptEventHelper.ProcessBatchLoaded(value, Settings.Name);
                }
            }
        }

        public FieldsViewModel FieldsViewModel { get; set; }
        public FieldsViewModel BatchFieldsViewModel { get; set; }
        public PagesViewModel PagesViewModel { get; set; }
        public ImageViewerViewModel ImageViewerViewModel { get; set; }

        /// <summary>
        /// Shared by both selection setters and the CurrentDocumentViewer getter.
        /// </summary>
        internal TreeDocumentViewModel currentDocument;

        public override TreeDocumentViewModel CurrentDocument
        {
            get => currentDocument;
            // Does nothing when the same document is assigned again. A null value deactivates
            // every document and hands null settings to the child view models. A non-null value
            // gets the profile chosen the same way as SettingsSpecific, and a new default profile
            // when no mapping matches.
            set
            {
                if (currentDocument != value)
                {
                    Log.Debug("Set currentDocument");
                    ValidationSettings specificDocSettings;
                    if (value == null)
                    {
                        foreach(var i in Documents){
                            i.IsActive = false;
                        }
                    }

                    if (currentDocument != null)
                    {
                        currentDocument.IsSelected = false;
                    }

                    currentDocument = value;
                    specificDocSettings = null;
                    WorkflowDocument doc = null;

                    if (value != null)
                    {
                        value.IsSelected = true;
                        if ((DocProcess.ExternalActivitySettings as ValidationSettings).ProfileType ==
                            ValidationProfileTypes.Single)
                        {
                            specificDocSettings = DocProcess.ExternalActivitySettings as ValidationSettings;
                        }
                        else
                        {
                            doc = value.Document;
                            specificDocSettings = (DocProcess.ExternalActivitySettings as ValidationSettings).ProfileMappings
                                .FirstOrDefault(p =>
                                    doc.DocumentTypes.Any(q =>
                                        q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
                            // When a mapping matches, the fields view model gets the profile and
                            // the document before the common assignments below.
                            if (specificDocSettings != null)
                            {
                                FieldsViewModel.Settings = specificDocSettings;
                                FieldsViewModel.document = null;
                                FieldsViewModel.Document = doc;
                            }
                        }

                        if (specificDocSettings == null)
                        {
                            specificDocSettings = new ValidationSettings();
                        }
                    }

                    FieldsViewModel.Settings = specificDocSettings;
                    BatchFieldsViewModel.Settings = DocProcess.ExternalActivitySettings as ValidationSettings;
                    PagesViewModel.Settings = specificDocSettings;
                    ImageViewerViewModel.Settings = specificDocSettings;
                    if (value != null)
                    {
                        doc = value.Document;
                        value.IsActive = true;
                        foreach (var i in Documents)
                        {
                            if (i != value)
                            {
                                i.IsActive = false;
                            }
                        }

                        // OCR results are loaded before any child view model receives the
                        // document. The pages view model gets the tree view model, while the
                        // others get the WorkflowDocument.
                        LoadOcrResults(doc);
                        FieldsViewModel.Document = doc;
                        BatchFieldsViewModel.Document = doc;
                        PagesViewModel.Document = value;
                        // Build media list for the currently opened document
                        ImageViewerViewModel.Document = doc;
                        currentDocument = value;
                        ImageViewerViewModel.CurrentMedium = doc.Media.FirstOrDefault();

                        ImageViewerViewModel.PageIndex = 0;

                        DocumentIndexViewer =  Documents.IndexOf(value) + 1;
                        // base.SelectedPageIndex is the base class member, not this class's
                        // setter, which would assign CurrentDocument again. DocumentIndexViewer is
                        // 1-based and the page index is 0-based.
                        base.SelectedPageIndex = DocumentIndexViewer - 1;
                    }

                    if (currentDocument != null && currentDocument.IsSearchMatchVisibility)
                    {
                        // Gives the 1-based position among visible search matches. If matches sit
                        // at list positions 2, 5 and 9 and the current document is at 5, the
                        // result is 2.
                        DocumentSearchIndexViewer = Documents
                            .Where(p => p.IsSearchMatchVisibility).ToList()
                            .IndexOf(currentDocument) + 1;
                    }

                    StateHasChanged?.Invoke(ViewRegions.Fields);
                    StateHasChanged?.Invoke(ViewRegions.Documents);
                    StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
                }
            }
        }

        public override TreeDocumentViewModel CurrentDocumentViewer
        {
            get => currentDocument;
            // Used by LoadBatch and SearchDocument. Unlike CurrentDocument, it rejects null,
            // deactivates every document first, does not pass the document to the fields view
            // model early, and clears the selected field. It updates the search index only while
            // DocumentSearchVisibility is on, and it always redraws the fields region, even when
            // the document is unchanged.
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (currentDocument != value)
                {
                    foreach (var i in Documents)
                    {
                        i.IsActive = false;
                    }

                    if (currentDocument != null)
                    {
                        currentDocument.IsSelected = false;
                    }

                    ValidationSettings specificDocSettings = null;
                    WorkflowDocument doc = null;
                    if (value != null)
                    {
                        value.IsSelected = true;
                        value.IsActive = true;
                        doc = value.Document;
                        if ((DocProcess.ExternalActivitySettings as ValidationSettings).ProfileType ==
                            ValidationProfileTypes.Single)
                        {
                            specificDocSettings = DocProcess.ExternalActivitySettings as ValidationSettings;
                        }
                        else
                        {

                            specificDocSettings = (DocProcess.ExternalActivitySettings as ValidationSettings).ProfileMappings
                                .FirstOrDefault(p =>
                                    doc.DocumentTypes.Any(q =>
                                        q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
                        }

                        if (specificDocSettings == null)
                        {
                            specificDocSettings = new ValidationSettings();
                        }
                    }

                    FieldsViewModel.Settings = specificDocSettings;
                    BatchFieldsViewModel.Settings = DocProcess.ExternalActivitySettings as ValidationSettings;
                    PagesViewModel.Settings = specificDocSettings;
                    ImageViewerViewModel.Settings = specificDocSettings;
                    LoadOcrResults(doc);
                    FieldsViewModel.Document = doc;
                    BatchFieldsViewModel.Document = doc;
                    PagesViewModel.Document = value;
                    // Build media list for the currently opened document
                    ImageViewerViewModel.Document = doc;
                    FieldsViewModel.SelectedField = null;
                    ImageViewerViewModel.CurrentMedium = doc.Media.FirstOrDefault();

                    ImageViewerViewModel.PageIndex = 0;

                    DocumentIndexViewer = Documents.IndexOf(value) + 1;

                    currentDocument = value;
                    base.SelectedPageIndex = DocumentIndexViewer - 1;
                    if (currentDocument != null && DocumentSearchVisibility)
                    {
                        DocumentSearchIndexViewer = Documents
                            .Where(p => p.IsSearchMatchVisibility).ToList()
                            .IndexOf(currentDocument) + 1;
                    }
                }

                StateHasChanged?.Invoke(ViewRegions.Fields);
            }
        }
        int documentsPagerIndex;

        /// <summary>
        /// 1-based page of the document list. Only a real change triggers a redraw of the documents
        /// region.
        /// </summary>
        public int DocumentsPagerIndex
        {
            get => documentsPagerIndex;
            set
            {
                if (documentsPagerIndex != value)
                {
                    documentsPagerIndex = value;
                    Log.Debug("Set documentsPagerIndex {@documentspagerindex}", value);
                    StateHasChanged.Invoke(ViewRegions.Documents);
                }
            }
        }

        public int DocumentsPagerCount
        {
            // Rounds up: 30 documents at 15 per page give 2 pages, 31 give 3, and 0 give 0.
            get
            {
                if (DocumentCount % DocumentsPerPage == 0)
                {
                    return DocumentCount / DocumentsPerPage;
                }

                return DocumentCount / DocumentsPerPage + 1;
            }
        }

        /// <summary>
        /// Takes a 0-based index into Documents; an index out of range throws from the indexer. A
        /// different document is selected through CurrentDocument, and the pager page is then set
        /// without a redraw. Index 16 at 15 per page gives page 2.
        /// </summary>
        public int SelectedPageIndex
        {
            set
            {
                if (value != Documents.IndexOf(CurrentDocument))
                {
                    CurrentDocument = Documents[value];
                    Log.Debug("Set selectedPageIndex {@documentspagerindex}", value);
                }

                documentsPagerIndex = (value / DocumentsPerPage) + 1;
            }
        }

        /// <summary>
        /// The batch is read from temp/validationpreview.json under previewPath, with assemblies in
        /// its Assemblies subfolder. Any failure is logged and shown through the batch error
        /// dialog, not returned, so the result is true in every case.
        /// </summary>
        internal async Task<bool> LoadBatch(string previewPath)
        {
            var processId = 0;
            try
            {
                Log.Information("Start LoadBatch");
                var process = new Process
                {
                    ExternalProcessObjectPath = Path.Combine(previewPath, "temp", $"validationpreview.json"),
                    Project = new Projects
                    {
                        Path = previewPath,
                    },
                };
                LastProcessNote = process.ProcessNote;

                var objectPath = process.ExternalProcessObjectPath;

                CurrentExternalObjectPath = objectPath;
                ProjectBasePath = Path.Combine(process.Project.Path, "Assemblies");
                IsBatchEncrypted = process.IsEncrypted;

                // Deserialization runs on a worker thread. Settings is assigned before DocProcess
                // because the DocProcess setter reads it. Errors are reported through SendError
                // and rethrown to the outer catch.
                await Task.Run(() =>
                {
                    Log.Debug("Loading batch");
                    try
                    {
                        var docProcess = CECommon.Crypto.DeserializeDocProcess<BaseDocumentProcess>(objectPath);
                        Settings = docProcess.ExternalActivitySettings as ValidationSettings;
                        DocProcess = docProcess;
                    }
                    catch (Exception ex)
                    {
                        SendError(ex.Message);
                        throw;
                    }

                    Log.Debug("Batch loaded");
                });

                // Tags are copied from the Process built above, after the load has set the field
                // through DocProcess.
                docProcess.ProcessTag1 = process.ProcessTag1;
                docProcess.ProcessTag2 = process.ProcessTag2;
                docProcess.ProcessTag3 = process.ProcessTag3;
                docProcess.ProcessTag4 = process.ProcessTag4;
                docProcess.ProcessTag5 = process.ProcessTag5;
                docProcess.ProcessTagDescription = process.ProcessTagDescription;




                foreach (var document in DocProcess.CurrentExportDocuments)
                {
                    Documents.Add(new TreeDocumentViewModelV(document, this, DocProcess, Settings));
                }

                // Opens the first document that is not externally valid, or the first document
                // when all are valid. With no documents, First throws and the batch opening error
                // is shown.
                var firstInvalidDoc = Documents.FirstOrDefault(p => !p.Document.IsExternalProcessValid);
                if (firstInvalidDoc==null)
                {
                    CurrentDocumentViewer = Documents.First();
                }
                else
                {
                    CurrentDocumentViewer = firstInvalidDoc;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error LoadBatch {processId}", processId);
                if (ex.Message.Contains("cannot be found"))
                {
                    // A message containing "cannot be found" selects the not-found text. It is
                    // formatted with processId, which stays 0 in this method.
                    BatchErrorMessage = string.Format(Localize["Message_Error_BatchNotFound"], processId);
                }
                else
                {
                    BatchErrorMessage = Localize["Message_Error_BatchOpening"];
                }

                IsShowBatchErrorDialog = true;
            }

            StateHasChanged?.Invoke(ViewRegions.All);
            StateHasChanged?.Invoke(ViewRegions.Image);
            return true;
        }

        protected internal override void SetCurrentPageIndex(int index)
        {
            // Page changes go straight to the image viewer.
            ImageViewerViewModel.PageIndex = index;
        }

        protected internal override void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc)
        {
            // Inserts the split document right after the original in Attachments. It then rebuilds
            // every tree view model from CurrentExportDocuments instead of inserting a single one.
            DocProcess.Attachments.Insert(DocProcess.Attachments.IndexOf(document) + 1, splitDoc);
            Documents.Clear();
            foreach (var dc in DocProcess.CurrentExportDocuments)
            {
                Documents.Add(new TreeDocumentViewModelV(dc, this, DocProcess, Settings));
            }

            StateHasChanged.Invoke(ViewRegions.Documents);
        }

        private ObservableCollection<BaseViewModel> selectedItems;

        public ObservableCollection<BaseViewModel> SelectedItems
        {
            get
            {
                // Created on first access, so the getter never returns null.
                if (selectedItems == null)
                {
                    selectedItems = new ObservableCollection<BaseViewModel>();
                }

                return selectedItems;
            }
        }

        /// <summary>
        /// Batch-level settings from the loaded process. They serve the batch fields and give the
        /// name passed to script events.
        /// </summary>
        public ValidationSettings Settings { get; set; }

        internal override async Task<bool> MoveToNextDocument()
        {
            // Returns false without moving when the ProcessDocumentValidated script event throws,
            // or when there is no current document. Returns true after every other path, including
            // errors caught below.
            Log.Debug("Start MoveToNextDocument");
            try
            {
                ScriptEventHelper.ProcessDocumentValidated(CurrentDocument.Document, Settings.Name);
            }
            catch (Exception ex)
            {
                return false; // cancel
            }

            try
            {
                var ind = -1;
                if (CurrentDocument != null)
                {
                    ind = Documents.IndexOf(CurrentDocument);
                }

                var valid = true;
                // Searches forward from the current document, then wraps around to the start up to
                // and including the current one. With five documents, the current at index 2 and
                // invalid ones at 0 and 4, index 4 is chosen; if only index 0 is invalid, the
                // wrap-around picks it.
                for (var i = ind + 1; i < Documents.Count; i++)
                {
                    if (!Documents[i].Document.IsExternalProcessValid)
                    {
                        valid = false;
                        CurrentDocument = Documents[i];
                        FieldsViewModel.MoveToNextField();
                        break;
                    }
                }

                if (valid)
                {
                    for (var i = 0; i <= ind; i++)
                    {
                       
                        if (!Documents[i].Document.IsExternalProcessValid)
                        {
                            valid = false;
                            // An invalid current document found during the wrap-around is still
                            // invalid after validation. It is reported instead of selected again.
                            if (CurrentDocument == Documents[i])
                            {
                                ImageViewerViewModel.PageIndex = 0;
                                Log.Error($"IsExternalProcessValid mismatch on document '{i}'");
                                SendError($"Fout bij document validatie: IsExternalProcessValid mismatch op document '{i}'. Batch kan niet afgerond worden.");
                            }
                            else
                            {
                                CurrentDocument = Documents[i];
                                FieldsViewModel.MoveToNextField();
                            }
                            break;
                        }
                    }
                }

                if (valid && DocProcess.ExtractionResults != null)
                {
                    // Once every document is valid, a batch extraction result still needs
                    // attention if it is unconfirmed, modified or invalid, unless it was forced.
                    // The first such result moves focus to the batch fields.
                    foreach (var er in DocProcess.ExtractionResults.Results)
                    {
                        if (!er.IsValidationConfirmed || er.IsValidationModified || !er.IsValidationValid)
                        {
                            if (!er.IsValidationForced)
                            {
                                valid = false;
                                BatchFieldsViewModel.MoveToNextField();
                                break;
                            }
                        } 
                    }
                }

                if (valid)
                {
                    // The close-batch confirmation appears only when everything is valid and every
                    // document has at least one medium. Its callback does nothing.
                    if (!Documents.Any(p => !p.Document.Media.Any()))
                    {
                        ModalService.ShowPopupConfirm(GetTranslation("Message_CloseBatch_Title"),
                            GetTranslation("Message_CloseBatch_Confirm"), () => { }, false);
                    }

                    
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error moving to the next document");
                SendError("Message_Error_MoveToDocument", new[] { "Move_Next" });
            }

            Log.Debug("End MoveToNextDocument");
            return true;
        }

        public async Task<bool> EnterKeyPressed()
        {
            // Moves to the next field only after the pages view model, the fields view model and
            // the process are all set.
            if (PagesViewModel != null && FieldsViewModel != null && DocProcess != null)
            {
                FieldsViewModel?.MoveToNextField();
                StateHasChanged.Invoke(ViewRegions.All);
            }

            return true;
        }

        protected internal override void SearchDocument()
        {
            // A search runs only while CanDocSearch is true and the search text is not blank. The
            // flag is switched off before the search starts.
            if (!CanDocSearch || string.IsNullOrWhiteSpace(DocumentSearchText))
            {
                return;
            }

            CanDocSearch = false;
            foreach (var doc in Documents)
            {
                // A document matches when any of its extraction result values contains the text,
                // ignoring case.
                doc.IsSearchMatchVisibility = doc.Document.ExtractionResults.Results.Any(p => p.Value.Contains(DocumentSearchText, StringComparison.InvariantCultureIgnoreCase));
            }

            DocumentSearchVisibility = true;
            // The match index resets to 0 and is set to 1 when a first match exists, since the
            // first match is always first in the filtered list.
            DocumentSearchIndexViewer = 0;
            var firstMatch = Documents.FirstOrDefault(p => p.IsSearchMatchVisibility);
            if (firstMatch != null)
            {
                CurrentDocumentViewer = firstMatch;
                DocumentSearchIndexViewer = Documents.Where(p => p.IsSearchMatchVisibility).ToList().IndexOf(firstMatch) + 1;
            }

            StateHasChanged?.Invoke(ViewRegions.Documents);
        }

        public void BatchSave()
        {
        }

        public void ShowBatchCloseOptionsDialog()
        {
        }

        public void DownloadActiveDoc(IJSRuntime js)
        {
        }

        public void GenerateHighQualityImage()
        {
        }

        public void MoveupDoc()
        {
        }

        public void MoveDownDoc()
        {
        }

        public override string GetTranslation(string text)
        {
            return Localize[text];
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The log line comes before the isDisposed check, so a second call still logs but returns
        /// without doing anything else.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            Log.Information("Disposing ValidationBatch {disposing}", disposing);
            if (isDisposed)
                return;

            if (disposing)
            {
                DocumentSearchText = "";
                SelectedItems?.Clear();
                selectedItems = null;

                BatchFieldsViewModel?.Dispose();
                FieldsViewModel?.Dispose();
                PagesViewModel?.Dispose();
                ImageViewerViewModel?.Dispose();

                StateHasChanged = null;
                SendMessageAction = null;
                SendErrorAction = null;
                // Assigning null runs the DocProcess setter, which unhooks the process's
                // validation events and clears the process on both field view models.
                DocProcess = null;
                if (Documents != null)
                {
                    // The handler is removed before Clear, so clearing the list does not call
                    // Documents_CollectionChanged.
                    Documents.CollectionChanged -= Documents_CollectionChanged;
                    Documents?.Clear();
                }
                currentDocument = null;
                ScriptEventHelper?.Dispose();
                ScriptEventHelper = null;
                ModalService = null;
                SpinnerService = null;
                Localize = null;
            }

            isDisposed = true;
        }
    }
}
