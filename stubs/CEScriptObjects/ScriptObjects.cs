// Stand-in for the CEScriptObjects engine library (not served by any registry): the objects a project script works
// with, and the records search of lookup dialogs (CSV files, and SQL tables through MySqlConnector and
// Microsoft.Data.SqlClient).
using System.Data.Common;
using System.Text.RegularExpressions;
using CECommon;
using CECommon.Interfaces;
using CECommon.Structures;
using Microsoft.Data.SqlClient;
using MySqlConnector;

namespace CEScriptObjects
{
	/// <summary>
	/// The base class of a project's validation script; the program calls the event methods.
	/// </summary>
	public abstract class ValidationScriptBase
	{
		public SourceApplications SourceApplication { get; set; }
		public SCProcess Batch { get; set; }

		public virtual void Batch_Loaded(SCProcess batch) { }
		public virtual void Batch_Closed(SCProcess batch, ActivityStates state) { }
		public virtual void Document_Loaded(SCDocument document) { }
		public virtual void Document_Validated(SCDocument document) { }
		public virtual void Document_BeforeReclassified(SCDocument document, string newType, ref bool cancel) { }
		public virtual void Document_AfterReclassified(SCDocument document, string oldType) { }
		public virtual void Document_AfterSplit(SCDocument newDocument, SCDocument oldDocument, bool isClear) { }
		public virtual void Field_AfterChanged(SCDocument document, SCExtractionResult field) { }
		public virtual void TableCell_AfterChanged(SCDocument document, SCExtractionResult field, int rowIndex) { }
		public virtual void ComboBox_BeforeDropDown(SCDocument document, string fieldName, List<SCValidationListItem> items) { }
		public virtual void Button_Clicked(SCDocument document, string buttonName) { }
		public virtual void ActionButton_Clicked(SCProcess batch, SCDocument document, string buttonName) { }
		public virtual void LookupDialog_Closed(SCDocument document, string dialogName, SCLookupResult result) { }
	}

	/// <summary>
	/// The batch as a script sees it.
	/// </summary>
	public class SCProcess
	{
		public IReadOnlyDictionary<string, SCExtractionResult> Fields { get; private set; }

		public void Initialize(IDocumentProcess batch)
		{
			Fields = SCExtractionResult.ByName(batch.ExtractionResults.Results);
		}
	}

	/// <summary>
	/// A document as a script sees it.
	/// </summary>
	public class SCDocument
	{
		public SCDocument(WorkflowDocument document)
		{
			Fields = SCExtractionResult.ByName(document.ExtractionResults.Results);
		}

		public IReadOnlyDictionary<string, SCExtractionResult> Fields { get; }

		/// <summary>
		/// The lookup dialog the script opens.
		/// </summary>
		public SCLookupDialog ActiveDialog { get; set; }
	}

	/// <summary>
	/// A field as a script sees it; writing the value asks the form to refresh.
	/// </summary>
	public class SCExtractionResult
	{
		private IExtractionResult result;

		public void Initialize(IExtractionResult result)
		{
			this.result = result;
		}

		public string Name => result.ExtractionField.Name;

		public string Value
		{
			get => result.Value;
			set
			{
				result.Value = value;
				result.IsValidationFieldRefreshRequired = true;
			}
		}

		internal static IReadOnlyDictionary<string, SCExtractionResult> ByName(IEnumerable<IExtractionResult> results)
		{
			return results.ToDictionary(p => p.ExtractionField.Name, p =>
			{
				var field = new SCExtractionResult();
				field.Initialize(p);
				return field;
			}, StringComparer.InvariantCultureIgnoreCase);
		}
	}

	/// <summary>
	/// A combobox item as a script sees it.
	/// </summary>
	public class SCValidationListItem
	{
		public SCValidationListItem(ValidationListItem item)
		{
			Item = item;
		}

		public object Item { get; }
	}

	/// <summary>
	/// The row picked in a lookup dialog: column name to value.
	/// </summary>
	public class SCLookupResult
	{
		public IDictionary<string, string> Results { get; set; } = new Dictionary<string, string>();
	}

	/// <summary>
	/// A column of a lookup dialog.
	/// </summary>
	public class SCGridHeader
	{
		public SCGridHeader(string bindingName, string label = null)
		{
			BindingName = bindingName;
			Label = label ?? bindingName;
		}

		public string BindingName { get; }
		public string Label { get; }
		public bool IsVisible { get; set; }
		public string SearchValue { get; set; }
	}

	public enum LookupDatabaseTypes
	{
		Csv,
		MsSql,
		MariaDb,
		MySql
	}

	/// <summary>
	/// A lookup dialog.
	/// </summary>
	public abstract class SCLookupDialog
	{
		public string Name { get; protected set; }
		public string DialogTitle { get; set; }
		public List<SCGridHeader> ColumnHeaders { get; set; } = new();

		/// <summary>
		/// The records matching the headers' search values.
		/// </summary>
		public abstract List<Dictionary<string, string>> GetRecords();
	}

	/// <summary>
	/// A lookup dialog over a CSV file or an SQL table. A search value filters its column: "*" is a wildcard, and
	/// without RequireWildCard a value matches where the column contains it.
	/// </summary>
	public class SCLookupDialogExternalDb : SCLookupDialog
	{
		public SCLookupDialogExternalDb(SCProcess batch, string name, SCDocument document)
		{
			Name = name;
		}

		public Dictionary<string, string> InitialValues { get; set; } = new();
		public bool InstantSearch { get; set; }
		public bool RequireWildCard { get; set; }
		public LookupDatabaseTypes DatabaseType { get; set; }
		public string Delimiter { get; set; }
		public string ConnectionString { get; set; }
		public string TableName { get; set; }
		public string TablePrefix { get; set; }

		public override List<Dictionary<string, string>> GetRecords()
		{
			var filters = ColumnHeaders.Where(p => !string.IsNullOrEmpty(p.SearchValue)).ToList();
			return DatabaseType == LookupDatabaseTypes.Csv ? ReadCsv(filters) : ReadSql(filters);
		}

		private List<Dictionary<string, string>> ReadCsv(List<SCGridHeader> filters)
		{
			var lines = File.ReadAllLines(ConnectionString).Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Split(Delimiter)).ToList();
			var patterns = filters.Select(p => (p.BindingName, Pattern: Regex.Escape(p.SearchValue).Replace("\\*", ".*"))).ToList();
			return lines.Skip(1)
				.Select(cells => lines[0].Select((name, i) => (name, value: i < cells.Length ? cells[i] : ""))
					.ToDictionary(p => p.name, p => p.value, StringComparer.InvariantCultureIgnoreCase))
				.Where(record => patterns.All(p => Regex.IsMatch(record.GetValueOrDefault(p.BindingName, ""),
					RequireWildCard ? "^" + p.Pattern + "$" : p.Pattern, RegexOptions.IgnoreCase)))
				.ToList();
		}

		private List<Dictionary<string, string>> ReadSql(List<SCGridHeader> filters)
		{
			bool isMsSql = DatabaseType == LookupDatabaseTypes.MsSql;
			Func<string, string> quote = name => isMsSql ? "[" + name + "]" : "`" + name + "`";
			using DbConnection connection = isMsSql ? new SqlConnection(ConnectionString) : new MySqlConnection(ConnectionString);
			connection.Open();
			using var command = connection.CreateCommand();
			command.CommandText = "SELECT * FROM " + quote(TablePrefix + TableName)
				+ (filters.Any() ? " WHERE " + string.Join(" AND ", filters.Select((p, i) => quote(p.BindingName) + " LIKE @p" + i)) : "");
			for (int i = 0; i < filters.Count; i++)
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = "@p" + i;
				string like = filters[i].SearchValue.Replace("*", "%");
				parameter.Value = RequireWildCard ? like : "%" + like + "%";
				command.Parameters.Add(parameter);
			}
			var records = new List<Dictionary<string, string>>();
			using var reader = command.ExecuteReader();
			while (reader.Read())
			{
				records.Add(Enumerable.Range(0, reader.FieldCount)
					.ToDictionary(reader.GetName, i => Convert.ToString(reader.GetValue(i)), StringComparer.InvariantCultureIgnoreCase));
			}
			return records;
		}
	}
}
