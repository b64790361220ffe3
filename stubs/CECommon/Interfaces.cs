// Stand-in for the CECommon engine library (not served by any registry): the interfaces of the batch model.
using CECommon.Structures;

namespace CECommon.Settings
{
	/// <summary>
	/// Settings of an activity of a project.
	/// </summary>
	public abstract class SettingsProfile
	{
		public string Name { get; set; }

		public Guid ProjectId { get; set; }
	}
}

namespace CECommon.Interfaces
{
	/// <summary>
	/// A batch.
	/// </summary>
	public interface IDocumentProcess
	{
		IExtractionResults ExtractionResults { get; }

		List<Project> StoredProjects { get; }

		IDictionary<string, Translation> Translations { get; }
	}

	/// <summary>
	/// The fields of a batch or document.
	/// </summary>
	public interface IExtractionResults
	{
		List<IExtractionResult> Results { get; }
	}

	/// <summary>
	/// A field with its alternatives.
	/// </summary>
	public interface IExtractionResult
	{
		List<IAlternative> Alternatives { get; }
		ExtractionField ExtractionField { get; }
		string Value { get; set; }
		string DisplayValue { get; }
		string ErrDescription { get; }
		TrainingStates TrainingState { get; set; }
		bool IsValidationFieldIgnored { get; }
		bool IsValidationValid { get; }
		bool IsValidationModified { get; set; }
		bool IsValidationConfirmed { get; set; }
		bool IsValidationForced { get; set; }
		bool IsValidationFieldRefreshRequired { get; set; }
		bool IsValidationAlwaysValid { get; }
	}

	/// <summary>
	/// One value of a field, with its zone on the page.
	/// </summary>
	public interface IAlternative
	{
		string Value { get; set; }
		string DisplayValue { get; set; }
		string DescriptionValue { get; set; }
		OcrLine Line { get; set; }
		int MediaIndex { get; }
		int PageIndex { get; set; }
		bool? IsValidationRuleValid { get; set; }
		string ErrDescription { get; set; }
		string RecordIndex { get; set; }
		Guid RecordDatabaseId { get; set; }
		bool IsValidationValid { get; }
		bool IsValidationZoneInvalid { get; }
	}

	/// <summary>
	/// A locator finds a field on the page.
	/// </summary>
	public interface ILocator
	{
	}

	/// <summary>
	/// A locator that learns from validated zones.
	/// </summary>
	public interface ITrainable
	{
		bool TrainingActivated { get; }
	}
}
