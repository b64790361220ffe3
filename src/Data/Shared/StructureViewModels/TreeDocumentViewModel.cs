using System;
using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CyteNix.Data;

namespace CyteNix.Data.Shared.StructureViewModels
{
    /// <summary>
    /// Describes visible tree document viewmodel objects.
    /// </summary>
    public abstract class TreeDocumentViewModel:IDisposable
    {
        #region Fields

        protected CEImport.FieldPopulator fieldPop;
        private bool isSearchMatchVisibility;
        private bool isActive;
        private bool isDisposed;
        #endregion
        #region Constructor
        /// <summary>
        /// The subclass's CreateTreeDocument passes the same four arguments through here. Every
        /// instance gets its own FieldPopulator.
        /// </summary>
        public TreeDocumentViewModel(WorkflowDocument doc, BaseBatchViewModel parent, 
            BaseDocumentProcess docProcess, SettingsProfile settings)
        {
            // Id and Name are this document's index in DocProcess.CurrentExportDocuments. They
            // change whenever that list is reordered or edited.
            DocProcess = docProcess;
            BaseSettings = settings;
            Document = doc;
            // IsSelectedVisibility reads BaseParent, so a parent must be supplied before that
            // property is bound.
            BaseParent = parent;
            fieldPop = new FieldPopulator();
        }

    	#endregion
        #region Properties
        /// <summary>
        /// Gets caption 1 of document
        /// </summary>
        public abstract string DocumentCaption1 { get; }
        /// <summary>
        /// Gets caption 2 of document
        /// </summary>
        public abstract string DocumentCaption2 { get; }
        /// <summary>
        /// Gets caption 3 of document
        /// </summary>
        public abstract string DocumentCaption3 { get; }



        /// <summary>
        /// Name of nodes
        /// </summary>
        public string Name => Id;

        #endregion

        #region Private Properties
        /// <summary>
        /// Gets or sets the base document process object.
        /// </summary>
        protected BaseDocumentProcess DocProcess { get; set; }
        /// <summary>
        /// Conainig grandparent batch viewmodel
        /// </summary>
        internal BaseBatchViewModel BaseParent { get; set; }
        /// <summary>
        /// Base settings
        /// </summary>
        internal SettingsProfile BaseSettings { get; set; }
		#endregion
        #region Public Properties

        /// <summary>
        /// Gets or sets the underlying document structure.
        /// </summary>
        public WorkflowDocument Document { get; set; }
        /// <summary>
        /// Gets a value indicating whether selected visibility.
        /// </summary>
        public bool IsSelectedVisibility => BaseParent.IsDocumentsMenuExpanded && IsSelected;

        /// <summary>
        /// Gets or sets a value indicating whether search match visibility.
        /// </summary>
        public bool IsSearchMatchVisibility
        {
            get
            {
                return isSearchMatchVisibility;
            }
            set
            {
                isSearchMatchVisibility = value;
                // SelectedClass is rebuilt from both flags here and in IsActive, so the order of
                // setting them does not matter. For example, active plus match gives
                // "treeview-doc-active bgorange", and match alone gives " bgorange" with a leading
                // space.
                SelectedClass = isActive ? "treeview-doc-active" : "";
                SelectedClass += (isSearchMatchVisibility ? " bgorange" : "");
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether selected.
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                isActive = value;
                // Reads the property rather than the field, but the result is the same.
                SelectedClass = isActive ? "treeview-doc-active" : "";
                SelectedClass += (IsSearchMatchVisibility ? " bgorange" : "");
            }
        }
        /// <summary>
        /// Gets or sets the selected class.
        /// </summary>
        public string SelectedClass { get; set; }

        /// <summary>
        /// Gets or sets document note.
        /// </summary>
        public string Note
        {
            get
            {
                // Never returns null, even when the document has no note.
                return Document.Note ?? "";
            }
            set
            {
                Document.Note = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether excluded.
        /// </summary>
        public bool IsExcluded => Document.DocumentState.State == DocumentState.DocumentStates.Excluded;
        /// <summary>
        /// Gets the Id structure.
        /// </summary>
        public string Id => DocProcess.CurrentExportDocuments.IndexOf(Document).ToString();
        #endregion

        #region Internal methods

        internal virtual void ShowDocumentNote()
        {

        }

        internal void ToggleExcludeDocument()
        {

        }
        #endregion
        #region Protected methods
        protected internal virtual void MergeToPrevious()
        {

        }

        protected internal void DuplicateDocument()
        {
        }

        protected internal void RemoveDocument()
        {

        }

        protected internal void ShowDocumentProps()
        {
        }
        #endregion
        #region Abstract methods

        /// <summary>
        /// Lets the base build new nodes of the same concrete subclass.
        /// </summary>
        protected abstract TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess,
            SettingsProfile settings);
        #endregion
        #region Disposable interface methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Once this has run with disposing true, Document, DocProcess and BaseParent are null. Id,
        /// Note, IsExcluded and IsSelectedVisibility then throw NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                DocProcess = null;
                Document = null;
                BaseParent = null;
                fieldPop = null;
            }

            // Set on both paths, so any later call returns at the guard.
            isDisposed = true;
        }
        #endregion
    }
}
