/*
 * Abstract view model for one batch of documents. It keeps an observable list of document view
 * models and mirrors every single-item add or remove into DocProcess.Attachments. It also tracks
 * the current and previewed documents, pages the document list and steps through search matches.
 * It holds dialog flags and loads OCR results for a document on demand. Redraws go out through the
 * StateHasChanged callback, per ViewRegions value, and errors through SendErrorAction. Setters
 * such as IsEnableHighContrast, DocumentsPagerIndex and DocumentSearchText call StateHasChanged
 * without a null check, so the host must assign it first.
 */
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEImport;
using CEScriptObjects;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using CyteNix.Data.Shared.StructureViewModels;
using CyteNix.Data.Validation;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Data.Validation.StructureViewModels;
using CyteNix.Extensions;
using CyteNix.Pages;
using CyteNix.Services;
using Microsoft.AspNetCore.Components.Authorization;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace CyteNix.Data
{
	//A ViewModel that should contains all data, regions could inherit this model
	public abstract class BaseBatchViewModel : IBatchViewModel
	{

		#region General properties
		/// <summary>
		/// Reports the version of the assembly this class is compiled into, not the version of the
		/// calling or entry assembly.
		/// </summary>
		public string Version
		{
			get
			{
				return Assembly.GetExecutingAssembly().GetName().Version.ToString();
			}
		}


		public string ProjectBasePath
		{
			get;
			set;
		}

		public bool IsShowBatchFieldsCollectionDialog { get; set; }
		public bool IsShowDocumentFieldsCollectionDialog { get; set; }
		public bool IsShowPageTextDialog { get; set; }
		public bool IsShowBatchErrorDialog { get; set; }
		public string BatchErrorMessage { get; set; }

		internal Action<ViewRegions> StateHasChanged { get; set; }
		internal Action<FieldBaseViewModel> MoveToField { get; set; }
		internal ModalService ModalService { get; set; }
		internal SpinnerService SpinnerService { get; set; }
		protected internal ScriptEventHelperBase ScriptEventHelper { get; set; }


		/// <summary>
		/// Subclasses supply the process and the current and viewer documents. The navigation
		/// methods below read CurrentDocument but assign CurrentDocumentViewer.
		/// </summary>
		public abstract CEImport.BaseDocumentProcess DocProcess { get; set; }
		public abstract TreeDocumentViewModel CurrentDocument { get; set; }
		public abstract TreeDocumentViewModel CurrentDocumentViewer { get; set; }

		internal abstract Task<bool> MoveToNextDocument();
		public abstract string GetTranslation(string text);
		protected internal abstract void SetCurrentPageIndex(int index);
		protected internal abstract void SearchDocument();
		protected internal abstract void InsertSplitDocument(WorkflowDocument document, WorkflowDocument splitDoc);

		public LookupDialogOrigins LookupDialogOrigin { get; set; }
		internal string CurrentExternalObjectPath { get; set; }
		internal Action<string, string, string[]> SendMessageAction { get; set; }
		internal Action<string, string, string[]> SendErrorAction { get; set; }
		protected string LastProcessNote { get; set; }

		public bool IsBatchEncrypted { get; set; }



		/// <summary>
		/// Empty without a process, only the process id without a description, otherwise "id -
		/// description".
		/// </summary>
		public string BatchHeader
		{
			get
			{
				if (DocProcess != null)
				{
					if (DocProcess.ProcessTagDescription != null)
					{
						// Splitting on the invalid file name characters and concatenating the
						// pieces deletes those characters. A 40-character description with id 42
						// becomes "42 - " plus its first 35 characters plus "...".
						var descr = string.Concat(DocProcess.ProcessTagDescription.Split(System.IO.Path.GetInvalidFileNameChars()));

						if (descr.Length > 35)
						{
							return DocProcess.ProcessId.ToString() + " - " + descr.Substring(0, 35) + "...";
						}
						else
						{
							return DocProcess.ProcessId.ToString() + " - " + descr;
						}
					}

					else
					{
						return DocProcess.ProcessId.ToString();
					}
				}
				else
				{
					return "";
				}
			}
		}

		private bool isShowAdminButtons = false;
		/// <summary>
		/// Every change, even to the same value, triggers a full redraw when the callback is set.
		/// </summary>
		public bool IsShowAdminButtons { get => isShowAdminButtons; set { isShowAdminButtons = value; StateHasChanged?.Invoke(ViewRegions.All); } }
		/// <summary>
		/// Toggle high contrast IsEnableHighContrast true/false
		/// </summary>
		private bool isEnableHighContrast;
		/// <summary>
		/// Redraws both the whole view and the zones region, since zones are presumably drawn
		/// separately from the All region.
		/// </summary>
		public bool IsEnableHighContrast
		{
			get
			{
				return isEnableHighContrast;
			}
			set
			{
				isEnableHighContrast = value;
				StateHasChanged(ViewRegions.All);
				StateHasChanged(ViewRegions.Zones);
			}
		}
		private bool isAutoLoadNextBatch;
		public bool IsAutoLoadNextBatch
		{
			get { return isAutoLoadNextBatch; }
			set { isAutoLoadNextBatch = value; }
		}


		public bool IsLookupVisible { get; set; }
		public SCLookupDialog LookupDialog { get; set; }

		ObservableCollection<TreeDocumentViewModel> documents;
		/// <summary>
		/// Created lazily so the handler is attached exactly once per collection instance.
		/// </summary>
		public ObservableCollection<TreeDocumentViewModel> Documents
		{
			get
			{
				if (documents == null)
				{
					documents = new ObservableCollection<TreeDocumentViewModel>();
					documents.CollectionChanged += Documents_CollectionChanged;
				}
				return documents;
			}
		}

		/// <summary>
		/// Keeps DocProcess.Attachments in step with Documents for single-item changes. Reset and
		/// Move leave Attachments untouched. Replace falls to the default branch and throws.
		/// </summary>
		protected void Documents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first new item is mirrored, at the same index it took in Documents.
					var document = ((TreeDocumentViewModel)e.NewItems[0]).Document;
					DocProcess.Attachments.Insert(e.NewStartingIndex, document);
					break;
				case NotifyCollectionChangedAction.Remove:
					var docToRemove = e.OldItems[0] as TreeDocumentViewModel;
					DocProcess.Attachments.Remove(docToRemove.Document);
					break;
				case NotifyCollectionChangedAction.Reset:
				case NotifyCollectionChangedAction.Move:
					break;
				default:
					throw new Exception("Unhandled documents observablecollection action: " + e.Action.ToString());
			}
		}

		public int DocumentCount
		{
			get
			{
				return Documents.Count;
			}
		}

		/// <summary>
		/// Takes a 1-based index as any object whose ToString parses as an int. For example, "3"
		/// previews Documents[2]. Unparsable or out-of-range input is ignored silently.
		/// </summary>
		public void SetDocumentIndexViewer(object sIndex)
		{
			try
			{
				int index = int.Parse(sIndex.ToString());
				if (index > 0 && index <= DocumentCount)
				{
					DocumentIndexViewer = index;
					CurrentDocumentViewer = Documents[index - 1];
				}
			}
			catch (Exception)
			{
			}
		}

		//Current document to preview on document page
		public int DocumentIndexViewer { get; set; }


		int documentsPagerIndex;
		/// <summary>
		/// Pages are numbered from 1. Only a real change logs and redraws the documents region.
		/// </summary>
		public int DocumentsPagerIndex
		{
			get
			{
				return documentsPagerIndex;
			}
			set
			{
				if (documentsPagerIndex != value)
				{
					documentsPagerIndex = value;
					Log.Debug("Set documentsPagerIndex {@documentspagerindex}", value);
					StateHasChanged(ViewRegions.Documents);
				}
			}
		}

		/// <summary>
		/// Ceiling division, e.g. 31 documents at 15 per page give 2 full pages plus 1, so 3. No
		/// documents give 0.
		/// </summary>
		public int DocumentsPagerCount
		{
			get
			{
				if (DocumentCount % DocumentsPerPage == 0)
				{
					return DocumentCount / DocumentsPerPage;
				}
				else
				{
					return (DocumentCount / DocumentsPerPage) + 1;
				}
			}
		}

		/// <summary>
		/// Write-only. A value of -1 is ignored. Otherwise it selects the document at that 0-based
		/// position if it is not already current.
		/// </summary>
		public int SelectedPageIndex
		{
			set
			{
				if (value != -1)
				{
					if (value != Documents.IndexOf(CurrentDocument))
					{
						CurrentDocument = Documents[value];
						Log.Debug("Set selectedPageIndex {@documentspagerindex}", value);
						
					}

					// Writes the backing field, so no log or redraw happens. Position 16 at 15 per
					// page gives 16 / 15 + 1 = page 2.
					documentsPagerIndex = (value / DocumentsPerPage) + 1;
				}
			}
		}

		#endregion General properties

		#region Methods

		/// <summary>
		/// Arguments reach the callback in the order title, message, parameters. Without a callback
		/// nothing happens.
		/// </summary>
		internal void SendMessage(string message, string[] parameters = null, string title = "")
		{
			SendMessageAction?.Invoke(title, message, parameters);
		}


		internal void SendError(string message, string[] parameters = null, string title = "")
		{
			SendErrorAction?.Invoke(title, message, parameters);
		}

		internal AfterRenderActions AfterRenderAction { get; set; }

		/// <summary>
		/// The width available to the canvas changes, so a canvas resize is queued for the next
		/// after-render step.
		/// </summary>
		internal void ToggleDocumentsMenuCollapse()
		{
			IsDocumentsMenuExpanded = !IsDocumentsMenuExpanded;
			AfterRenderAction = AfterRenderActions.ResizeCanvas;
		}


		#endregion Methods

		/// <summary>
		/// Built fresh on each read. Batch fields come first when the batch dialog is shown, then
		/// the current document's fields when the document dialog is shown, each sorted by field
		/// name. An exception is logged and the rows gathered so far are returned.
		/// </summary>
		public List<FieldCollInfo> FieldInfoCollection
		{
			get
			{
				Log.Debug("Get FieldInfoCollection");

				List<FieldCollInfo> fieldInfoCollection = new List<FieldCollInfo>();

				try
				{
					if (IsShowBatchFieldsCollectionDialog)
					{
						//Add batch fields
						foreach (var res in DocProcess.ExtractionResults.Results.OrderBy(p => p.ExtractionField.Name))
						{
							// Pipe characters in the value become line breaks, and the
							// alternatives' display values are joined one per line.
							fieldInfoCollection.Add(new FieldCollInfo()
							{
								Key = res.ExtractionField.Name,
								Value = res.Value.Replace("|", Environment.NewLine),
								DisplayValue = String.Join(Environment.NewLine, res.Alternatives.Select(p => p.DisplayValue))
							});
						}
					}

					if (IsShowDocumentFieldsCollectionDialog && CurrentDocument != null)
					{
						//Add document fields
						var currentDoc = CurrentDocument.Document;
						foreach (var res2 in currentDoc.ExtractionResults.Results.OrderBy(p => p.ExtractionField.Name))
						{
							fieldInfoCollection.Add(new FieldCollInfo()
							{
								Key = res2.ExtractionField.Name,
								Value = res2.Value.Replace("|", Environment.NewLine),
								DisplayValue = String.Join(Environment.NewLine, res2.Alternatives.Select(p => p.DisplayValue))
							});
						}
					}

					Log.Debug("End FieldInfoCollection");
				}
				catch (Exception ex)
				{
					Log.Error(ex, "Error loading FieldInfoCollection");
				}
				return fieldInfoCollection;
			}
		}

		/// <summary>
		/// Starts from CurrentDocument's position and moves the viewer one place back. At the first
		/// document the viewer stays put, but the redraw still runs. Failures are logged and
		/// reported with a "Move_Previous" parameter.
		/// </summary>
		internal void SelectPrevDocument()
		{
			Log.Debug("Start SelectPrevDocument");

			try
			{
				int currIndex = 0;
				// With no current document the start is 0. A current document missing from the
				// list gives -1.
				if (CurrentDocument != null) { currIndex = Documents.IndexOf(CurrentDocument); };

				if (currIndex > 0)
				{
					CurrentDocumentViewer = Documents[(currIndex) - 1];
				}


				StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
				
				Log.Debug("End SelectPrevDocument");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error moving to previous document");
				SendError("Message_Error_MoveToDocument", new string[] { "Move_Previous" });
			}
		}

		/// <summary>
		/// Mirror of SelectPrevDocument.
		/// </summary>
		internal void SelectNextDocument()
		{
			Log.Debug("Start SelectNextDocument");

			try
			{
				int currIndex = 0;
				if (CurrentDocument != null) { currIndex = Documents.IndexOf(CurrentDocument); };

				// Stops at the last document. A current document missing from the list (index -1)
				// moves the viewer to Documents[0].
				if (currIndex < Documents.Count - 1)
				{
					CurrentDocumentViewer = Documents[(currIndex) + 1];
				}


				StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
				Log.Debug("End SelectNextDocument");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error moving to next document");
				SendError("Message_Error_MoveToDocument", new string[] { "Move_Next" });
			}
		}


		/// <summary>
		/// Scans backward from just before the current document and moves the viewer to the nearest
		/// search match. If none is found, nothing changes and no redraw happens.
		/// </summary>
		internal void SelectPrevDocumentSearch()
		{
			Log.Debug("Start SelectPrevDocumentSearch");

			try
			{
				int currIndex = 0;
				if (CurrentDocument != null) { currIndex = Documents.IndexOf(CurrentDocument); };
				if (Documents.Any(p => p.IsSearchMatchVisibility))
				{
					for (int i = currIndex - 1; i >= 0; i--)
					{
						if (Documents[i].IsSearchMatchVisibility)
						{
							CurrentDocumentViewer = Documents[i];
							StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
							Log.Debug("End SelectPrevDocumentSearch");
							return;
						}
					}
				}
				Log.Debug("No SelectPrevDocumentSearch");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error moving to previous search document");
				SendError("Message_Error_MoveToDocument", new string[] { "Move_Previous_Search" });
			}
		}

		/// <summary>
		/// Forward counterpart of SelectPrevDocumentSearch, scanning from just after the current
		/// document to the end.
		/// </summary>
		internal void SelectNextDocumentSearch()
		{
			Log.Debug("Start SelectNextDocumentSearch");

			try
			{

				int currIndex = 0;
				if (CurrentDocument != null) { currIndex = Documents.IndexOf(CurrentDocument); };

				if (Documents.Any(p => p.IsSearchMatchVisibility))
				{
					for (int i = currIndex + 1; i < Documents.Count; i++)
					{
						if (documents[i].IsSearchMatchVisibility)
						{
							CurrentDocumentViewer = Documents[i];
							StateHasChanged?.Invoke(ViewRegions.ActiveDocIntoView);
							Log.Debug("End SelectNextDocumentSearch");
							return;
						}
					}
				}
				Log.Debug("No SelectNextDocumentSearch");
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Error moving to next search document");
				SendError("Message_Error_MoveToDocument", new string[] { "Move_Next_Search" });
			}
		}

		/// <summary>
		/// Steps back one page but never below page 1.
		/// </summary>
		internal void SelectPrevDocumentsPage()
		{
			if (documentsPagerIndex > 1)
			{
				DocumentsPagerIndex--;
			}
		}

		internal void SelectNextDocumentsPage()
		{
			// Page count as (Count - 1) / DocumentsPerPage + 1. For example, 31 documents give 30
			// / 15 + 1 = 3, and an empty list gives 1 because integer division truncates -1 / 15
			// to 0.
			int numPages = (Documents.Count - 1) / DocumentsPerPage;
			numPages += 1;
			if (DocumentsPagerIndex < numPages)
			{
				DocumentsPagerIndex++;
			}
		}

		/// <summary>
		/// Does nothing for null, for a document without media, or when the first medium already
		/// has OCR results.
		/// </summary>
		protected internal void LoadOcrResults(WorkflowDocument doc)
		{
			if (doc == null)
			{
				return;
			}

			if (doc.Media.Any())
			{
				// Loading is triggered by the first medium alone, but results are then read for
				// every medium of the document that has an export file.
				if (doc.Media[0].OcrResults == null || doc.Media[0].OcrResults.Any() == false)
				{
					Log.Debug("Start LoadOcrResults {@documentid}", doc.DocumentId);
					try
					{
						//clear old ocrresults from all pages
						foreach (var document in DocProcess.AllDocumentsAllLevels)
						{
							// Results are dropped for media in every document at any level first,
							// so only the document loaded here keeps its OCR results in memory.
							foreach (var m in document.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
							{
								m.OcrResults?.Clear();
								m.OcrResults = null;
							}
						}

						// A ".tmp" file next to the export file, if present, is read instead of
						// it.
						foreach (var m in doc.Media.Where(p => !string.IsNullOrWhiteSpace(p.OcrResultsExportFile)))
						{
							var ocrFileName = m.OcrResultsExportFile;
							if (File.Exists(ocrFileName + ".tmp"))
							{
								ocrFileName = ocrFileName + ".tmp";
							}

							//Get external folder
							var parentPath = Directory.GetParent(CurrentExternalObjectPath).Parent.Parent.FullName.ToLower();

							//Process everything in lower case,
							string ocrFileNameExternal = ocrFileName.ToLower().Replace(DocProcess.SessionWorkingFolder.ToLower(), parentPath);

							// The session working folder prefix is replaced by the folder three
							// levels above CurrentExternalObjectPath. For example, C:\a\b\c\d maps
							// to c:\a. The whole path is lower-cased so the replace matches
							// regardless of case. An exception stops the loop, is logged and
							// leaves the remaining media unloaded.
							m.OcrResults = Crypto.DeserializeOcrResults(ocrFileNameExternal);
						}
					}
					catch (Exception ex)
					{
						Log.Error(ex, "Error loading OCR results");
					}
					Log.Debug("End LoadOcrResults");
				}
			}
		}


		protected Dictionary<string, string> TempFilesList = new Dictionary<string, string>();
		public int DocumentsPerPage { get; set; } = 15;

		internal bool IsDocumentsMenuExpanded { get; set; } = true;



		List<Guid> documentLoadedProcessedIds = new List<Guid>();
		internal List<Guid> DocumentLoadedProcessedIds
		{
			get => documentLoadedProcessedIds;
		}

		public object Lock { get; set; } = new object();



		#region Document search
		protected bool CanDocSearch { get; set; }
		string documentSearchText = "";

		/// <summary>
		/// Any change enables searching. Clearing to empty or whitespace resets every match flag
		/// and hides the search results.
		/// </summary>
		public string DocumentSearchText
		{
			get
			{
				return documentSearchText;
			}
			set
			{
				if (documentSearchText != value)
				{
					CanDocSearch = true;
					Log.Debug("Set documentSearchText {@searchtext}", value);
					documentSearchText = value;
					// ClearSearchDocument sets the text to "" again. The inequality check ends
					// that re-entry after at most one more pass.
					if (string.IsNullOrWhiteSpace(documentSearchText))
					{
						//search for empty does not work
						ClearSearchDocument();
						foreach (var doc in Documents)
						{
							doc.IsSearchMatchVisibility = false;
						}
						DocumentSearchVisibility = false;

					}
				}
			}
		}

		public bool DocumentSearchVisibility { get; set; }


		public int DocumentSearchCount
		{
			get
			{
				// Counts the documents currently flagged as search matches.
				return Documents.Where(p => p.IsSearchMatchVisibility == true).Count();
			}
		}

		public int DocumentSearchIndexViewer { get; set; }


		/// <summary>
		/// Resets the text through the property setter, so the match-clearing logic there runs,
		/// then redraws the documents region.
		/// </summary>
		protected internal void ClearSearchDocument()
		{
			DocumentSearchText = "";
			StateHasChanged(ViewRegions.Documents);
		}

		/// <summary>
		/// The next read of Documents builds a new, empty collection. DocProcess.Attachments is not
		/// changed, since no remove events are raised.
		/// </summary>
		protected void DisposeDocuments()
		{
			documents = null;
		}

		#endregion Document search

	}

}
