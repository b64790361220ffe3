/*
 * Wraps one workflow document as a tree entry for the validation screen, picks the validation
 * settings that apply to it, and builds up to three captions from those settings. Each caption
 * getter resolves the settings again, fills the configured template through fieldPop while the
 * process briefly points SelectedDocument at this document, and falls back to a default. The
 * factory override makes tree documents created through the base class this same type.
 */
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActValidation.Settings;
using CEImport;
using CyteNix.Data.Shared;
using CyteNix.Data.Shared.StructureViewModels;

namespace CyteNix.Data.Validation.StructureViewModels
{
    public class TreeDocumentViewModelV : TreeDocumentViewModel
    {
        public TreeDocumentViewModelV(WorkflowDocument doc, BaseBatchViewModel parent, BaseDocumentProcess docProcess, SettingsProfile settings) : base(doc, parent, docProcess, settings)
        {
        }

        /// <summary>
        /// The as casts give null, not an exception, when the base parent or settings are of
        /// another type.
        /// </summary>
        internal ValidationBatchViewModel Parent => BaseParent as ValidationBatchViewModel;

        internal ValidationSettings Settings => BaseSettings as ValidationSettings;

        /// <summary>
        /// With the Single profile type the process settings are used as they are. Otherwise the
        /// first profile mapping whose DocumentType equals one of the document's type names,
        /// ignoring case, wins, so a type named "Invoice" matches a mapping for "invoice". With no
        /// match a new default settings object is returned.
        /// </summary>
        internal ValidationSettings SettingsSpecific
        {
            get
            {
                var settings = DocProcess.ExternalActivitySettings as CEActValidation.Settings.ValidationSettings;
                CEActValidation.Settings.ValidationSettings specificSettings = null;
                if (settings.ProfileType == CEActValidation.Settings.ValidationProfileTypes.Single)
                {
                    specificSettings = settings;
                }
                else
                {
                    specificSettings = settings.ProfileMappings
                        .FirstOrDefault(p =>
                            Document.DocumentTypes.Any(q =>
                                q.Name.Equals(p.DocumentType, StringComparison.InvariantCultureIgnoreCase)))?.Profile;
                }

                if(specificSettings == null)
                {
                    specificSettings = new ValidationSettings();
                }

                return specificSettings;
            }
        }

        public override string DocumentCaption1
        {
            get
            {
                if (SettingsSpecific != null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption1))
                {
                    // SelectedDocument points at this document only while ConvertText runs and is
                    // reset to null afterwards.
                    DocProcess.SelectedDocument = Document;
                    var text = fieldPop.ConvertText(SettingsSpecific.DocumentCaption1, DocProcess);
                    DocProcess.SelectedDocument = null;
                    return text;
                }

                // The default caption is the 1-based position in CurrentExportDocuments followed
                // by the type display names, so the third document with types A and B gives "3 -
                // A, B".
                return (DocProcess.CurrentExportDocuments.IndexOf(Document) + 1) + " - " + string.Join(", ", Document.DocumentTypes.Select(p => p.DisplayName));
            }
        }

        public override string DocumentCaption2
        {
            get
            {
                if (SettingsSpecific != null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption2))
                {
                    DocProcess.SelectedDocument = Document;
                    var text = fieldPop.ConvertText(SettingsSpecific.DocumentCaption2, DocProcess);
                    DocProcess.SelectedDocument = null;
                    return text;
                }

                // With no configured template, the second and third captions are null.
                return null;
            }
        }

        public override string DocumentCaption3
        {
            get
            {
                if (SettingsSpecific != null && !string.IsNullOrWhiteSpace(SettingsSpecific.DocumentCaption3))
                {
                    DocProcess.SelectedDocument = Document;
                    var text = fieldPop.ConvertText(SettingsSpecific.DocumentCaption3, DocProcess);
                    DocProcess.SelectedDocument = null;
                    return text;
                }

                return null;
            }
        }

        protected override TreeDocumentViewModel CreateTreeDocument(WorkflowDocument doc, BaseBatchViewModel parent, CEImport.BaseDocumentProcess docProcess, CECommon.Settings.SettingsProfile settings)
        {
            return new TreeDocumentViewModelV(doc, parent, docProcess, settings);
        }
    }
}
