// Stand-in for the CEActExtraction engine library (not served by any registry): locators and lookup databases.
using CECommon.Interfaces;
using CEScriptObjects;

namespace CEActExtraction.Settings
{
	/// <summary>
	/// An OMR (checkbox) locator with the values it returns.
	/// </summary>
	public class ZoneLocatorOmrField
	{
		public string ReturnValueTrue { get; set; }
		public string ReturnValueFalse { get; set; }
	}
}

namespace CEActExtraction.Settings.ExtractionTypes
{
	/// <summary>
	/// A zone locator that can learn from validated zones.
	/// </summary>
	public class ZoneLocator : ILocator, ITrainable
	{
		public bool TrainingActivated { get; set; }
	}

	/// <summary>
	/// A locator made of other locators.
	/// </summary>
	public class ComboLocator : ILocator
	{
		public List<ComboItem> ComboItems { get; set; } = new();
	}

	/// <summary>
	/// An item of a combo locator.
	/// </summary>
	public class ComboItem
	{
		public ILocator Locator { get; set; }
	}
}

namespace CEActExtraction.DbTypes
{
	/// <summary>
	/// A lookup database.
	/// </summary>
	public abstract class DatabaseBase
	{
		public string Name { get; set; }
		public string ConnectionString { get; set; }
		public string RecordIdColumn { get; set; }
		public string DatabaseType { get; set; }

		/// <summary>
		/// Points a lookup dialog at this database; relative file paths are taken from the project folder.
		/// </summary>
		internal abstract void Configure(SCLookupDialogExternalDb dialog, string projectFolder);
	}

	/// <summary>
	/// A CSV file with a header row.
	/// </summary>
	public class LocalDatabase : DatabaseBase
	{
		public string Delimiter { get; set; } = ";";

		internal override void Configure(SCLookupDialogExternalDb dialog, string projectFolder)
		{
			dialog.DatabaseType = LookupDatabaseTypes.Csv;
			dialog.Delimiter = Delimiter;
			dialog.ConnectionString = Path.Combine(projectFolder, ConnectionString);
		}
	}

	public enum RelationalDbTypes
	{
		MsSql,
		MariaDb,
		MySql
	}

	/// <summary>
	/// A table of an SQL server.
	/// </summary>
	public class RelationalDatabase : DatabaseBase
	{
		public string Table { get; set; }
		public string Prefix { get; set; }
		public RelationalDbTypes DbType { get; set; }

		internal override void Configure(SCLookupDialogExternalDb dialog, string projectFolder)
		{
			dialog.DatabaseType = Enum.Parse<LookupDatabaseTypes>(DbType.ToString());
			dialog.ConnectionString = ConnectionString;
			dialog.TableName = Table;
			dialog.TablePrefix = Prefix;
		}
	}
}
