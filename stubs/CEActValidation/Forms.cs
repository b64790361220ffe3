// Stand-in for the CEActValidation engine library (not served by any registry): the validation form templates.
using CEActExtraction.DbTypes;
using CEActValidation.Settings.ValidationRules;

namespace CEActValidation
{
	/// <summary>
	/// The form of the batch or document fields.
	/// </summary>
	public class ValidationFormTemplate
	{
		public List<ValidationFormTab> Tabs { get; set; } = new();

		/// <summary>
		/// The table that holds the field as a column, or null.
		/// </summary>
		public ValidationFormTable GetFieldTable(string fieldName)
		{
			return AllItems(Tabs.SelectMany(p => p.Items)).OfType<ValidationFormTable>()
				.FirstOrDefault(p => p.Fields.Any(q => q.Name.Equals(fieldName, StringComparison.InvariantCultureIgnoreCase)));
		}

		private static IEnumerable<ValidationFormBaseItem> AllItems(IEnumerable<ValidationFormBaseItem> items)
		{
			return items.SelectMany(p => p switch
			{
				ValidationFormCombiner combiner => AllItems(combiner.Items).Prepend(p),
				ValidationFormExpander expander => AllItems(expander.Items).Prepend(p),
				_ => new[] { p }
			});
		}
	}

	public class ValidationFormTab
	{
		public string Name { get; set; }
		public string ColWidths { get; set; } = "";
		public List<ValidationFormBaseItem> Items { get; set; } = new();
	}

	public abstract class ValidationFormBaseItem
	{
		public string Name { get; set; }
	}

	/// <summary>
	/// A field of the form; a plain one shows nothing (a table column).
	/// </summary>
	public class ValidationFormField : ValidationFormBaseItem
	{
		public string LabelText { get; set; }
		public bool HasLabel => !string.IsNullOrWhiteSpace(LabelText);
	}

	public class ValidationFormCombobox : ValidationFormField
	{
	}

	public class ValidationFormCheckbox : ValidationFormField
	{
	}

	public enum HorizontalAlignment
	{
		Left,
		Center,
		Right
	}

	public class ValidationFormTextBox : ValidationFormField
	{
		public HorizontalAlignment HorizontalContentAlignment { get; set; }
	}

	public class ValidationFormLabel : ValidationFormBaseItem
	{
		public string Text { get; set; }
	}

	/// <summary>
	/// A button that runs the script's Button_Clicked.
	/// </summary>
	public class ValidationFormButton : ValidationFormBaseItem
	{
		public string Icon { get; set; } = "";
		public string Text { get; set; }
	}

	/// <summary>
	/// A button that opens a lookup dialog.
	/// </summary>
	public class ValidationFormLookupButton : ValidationFormBaseItem
	{
		public string Icon { get; set; } = "";
		public string Text { get; set; }
		public string DialogTitle { get; set; }
		public ValidationFormLookupBase LookupTypeObject { get; set; }
	}

	public class ValidationFormTable : ValidationFormBaseItem
	{
		public Guid Id { get; set; }
		public bool AllowEmptyTable { get; set; }
		public List<ValidationFormTableTextbox> Fields { get; set; } = new();
	}

	public class ValidationFormTableTextbox
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
	}

	public class ValidationFormCombiner : ValidationFormBaseItem
	{
		public string ColWidths { get; set; } = "";
		public List<ValidationFormBaseItem> Items { get; set; } = new();
	}

	public class ValidationFormExpander : ValidationFormBaseItem
	{
		public string Header { get; set; }
		public bool IsExpanded { get; set; }
		public List<ValidationFormBaseItem> Items { get; set; } = new();
	}

	public abstract class ValidationFormLookupBase
	{
	}

	public class ValidationFormLookupValidationRule : ValidationFormLookupBase
	{
		public ValidationRuleLookup ValidationRule { get; set; }
	}

	public abstract class ValidationFormLookupBaseDatabase : ValidationFormLookupBase
	{
		public Guid DatabaseId { get; set; }
		public List<LookupFieldVisibility> FieldVisibilities { get; set; } = new();
		public List<LookupFieldMapping> FieldMappings { get; set; } = new();
		public DatabaseBase Database { get; set; }
	}

	public class ValidationFormLookupLocalDatabase : ValidationFormLookupBaseDatabase
	{
	}

	public class ValidationFormLookupRelationalDatabase : ValidationFormLookupBaseDatabase
	{
	}

	/// <summary>
	/// A column shown in a lookup dialog.
	/// </summary>
	public class LookupFieldVisibility
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
	}

	/// <summary>
	/// A lookup column that fills a field.
	/// </summary>
	public class LookupFieldMapping
	{
		public string LookupName { get; set; }
		public string FieldName { get; set; }
		public bool IsInstantSearch { get; set; }
	}
}
