// Stand-in for the CEActValidation engine library (not served by any registry): the validation rules.
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using CEActExtraction.DbTypes;
using CEActValidation.Settings;
using CEScriptObjects;

namespace CEActValidation.Settings.ValidationRules
{
	public interface IValidationRuleResult
	{
		bool IsValidAll { get; }
	}

	/// <summary>
	/// A rule that validates several fields at once.
	/// </summary>
	public interface IValidationRuleMulti
	{
		IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int index, IProgress<ProgressMessage> progress,
			CancellationToken token, ValidationSettings settings, int level);
	}

	/// <summary>
	/// How a field takes part in a lookup rule.
	/// </summary>
	public interface IValidationRuleField
	{
		string Name { get; }
		string DisplayName { get; }
		int VisibleIndex { get; }
		bool IsSearch { get; }
		bool IsReplace { get; }
	}

	public class ValidationRuleField : IValidationRuleField
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public int VisibleIndex { get; set; }
		public bool IsSearch { get; set; }
		public bool IsReplace { get; set; }
	}

	public class ValidationRuleResult : IValidationRuleResult
	{
		public bool IsValidAll { get; set; }
	}

	/// <summary>
	/// A validation rule of a field.
	/// </summary>
	public abstract class ValidationRuleBase
	{
		public Guid Id { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// Checks each alternative of the result, sets its rule state and error text.
		/// </summary>
		public IValidationRuleResult Execute(WorkflowDocument doc, IExtractionResult result, int index, IProgress<ProgressMessage> progress, CancellationToken token,
			SrcApplications application, IDocumentProcess docProcess)
		{
			foreach (var alternative in result.Alternatives)
			{
				alternative.ErrDescription = GetError(alternative.Value) ?? "";
				alternative.IsValidationRuleValid = alternative.ErrDescription == "";
			}
			return new ValidationRuleResult { IsValidAll = result.Alternatives.All(p => p.IsValidationRuleValid == true) };
		}

		/// <summary>
		/// The error text for a value, null when the value is valid.
		/// </summary>
		protected virtual string GetError(string value) => null;
	}

	/// <summary>
	/// A list of values; a restricted list accepts only them.
	/// </summary>
	public class ValidationRuleList : ValidationRuleBase
	{
		public bool IsRestricted { get; set; }
		public bool AllowEmptyField { get; set; }
		public ValidationListType ListTypeObject { get; set; } = new();

		protected override string GetError(string value)
		{
			if (!IsRestricted || (string.IsNullOrWhiteSpace(value) && AllowEmptyField)
				|| ListTypeObject.Items.Any(p => value.Equals(p.Value, StringComparison.InvariantCultureIgnoreCase)))
			{
				return null;
			}
			return "'" + value + "' is not a value of the list";
		}
	}

	/// <summary>
	/// The values of a list rule.
	/// </summary>
	public class ValidationListType
	{
		public List<ValidationListItem> Items { get; set; } = new();
		public List<ValidationListItem> ValuesList { get; private set; } = new();

		public void GenerateValues(WorkflowDocument doc, IDocumentProcess docProcess, bool allowEmpty)
		{
			ValuesList = (allowEmpty ? new List<ValidationListItem> { new("") } : new List<ValidationListItem>()).Concat(Items).ToList();
		}
	}

	/// <summary>
	/// Looks the document's search fields up in a database; one record found fills the replace fields.
	/// </summary>
	public class ValidationRuleLookup : ValidationRuleBase, IValidationRuleMulti
	{
		public string DialogCaption { get; set; }
		public bool IsRequireWildcard { get; set; }
		public List<IValidationRuleField> Fields { get; set; } = new();
		public DatabaseBase Database { get; set; }
		public Guid DatabaseId { get; set; }

		public IValidationRuleResult ExecuteMulti(WorkflowDocument doc, List<IExtractionResult> results, IDocumentProcess docProcess, int index, IProgress<ProgressMessage> progress,
			CancellationToken token, ValidationSettings settings, int level)
		{
			var involved = settings.DocumentValFields
				.Select(p => (Result: results.First(r => r.ExtractionField.Name.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase)),
					Map: p.ValidationRule?.Id == Id ? p.ValidationRuleField : p.ValidationRule2?.Id == Id ? p.ValidationRuleField2 : null))
				.Where(p => p.Map != null).ToList();
			var dialog = new SCLookupDialogExternalDb(null, Name, null)
			{
				RequireWildCard = IsRequireWildcard,
				ColumnHeaders = involved.Where(p => p.Map.IsSearch).Select(p => new SCGridHeader(p.Map.Name) { SearchValue = p.Result.Value }).ToList()
			};
			Database.Configure(dialog, Path.GetDirectoryName(docProcess.StoredProjects.First(p => p.ProjectId == settings.ProjectId).ProjectPath));
			var records = dialog.GetRecords();

			foreach (var (result, map) in involved)
			{
				if (records.Count == 1 && map.IsReplace)
				{
					result.Value = records[0][map.Name];
				}
				foreach (var alternative in result.Alternatives)
				{
					alternative.IsValidationRuleValid = records.Count == 1;
					alternative.ErrDescription = records.Count == 1 ? "" : records.Count == 0 ? "No record found in " + Name : "Several records found in " + Name;
				}
			}
			return new ValidationRuleResult { IsValidAll = records.Count == 1 };
		}
	}
}
