// Stand-in for the CEActValidation engine library (not served by any registry): the validation settings, fields and
// formatter.
using CECommon;
using CECommon.Interfaces;
using CECommon.Settings;
using CECommon.Structures;
using CEActValidation.Settings.ValidationRules;
using Newtonsoft.Json;
using static CECommon.ValidationTypes;

namespace CEActValidation.Settings
{
	public enum ValidationProfileTypes
	{
		Single,
		Multiple
	}

	/// <summary>
	/// The validation settings of a project, or of a document type.
	/// </summary>
	public class ValidationSettings : SettingsProfile
	{
		public ValidationProfileTypes ProfileType { get; set; }
		public List<ValidationProfileMapping> ProfileMappings { get; set; } = new();
		public string DocumentCaption1 { get; set; }
		public string DocumentCaption2 { get; set; }
		public string DocumentCaption3 { get; set; }
		public List<ValidationField> BatchValFields { get; set; } = new();
		public List<ValidationField> DocumentValFields { get; set; } = new();
		public ValidationFormTemplate BatchTemplate { get; set; } = new();
		public ValidationFormTemplate DocumentTemplate { get; set; } = new();
	}

	/// <summary>
	/// The settings used for a document type.
	/// </summary>
	public class ValidationProfileMapping
	{
		public string DocumentType { get; set; }
		public ValidationSettings Profile { get; set; }
	}

	/// <summary>
	/// A field to validate.
	/// </summary>
	public class ValidationField
	{
		public string Name { get; set; }

		[JsonIgnore]
		public IExtractionResult ExtractionResult { get; set; }

		public bool IsReadOnly { get; set; }
		public bool IsRequired { get; set; }
		public bool IsAlwaysValid { get; set; }
		public bool IsVisible { get; set; } = true;
		public DesignFieldTypes DesignFieldType { get; set; }
		public ValidationRuleBase ValidationRule { get; set; }
		public ValidationRuleBase ValidationRule2 { get; set; }
		public IValidationRuleField ValidationRuleField { get; set; }
		public IValidationRuleField ValidationRuleField2 { get; set; }
		public ValidationFormatter Formatter { get; set; }
	}

	/// <summary>
	/// Formats the values of a field before it is validated.
	/// </summary>
	public class ValidationFormatter
	{
		public bool Trim { get; set; }
		public bool UpperCase { get; set; }

		public void Execute(WorkflowDocument doc, IExtractionResult result, int index, IProgress<ProgressMessage> progress, CancellationToken token, SrcApplications application)
		{
			foreach (var alternative in result.Alternatives)
			{
				var value = Trim ? alternative.Value.Trim() : alternative.Value;
				alternative.Value = UpperCase ? value.ToUpperInvariant() : value;
			}
		}
	}
}
