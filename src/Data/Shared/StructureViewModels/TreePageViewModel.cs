/*
 * Represents one page of a medium as a tree node under its document. It exposes a 1-based display
 * name, the thumbnail as a cached data URI with its pixel size, and page context-menu commands.
 * The page's position is looked up in the medium's page list on every read, so it follows changes
 * to that list. ImageWidth and ImageHeight are filled in only once PageBase64 has been read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEImport;
using CyteNix.Data;

namespace CyteNix.Data.Shared.StructureViewModels
{
    /// <summary>
    /// Describes visible tree page viewmodel objects.
    /// </summary>
    public class TreePageViewModel : TreeBaseViewModel, IDisposable
    {
        /// <summary>
        /// Cache for PageBase64; a null or whitespace value means the thumbnail has not been loaded
        /// yet.
        /// </summary>
        private string pageBase64;

        public TreePageViewModel(Medium medium, ValidationPage page, TreeDocumentViewModel parent)
        {
            Medium = medium;
            Page = page;
            Parent = parent;
        }

        /// <summary>
        /// Parent property
        /// </summary>
        internal TreeDocumentViewModel Parent { get; set; }

        /// <summary>
        /// Name field property
        /// </summary>
        public string Name => (PageIndex + 1).ToString();
        /// <summary>
        /// IsSelected field property
        /// </summary>
        public bool IsSelected { get; set; }
        /// <summary>
        /// PdfPage field property
        /// </summary>
        public string PdfPage { get; set; }
        /// <summary>
        /// Parent medium
        /// </summary>
        public Medium Medium { get; set; }
        /// <summary>
        /// Bound page
        /// </summary>
        public ValidationPage Page { get; set; }
        /// <summary>
        /// Index of page in parent medium
        /// </summary>
        public int PageIndex => Medium.ValidationPages.IndexOf(Page);

        /// <summary>
        /// Page base 64 encoding
        /// </summary>
        public string PageBase64
        {
            get
            {
                // The cache is filled only after a successful read, so if the read throws, the
                // next get tries again.
                if (string.IsNullOrWhiteSpace(pageBase64))
                {
                    // The thumbnail is looked for first in the folder of the batch's external
                    // object path. For example, "batch\doc.xml" with thumbnail "p1.jpg" gives
                    // "batch\p1.jpg". If that file is missing, the app's wwwroot\images\temppages
                    // folder is used without a further check.
                    string thumbPath = Path.Combine(Path.GetDirectoryName(Parent.BaseParent.CurrentExternalObjectPath), Page.Thumbnail);
                    if (!File.Exists(Path.Combine(Path.GetDirectoryName(Parent.BaseParent.CurrentExternalObjectPath), Page.Thumbnail)))
                    {
                        thumbPath = Path.Combine(AppContext.BaseDirectory + "wwwroot\\images\\temppages", Page.Thumbnail);
                    }
                    using (var fs = File.OpenRead(thumbPath))
                    {
                        // The image is decoded only to read its pixel size, which moves the stream
                        // position.
                        using (var img = System.Drawing.Image.FromStream(fs, false, false))
                        {
                            ImageWidth = img.Width;
                            ImageHeight = img.Height;
                        }
                        // Rewinds so the raw file bytes are read from the start for encoding.
                        fs.Seek(0, SeekOrigin.Begin);
                        var bytes = new byte[fs.Length];
                        fs.Read(bytes, 0, bytes.Length);
                        fs.Close();
                        // The file bytes are encoded unchanged, and the prefix declares jpg
                        // whatever the actual format is.
                        pageBase64 = string.Format("data:image/jpg;base64,{0}", Convert.ToBase64String(bytes));
                    }
                }
                return pageBase64;
            }
        }

        public int ImageWidth { get; set; }
        public int ImageHeight { get; set; }

        public Dictionary<Guid, OcrPage> StoredOcrPages { get; } = new Dictionary<Guid, OcrPage>();
        
        void RemovePage(bool isConfirmed)
        {
        }

        void SplitDocument(bool clearFields)
        {
        }

        /// <summary>
        /// Clears Line on every alternative, across all of the document's extraction results, whose
        /// MediaIndex equals mediaIndex; other alternatives keep theirs.
        /// </summary>
        private void ClearAlternativeZones(WorkflowDocument doc, int mediaIndex)
        {
            foreach (var result in doc.ExtractionResults.Results)
            {
                foreach (var alt in result.Alternatives)
                {
                    if (alt.MediaIndex == mediaIndex)
                    {
                        alt.Line = null;
                    }
                }
            }
        }

        #region Internal methods

        internal void RunContext(string param)
        {
            // Commands match regardless of case, so "SplitFieldClear" calls SplitDocument(true);
            // unrecognized commands do nothing.
            switch (param.ToUpper())
            {
                case "REMOVE":
                    RemovePage(false);
                    break;
                case "SPLITFIELDCOPY":
                    SplitDocument(false);
                    break;
                case "SPLITFIELDCLEAR":
                    SplitDocument(true);
                    break;
				default: 
                    break;
            }
        }
        #endregion
        #region Disposable interface methods

        /// <summary>
        /// Drops the references to the medium, page and parent; the guard makes repeated calls do
        /// nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                Medium = null;
                Page = null;
                Parent = null;
            }

            isDisposed = true;
        }

        #endregion
    }
}
