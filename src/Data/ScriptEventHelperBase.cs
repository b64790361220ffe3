using System;
using CECommon.Interfaces;
using CECommon.Structures;
using CECommon;
using CyteNix.Data.Validation.FieldsViewModels;
using System.Reflection;
using System.Runtime.Loader;
using CEScriptObjects;

namespace CyteNix.Data
{
    /// <summary>
    /// Abstract class for script even handling
    /// </summary>
    public abstract class ScriptEventHelperBase:IDisposable
    {
        #region Internal Feilds
        /// <summary>
        /// Script assembly
        /// </summary>
        protected Assembly scriptAssembly;
        #endregion
        #region Constructor and properties

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="parent"></param>
        public ScriptEventHelperBase(BaseBatchViewModel parent)
        {
            // This only stores the batch. No script assembly is loaded until Initialize runs.
            Parent = parent;
        }

        /// <summary>
        /// Gets or sets the current project id.
        /// </summary>
        public Guid CurrentProjectId { get; set; }

        /// <summary>
        /// Script helper parent property
        /// </summary>
        protected BaseBatchViewModel Parent { get; set; }

        /// <summary>
        /// Current batch
        /// </summary>
        public IDocumentProcess DocProcess { get; set; }
        /// <summary>
        /// Collectible context holding the script assembly. Dependencies resolve from the default
        /// context because its Load returns null.
        /// </summary>
        protected HostAssemblyLoadContext Alc { get; set; }
        protected SourceApplications SourceApplication { get; set; }
        #endregion
        #region Protected internal methods

        /// <summary>
        /// Initializes the script event helper
        /// </summary>
        /// <param name="assemblyPath"></param>
        protected internal void Initialize(string assemblyPath)
        {
            // Each call creates a new context and loads the script into it.
            // BaseFieldsViewModel.Document raises ProcessDocumentLoaded once per document id, and
            // PagesViewModel.SplitDocument raises ProcessAfterDocumentSplit after the new document
            // has been inserted.
            Alc = new HostAssemblyLoadContext(assemblyPath);
            // The assembly stays loaded until its context is unloaded.
            scriptAssembly = Alc.LoadFromAssemblyPath(assemblyPath);
        }
        #endregion
        #region Protected virtual methods

        /// <summary>
        /// Script even handler for when a document is loaded
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="scriptName"></param>
        protected internal abstract void ProcessDocumentLoaded(WorkflowDocument doc, string scriptName);

        /// <summary>
        /// Script even handler for when a document is Validated
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="scriptName"></param>
        protected internal abstract void ProcessDocumentValidated(WorkflowDocument doc, string scriptName);
        /// <summary>
        /// Script even handler for when a batch is loaded
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="scriptName"></param>
        protected internal abstract void ProcessBatchLoaded(IDocumentProcess batch, string scriptName);
        /// <summary>
        /// Script even handler for when a batch is closed
        /// </summary>
        /// <param name="batch"></param>
        /// <param name="scriptName"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        protected internal abstract bool ProcessBatchClosed(IDocumentProcess batch, string scriptName, ActivityStates state);
        #endregion
        #region Protected internal virtual methods

        /// <summary>
        /// Script even handler for before a combobox drops down
        /// </summary>
        protected internal virtual void ProcessBeforeComboBoxDropDown(WorkflowDocument doc, FieldComboboxViewModel field, string scriptName)
        {
        }

        /// <summary>
        /// Script even handler for when a Field ValueChanged
        /// </summary>
        protected internal virtual void ProcessAfterFieldChanged(WorkflowDocument doc, IExtractionResult field, string scriptName)
        {
        }

        /// <summary>
        /// Script even handler for when a lookup dialog is closed
        /// </summary>
        protected internal virtual void ProcessLookupDialogClosed(WorkflowDocument doc, string dialogName, string scriptName, SCLookupResult result)
        {
        }

        /// <summary>
        /// Script even handler for after a document is split
        /// </summary>
        protected internal virtual void ProcessAfterDocumentSplit(WorkflowDocument newDoc, WorkflowDocument oldDoc, string scriptName, bool isClear)
        {
        }
        #endregion
        #region Disposable interface methods

        /// <summary>
        /// Disposes resources
        /// </summary>
        public abstract void Dispose();

        #endregion
    }
}
