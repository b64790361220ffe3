using CECommon.Interfaces;
using CECommon.Structures;
using CEScriptObjects;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Services;

namespace CyteNix.Data.Validation.ImageViewerViewModels
{
    /// <summary>
    /// ViewModel base class for image viewer used in the VIO validation pages.
    /// GUI represenations of pages, fields and tables and how they map to the model behavior
    /// are represented in these classes.
    /// </summary>
    public class ImageViewerViewModel : IDisposable
    {
        /// <summary>
        /// Default zooming
        /// </summary>
        public ZoomingModes ZoomingMode
        {
            get;
            set;
        } = ZoomingModes.PageWhole;

        private bool isMouseSelection = true;

        /// <summary>
        /// True if mouse selection mode is active
        /// </summary>
        public bool IsMouseSelection
        {
            get
            {
                return isMouseSelection;
            }
            set
            {
                if (isMouseSelection != value)
                {
                    // The field is stored before IsMousePanning is set, so that setter's call back
                    // into this one finds no change and the recursion stops after one round trip.
                    // The two modes always stay opposite.
                    isMouseSelection = value;
                    IsMousePanning = !value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                }
            }
        }

        private bool isShowAllZones = true;

        /// <summary>
        /// True if all zones are shown on the image view
        /// </summary>
        public bool IsShowAllZones
        {
            get
            {
                return isShowAllZones;
            }
            set
            {
                isShowAllZones = value;
                UpdateZoneSelectionZones();
            }
        }


        ZoneHeaderTypes zoneHeaderType = ZoneHeaderTypes.FieldName;

        /// <summary>
        /// [Setget]
        /// </summary>
        public ZoneHeaderTypes ZoneHeaderType
        {
            get
            {
                return zoneHeaderType;
            }
            set
            {
                if (zoneHeaderType != value)
                {
                    zoneHeaderType = value;
                    UpdateZoneSelectionZones();
                }
            }
        }



        /// <summary>
        /// Clones an existing matching word or creates a new word from the coordinates to be returned as a zone for vio validation selectionzone.
        /// </summary>
        internal (OcrLine zone, bool isMultiLineZone) GetZoneFromRect(double x1, double y1, double x2, double y2)
        {
            Log.Debug("Start GetZoneFromRext");
            // Prefers an OCR result with a non-empty ProfileId and falls back to any OCR result.
            // With neither, or with no OCR results at all, the method returns (null, false).
            var ocr = CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Ocr && p.ProfileId != Guid.Empty);
            if (ocr == null)
            {
                ocr = CurrentMedium.OcrResults?.FirstOrDefault(p => p.ResultType == RecogResultTypes.Ocr);
            }
            if (ocr != null)
            {
                try
                {

                    var page = ocr.Pages.FirstOrDefault(p => p.PageIndex == PageIndex);

                    if (page != null)
                    {

                        var found = new OcrLine();

                        // A zero-width or zero-height rectangle is a point click at (x1, y1). It
                        // selects the first word whose box contains that point, with edges
                        // counting as inside.
                        if (x2 == x1 || y2 == y1)
                        {
                            var res = page.Words.FirstOrDefault(p =>
                                    p.Left <= x1 && p.Left + p.Width >= x1
                                    && p.Top <= y1 && p.Top + p.Height >= y1
                            );
                            if (res != null)
                            {
                                // A click inside a removed zone returns no zone, even when a word
                                // lies under it.
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p =>
                                                p.Left <= x1 && p.Left + p.Width >= x1
                                         && p.Top <= y1 && p.Top + p.Height >= y1))
                                {
                                    found.Words.Add(res);

                                    return (found, false);
                                }
                                else
                                {
                                    return (null, false);
                                }
                            }
                        }
                        else if (x2 > x1 && y2 > y1)
                        {
                            // Words touching the rectangle count. A word is skipped below only
                            // when its top-left corner lies inside a removed zone.
                            var res = page.Words.Where(p =>
                                  p.Left + p.Width >= x1 && p.Left <= x2 && p.Top + p.Height >= y1 && p.Top <= y2);


                            foreach (var w in res)
                            {
                                if (Document.RemovedZones == null || !Document.RemovedZones.Any(p =>
                                    p.Left <= w.Left && p.Left + p.Width >= w.Left && p.Top <= w.Top && p.Top + p.Height >= w.Top))
                                {
                                    found.Words.Add(w);
                                }
                            }
                        }


                        if (found.Words.Any())
                        {
                            var top = found.Words[0].Top;
                            var bottom = found.Words[0].Bottom;
                            // Compares exact Top and Bottom values. Any word not aligned exactly
                            // with the first one marks the zone as multi-line.
                            if (found.Words.Any(p => p.Top != top || p.Bottom != bottom))
                            {
                                return (found, true);
                            }
                            else
                            {
                                return (found, false);
                            }
                        }
                    }
                    Log.Debug("End GetZoneFromRect");
                }
                catch (Exception e)
                {
                    // Errors are logged and reported to the user, and the caller still gets (null,
                    // false).
                    Log.Error(e, "Words not collected from the OCRresults");

                    // Problems retrieving data
                    Parent.SendError("Message_Error_GeneralError", null, "");
                }
            }

            return (null, false);
        }


        /// <summary>
        /// Page count, count of pages in the current medium and document.
        /// </summary>
        public int PageCount
        {
            get
            {
                if (CurrentMedium != null)
                {
                    return CurrentMedium.ValidationPages.Count;
                }
                else
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// Sets the page viewer by index.
        /// </summary>
        /// <param name="sIndex">The 1-based page index.</param>
        internal void SetPageIndexViewer(object sIndex)
        {
            try
            {
                // Unparsable input and indices outside 1..PageCount are silently ignored. Example:
                // "3" with 5 pages sets PageIndex to 2.
                int index = int.Parse(sIndex.ToString());
                if (index > 0 && index <= PageCount)
                {
                    PageIndexViewer = index;
                }
            }
            catch (Exception) { }
        }


        /// <summary>
        /// The index of the current page viewed. 1-based.
        /// </summary>
        public int PageIndexViewer
        {
            get
            {
                // The viewer is 1-based over the 0-based PageIndex, so "no page" (-1) shows as 0.
                return PageIndex + 1;
            }
            set
            {
                PageIndex = value - 1;
            }
        }

        /// <summary>
        /// The index of the current page viewed. 1-based.
        /// return pageindex as string value.
        /// </summary>
        public string PageIndexViewerString
        {
            get
            {
                return PageIndexViewer.ToString();
            }
        }

        int pageIndex;

        /// <summary>
        /// The index of the current page viewed, 0-based, -1 if no page is loaded. 
        /// </summary>
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                // Without a medium the index is not stored; only the zones are refreshed, and they
                // stay empty while no image size is known.
                if (CurrentMedium == null)
                {
                    UpdateZoneSelectionZones();
                    return;
                }

                // Values at or above PageCount are ignored. A negative value is stored but loads
                // no image, which is how -1 marks "no page loaded".
                if (PageIndex != value && value < PageCount)
                {
                    int previousPageIndex = pageIndex;
                    // The new index is stored before loading because CurrentImage reads PageIndex
                    // to pick the file.
                    pageIndex = value;
                    if (pageIndex < 0)
                    {
                        return;
                    }

                    #region Do on value change
                    Log.Debug("Set PageIndex, load image {@pageindex}", new { pageIndex });
                    try
                    {

                        var pathCurrentImage = CurrentImage;
                        if (!File.Exists(pathCurrentImage))
                        {
                            // Falls back to a file of the same name under the application's
                            // temppages folder when the medium's own path does not exist.
                            pathCurrentImage = Path.Combine(AppContext.BaseDirectory + "wwwroot\\images\\temppages", Path.GetFileName(CurrentImage)); 
                        }
                        using (var sourceStream = File.OpenRead(pathCurrentImage))
                        {
                            using (Image img = Image.FromStream(sourceStream, false, false))
                            {
                                // The size must be known before UpdateZoneSelectionZones below,
                                // which builds no zones while ImageWidth is 0.
                                ImageWidth = img.Width;
                                ImageHeight = img.Height;
                            }

                            // Image.FromStream has already read from the stream, so it is rewound
                            // before the raw bytes are copied for the data URI.
                            sourceStream.Seek(0, SeekOrigin.Begin);
                            byte[] bytes = new byte[sourceStream.Length];
                            sourceStream.Read(bytes, 0, bytes.Length);
                            sourceStream.Close();
                            CurrentImageBase64 = string.Format("data:image/jpg;base64,{0}", Convert.ToBase64String(bytes));
                        }

                        UpdateZoneSelectionZones();
                        Parent.PagesViewModel.SelectedPageIndex = pageIndex;

                        Log.Debug("PageIndex set");
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Could not load image {pageIndex}", pageIndex);
                        // On any load failure the previous index is restored, so PageIndex keeps
                        // pointing at the last page that loaded.
                        pageIndex = previousPageIndex;
                        Parent.SendError("Message_Error_GeneralError", null, "");
                    }

                    #endregion

                }
            }
        }

        /// <summary>
        /// Moves the view to prev page.
        /// </summary>
        internal void PagePrev()
        {
            if (PageIndex > 0)
            {
                PageIndex--;
            }

        }

        /// <summary>
        /// Moves the view to first page.
        /// </summary>
        internal void PageFirst()
        {
            PageIndex = 0;

        }

        /// <summary>
        /// Moves the view to last page.
        /// </summary>
        internal void PageLast()
        {
            // With a medium of zero pages this sets -1, which means no page.
            PageIndex = PageCount - 1;

        }

        /// <summary>
        /// Moves the view to next page.
        /// </summary>
        internal void PageNext()
        {
            if (PageIndex < PageCount - 1)
            {
                PageIndex++;
            }

        }


        /// <summary>
        /// True if the current page is flagged for deletion.
        /// </summary>
        public bool IsPageDeleteFlagged
        {
            get { return CurrentValidationPage?.IsFlaggedDeletion ?? false; }
            set
            {
                CurrentValidationPage.IsFlaggedDeletion = value;
                Parent.StateHasChanged(ViewRegions.ImageOverlay);
            }
        }

        /// <summary>
        /// Returns true if the current page is editable.
        /// </summary>
        public bool IsPageEditable
        {
            get { return !IsPageDeleteFlagged; }
        }

        /// <summary>
        /// Returns true if the current page can be deleted.
        /// </summary>
        public bool CanDeletePage
        {
            get
            {
                // Only a document with a single medium, and only a PDF file, allows deleting
                // pages.
                if (Document != null && Document.Media.Count == 1 && currentMedium != null)
                {
                    // At least one unflagged page must remain. Example: with 3 pages of which 2
                    // are flagged, only a flagged current page qualifies, so it can be unflagged.
                    if (CurrentMedium.ValidationPages.Count(q => !q.IsFlaggedDeletion) > 1 || IsPageDeleteFlagged)
                    {
                        return System.IO.Path.GetExtension(currentMedium.FileName).Equals(".pdf", StringComparison.InvariantCultureIgnoreCase);

                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True if overlay visible on the image.
        /// </summary>
        public bool ImageOverlayVisibility
        {
            get
            {
                return IsPageDeleteFlagged;
            }
        }


        IAlternative CurrentAlternative
        {
            get
            {
                // A table has no single alternative. A table cell uses its own alternative, and
                // other fields use their first alternative only when it has a Line.
                if (Field is FieldTableViewModel)
                {
                    return null;
                }
                if (Field != null && Field.Field.ExtractionResult.Alternatives.Any())
                {
                    if (Field is FieldTableFieldViewModel)
                    {
                        return (Field as FieldTableFieldViewModel).Alternative;
                    }
                    else if (Field.Field.ExtractionResult.Alternatives.First().Line != null)
                    {
                        return Field.Field.ExtractionResult.Alternatives.FirstOrDefault();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Callback method to update the field after changes to the zone were made, usually by dragging in the image.
        /// </summary>
        public void SetFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, bool isMultiZone)
        {
            if (Field != null)
            {
                Field.UpdateFieldValue(value, x1, y1, width, height, PageIndex, Document.Media.IndexOf(CurrentMedium));
            }

            UpdateZoneSelectionZones();
        }


        FieldBaseViewModel field;

        /// <summary>
        /// Currently active field.
        /// </summary>
        public FieldBaseViewModel Field
        {
            get
            {
                return field;
            }
            set
            {
                if (field != value)
                {
                    field = value;
                    // Jumps to the page of the field's alternative first. The explicit update
                    // below still runs when the page did not change, since PageIndex rebuilds
                    // zones only on a change.
                    if (CurrentAlternative != null && CurrentAlternative.Line != null)
                    {
                        PageIndex = CurrentAlternative.PageIndex;
                    }
                    UpdateZoneSelectionZones();
                }
            }
        }

        private CECommon.Structures.Medium currentMedium;



        /// <summary>
        /// The current medium, if not set it is simply the first image.
        /// </summary>
        public CECommon.Structures.Medium CurrentMedium
        {
            get
            {
                return currentMedium;
            }
            set
            {
                // Recomputed on every set, even when the medium is unchanged. A medium that is not
                // in Document.Media gives -1; null gives 0 and does not touch Document.
                CurrentMediaIndex = (value == null) ? 0 : Document.Media.IndexOf(value);
                if (currentMedium == null || !currentMedium.Equals(value))
                {
                    currentMedium = value;
                    // The backing field is reset rather than PageIndex, so no image is loaded
                    // here. The next PageIndex assignment, e.g. 0, differs from -1 and triggers
                    // the load.
                    pageIndex = -1;
                    if (currentMedium != null)
                    {
                        UpdateZoneSelectionZones();
                    }
                }
            }
        }

        /// <summary>
        /// Index of the current medium
        /// </summary>
        private int CurrentMediaIndex
        {
            get; set;
        }


        string currentImageBase64;

        /// <summary>
        /// The file path of the current page image, in lower case, or null if no page is loaded.
        /// </summary>
        public string CurrentImage
        {
            get
            {
                var path = Path.GetDirectoryName(Parent.CurrentExternalObjectPath).ToLower();
                // First throws when no validation page has Index equal to PageIndex. The whole
                // path is lower-cased.
                if (currentMedium != null && PageIndex >= 0)
                    return Path.Combine(path, CurrentMedium.ValidationPages
                        .First(p => p.Index == PageIndex).FileName.ToLower());
                else
                    return null;
            }
        }

        /// <summary>
        /// The current image to access or render the image in base64.
        /// </summary>
        public string CurrentImageBase64
        {
            get
            {
                return currentImageBase64;
            }

            set
            {
                currentImageBase64 = value;
                Parent.StateHasChanged?.Invoke(ViewRegions.Image);
            }
        }


        /// <summary>
        /// Gets the current validationpage.
        /// </summary>
        public ValidationPage CurrentValidationPage
        {
            get
            {
                if (currentMedium != null && PageIndex >= 0)
                {
                    return CurrentMedium.ValidationPages
                        .FirstOrDefault(p => p.Index == PageIndex);
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// The width of the base64 image in pixels.
        /// </summary>
        public int ImageWidth { get; set; }

        /// <summary>
        /// The height of the base64 image in pixels.
        /// </summary>
        public int ImageHeight { get; set; }

        /// <summary>
        /// Sent in by reference.
        /// </summary>
        public CECommon.Structures.WorkflowDocument Document
        {
            get
            {
                return document;
            }
            set
            {
                if (document != value)
                {
                    document = value;
                    // A new document invalidates every zone, but they are not rebuilt here.
                    zones?.Clear();
                }
            }
        }

        /// <summary>
        /// Sent in by reference
        /// </summary>
        public CEActValidation.Settings.ValidationSettings Settings { get; set; }

        CECommon.Structures.WorkflowDocument document;

        /// <summary>
        /// Readonly list of selection zones shown on the current page.
        /// </summary>
        public List<SelectionZone> Zones
        {
            get
            {
                // Created lazily, so callers never get null, even after Dispose or before the
                // first update.
                if (zones == null)
                {
                    zones = new List<SelectionZone>();
                }
                return zones;
            }
        }

        /// <summary>
        /// Updates the zone selection zones.
        /// </summary>
        public void UpdateZoneSelectionZones()
        {
            // Zones are rebuilt from scratch on every call, so each SelectionZone is new and its
            // Id changes with every update.
            zones?.Clear();
            // Zones are scaled by the image size, so none are built until an image has been
            // measured.
            if (ImageWidth != 0)
            {
                if (IsShowAllZones)
                {
                    // The active field is left out here and added below as selected, so its zones
                    // appear once and after all the others.
                    foreach (var field in Parent.FieldsViewModel.Fields.Where(p => p.Field != null && p.Field.IsVisible && p != Field))
                    {
                        field.Field.ExtractionResult.Alternatives
                           .Where(p => p.Line != null && p.PageIndex == PageIndex && p.MediaIndex == CurrentMediaIndex)
                           .ToList().ForEach(p => Zones.Add(new SelectionZone(ImageWidth, ImageHeight, p, field.Field.ExtractionResult, ZoneHeaderType)));
                    }
                }

                if (Field != null)
                {
                    Field.Field.ExtractionResult.Alternatives
                       .Where(p => p.Line != null && p.PageIndex == PageIndex && p.MediaIndex == CurrentMediaIndex)
                       .ToList().ForEach(p => Zones.Add(new SelectionZone(ImageWidth, ImageHeight, p, Field.Field.ExtractionResult, ZoneHeaderType) { IsSelected = true }));
                }


            }
            // The view is notified even when nothing was built, so that a cleared list is redrawn.
            Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
        }


        private List<SelectionZone> zones;
        private ModalService ModalService { get; set; }
        private bool isMousePanning;
        internal ValidationBatchViewModel Parent { get; set; }

        /// <summary>
        /// Ctor for imageviewer, containing a workflowdocument wf which will be containing image references with OcrResults
        /// </summary>
        public ImageViewerViewModel(WorkflowDocument doc, CEActValidation.Settings.ValidationSettings settings, ValidationBatchViewModel parent, ModalService modalService)
        {
            Document = doc;
            Settings = settings;
            Parent = parent;

        }

        /// <summary>
        /// Gets or sets the value indicating whether the img is an image that has mouse panning.
        /// </summary>
        public bool IsMousePanning
        {
            get
            {
                return isMousePanning;
            }
            set
            {
                if (isMousePanning != value)
                {
                    // The field is stored first for the same reason as in IsMouseSelection: the
                    // call back into that setter then sees no change and returns.
                    isMousePanning = value;
                    IsMouseSelection = !value;
                    Parent.StateHasChanged?.Invoke(ViewRegions.Zones);
                }
            }
        }


        bool isDisposed;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here and do nothing.
            if (isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (zones != null)
                {
                    zones.Clear();
                    zones = null;
                }

                CurrentMedium = null;
                // This setter invokes Parent.StateHasChanged, so Parent must still be set here; it
                // is cleared last.
                CurrentImageBase64 = null;
                Document = null;
                Settings = null;
                CurrentMedium = null;
                ModalService = null;

                Parent = null;
            }

            isDisposed = true;
        }




    }

    /// <summary>
    /// SelectionZone class that handles all selection zones displayed and can be dragged and dropped in the ui view. Various boundaries are created and will change the model on drag and drop.
    /// </summary>
    public class SelectionZone
    {
        public SelectionZone()
        {
            Id = Guid.NewGuid();
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public SelectionZone(double imgWidth, double imgHeight, IAlternative item, IExtractionResult res, ZoneHeaderTypes headerType)
        {
            ImgWidth = imgWidth;
            ImgHeight = imgHeight;
            CurrentAlternative = item;
            ExtractionResult = res;
            ZoneHeaderType = headerType;
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        private IAlternative CurrentAlternative { get; set; }
        private IExtractionResult ExtractionResult { get; set; }


        private ZoneHeaderTypes ZoneHeaderType { get; set; }

        private double ImgWidth { get; set; }
        private double ImgHeight { get; set; }

        /// <summary>
        /// Useful in ui views, shows the header chosen by the zone header type
        /// </summary>
        public string Header
        {
            get
            {
                switch (ZoneHeaderType)
                {
                    case ZoneHeaderTypes.DescriptionValue:
                        return CurrentAlternative.DescriptionValue ?? "";

                    case ZoneHeaderTypes.FieldName:
                        return ExtractionResult.ExtractionField.Name;

                    case ZoneHeaderTypes.NoHeader:
                        return "";

                    default:
                        // Any ZoneHeaderTypes value not listed above throws, so a new enum member
                        // needs a case here.
                        throw new Exception("Unhandled ZoneHeaderType: " + ZoneHeaderType.ToString());
                }
            }
        }

        /// <summary>
        /// Boundaries for left corner coordinate in selectionzone with custom setters used by the UI components
        /// </summary>
        public virtual double X
        {
            get
            {
                if (CurrentAlternative.Line == null)
                {
                    return 0;
                }
                // Line coordinates are fractions of the image size. Example: ImgWidth 1000 and
                // Left 0.25 give X = 250 pixels.
                return ImgWidth * CurrentAlternative.Line.Left;
            }
            set
            {
                // The setter needs a Line with at least one word, and only the first word is
                // moved. The zone is kept inside the image. Example: ImgWidth 1000, Line.Width 0.3
                // and value 800 give 0.8 + 0.3 > 1, so Left becomes 0.7.
                if (value < 0)
                {
                    CurrentAlternative.Line.Words.First().Left = 0;
                }
                else if ((value / ImgWidth + CurrentAlternative.Line.Width) > 1)
                {
                    CurrentAlternative.Line.Words.First().Left = 1 - CurrentAlternative.Line.Width;
                }
                else
                    CurrentAlternative.Line.Words.First().Left = value / ImgWidth;
            }
        }


        /// <summary>
        /// Boundaries for top corner coordinate in selectionzone with custom setters used by the UI components
        /// </summary>
        public virtual double Y
        {
            get
            {
                if (CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgHeight * CurrentAlternative.Line.Top;
            }
            set
            {
                // Same clamping as X, vertically: negative values pin to 0, and an overflowing
                // bottom edge sets Top to 1 - Height.
                if (value < 0)
                {
                    CurrentAlternative.Line.Words.First().Top = 0;
                }
                else if ((value / ImgHeight + CurrentAlternative.Line.Height) > 1)
                {
                    CurrentAlternative.Line.Words.First().Top = 1 - CurrentAlternative.Line.Height;
                }
                else
                    CurrentAlternative.Line.Words.First().Top = value / ImgHeight;
            }
        }

        /// <summary>
        /// Boundaries for current zone width with custom setters used by the UI components
        /// </summary>
        public double Width
        {
            get
            {
                if (CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgWidth * CurrentAlternative.Line.Width;
            }
            set
            {
                // Width is capped at the image's right edge. Example: Left 0.7, ImgWidth 1000 and
                // value 500 give min(0.5, 0.3) = 0.3. There is no lower bound.
                CurrentAlternative.Line.Words.First().Width = System.Math.Min(value / ImgWidth, 1 - CurrentAlternative.Line.Left);

            }
        }
        /// <summary>
        /// Boundaries for current zone height with custom setters used by the UI components
        /// </summary>
        public double Height
        {
            get
            {
                if (CurrentAlternative.Line == null)
                {
                    return 0;
                }
                return ImgHeight * CurrentAlternative.Line.Height;
            }
            set

            {
                // Height is capped at the bottom edge, as Width is, and only the first word is
                // changed.
                CurrentAlternative.Line.Words[0].Height = System.Math.Min(value / ImgHeight, 1 - CurrentAlternative.Line.Top);
            }
        }

        /// <summary>
        /// Use public properties instead for this boolean.
        /// </summary>
        private bool isSelected;

        /// <summary>
        /// Use public function instead for this boolean.
        /// </summary>
        public bool GetIsSelected()
        {
            return isSelected;
        }

        /// <summary>
        /// Sets value for underlying isSelected attribute.
        /// </summary>
        public bool IsSelected
        {
            // Write-only; read the value through GetIsSelected.
            set
            {
                isSelected = value;
            }
        }

        /// <summary>
        /// Sets the isActive attribute.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Styling: color key based on the isSelected boolean and the validation state. Cannot be null.
        /// </summary>
        public string Color
        {
            get
            {
                // Selection takes precedence over the validation state. Otherwise an invalid
                // alternative or an invalid zone gives "r", and everything else gives "g".
                if (isSelected)
                {
                    return "green";
                }
                else if (!CurrentAlternative.IsValidationValid || CurrentAlternative.IsValidationZoneInvalid)
                {
                    return "r";
                }
                else
                    return "g";
            }

        }
    }


    /// <summary>
    /// Public multi use model that contains image information, zones to select as well as zone options for visual mode
    /// </summary>
    public class ZonesCollection
    {
        public List<SelectionZone> Zones { get; set; }

        /// <summary>
        /// [Setget] to set the ZoneHeaderType enum of some values or 0 for no zone titles
        /// </summary>
        public ZoneHeaderTypes ZoneHeaderType { get; set; }

        /// <summary>
        /// [Setget] sets true if moving selectionzones is allowed in the ui or false if not.
        /// </summary>
        public bool IsZoneMoveLocked { set; get; }

        /// <summary>
        /// [Setget] true if insert zone mode is active, else false.
        /// </summary>
        public bool IsModeSelection { set; get; }

        /// <summary>
        /// [Setget] set true if image css class should be high contrast, else false.
        /// </summary>
        public bool IsHighContrast { set; get; }
    }



}
