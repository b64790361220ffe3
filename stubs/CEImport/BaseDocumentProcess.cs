// Stand-in for the CEImport engine library (not served by any registry): the batch, the field text populator and the
// profiles collection.
using System.Text.RegularExpressions;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using Newtonsoft.Json;

namespace CEImport
{
	/// <summary>
	/// A batch: its documents, batch fields, settings and projects.
	/// </summary>
	public class BaseDocumentProcess : IDocumentProcess
	{
		public int ProcessId { get; set; }
		public string ProcessTag1 { get; set; }
		public string ProcessTag2 { get; set; }
		public string ProcessTag3 { get; set; }
		public string ProcessTag4 { get; set; }
		public string ProcessTag5 { get; set; }
		public string ProcessTagDescription { get; set; }
		public string SessionWorkingFolder { get; set; }
		public SettingsProfile ExternalActivitySettings { get; set; }
		public List<SettingsProfile> StoredProfiles { get; set; } = new();
		public List<Project> StoredProjects { get; set; } = new();
		public IDictionary<string, Translation> Translations { get; set; }
		public IExtractionResults ExtractionResults { get; set; } = new ExtractionResults();

		/// <summary>
		/// The documents of the batch file.
		/// </summary>
		public List<WorkflowDocument> Documents { get; set; } = new();

		/// <summary>
		/// The documents as the validation shows them.
		/// </summary>
		[JsonIgnore]
		public List<WorkflowDocument> Attachments { get; } = new();

		[JsonIgnore]
		public WorkflowDocument SelectedDocument { get; set; }

		/// <summary>
		/// A new list of the batch documents on every call.
		/// </summary>
		[JsonIgnore]
		public List<WorkflowDocument> CurrentExportDocuments => new(Documents);

		[JsonIgnore]
		public IEnumerable<WorkflowDocument> AllDocumentsAllLevels => Documents.Union(Attachments);

		/// <summary>
		/// Connects the engine's validation events; nothing in this program observes them.
		/// </summary>
		public void InitializeValidationEvents()
		{
		}

		/// <summary>
		/// Disconnects the engine's validation events; nothing in this program observes them.
		/// </summary>
		public void DeInitializeValidationEvents()
		{
		}
	}

	/// <summary>
	/// Fills field values into texts.
	/// </summary>
	public class FieldPopulator
	{
		/// <summary>
		/// Replaces every {FieldName} with the value of that field of the selected document.
		/// </summary>
		public string ConvertText(string text, BaseDocumentProcess docProcess)
		{
			var results = docProcess.SelectedDocument?.ExtractionResults.Results ?? new List<IExtractionResult>();
			return Regex.Replace(text, @"\{([^{}]+)\}", m =>
				results.FirstOrDefault(p => p.ExtractionField.Name.Equals(m.Groups[1].Value, StringComparison.InvariantCultureIgnoreCase))?.Value ?? m.Value);
		}
	}
}

namespace CEImport.Settings
{
	/// <summary>
	/// The profiles of the loaded batch.
	/// </summary>
	public static class ProfilesCollection
	{
		public static List<SettingsProfile> ValidationSettingsProfiles { get; set; }
	}
}
