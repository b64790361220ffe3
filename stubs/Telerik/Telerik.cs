// Stand-in for Telerik UI for Blazor (not served by any registry): the enums and event arguments the program uses.
using System.Collections;
using System.Text.RegularExpressions;

namespace Telerik.Blazor
{
	public enum GridEditMode
	{
		None,
		Incell
	}

	public enum GridSelectionMode
	{
		None,
		Single
	}

	public enum GridFilterMode
	{
		None,
		FilterRow
	}

	public enum StringFilterOperator
	{
		StartsWith,
		Contains
	}
}

namespace Telerik.Blazor.Components
{
	/// <summary>
	/// An edit of a grid cell.
	/// </summary>
	public class GridCommandEventArgs
	{
		public object Item { get; set; }
		public string Field { get; set; }
		public object Value { get; set; }
	}

	public class GridRowClickEventArgs
	{
		public object Item { get; set; }
	}

	public class FilterCellTemplateContext
	{
	}

	/// <summary>
	/// Reads a field of an item by its path, such as "Fields[0].Value"; a dictionary item is read by key.
	/// </summary>
	internal static class ItemReader
	{
		internal static object Read(object item, string path)
		{
			if (item is IDictionary<string, string> values)
			{
				return values.TryGetValue(path, out var value) ? value : null;
			}
			foreach (var part in path.Split('.'))
			{
				var match = Regex.Match(part, @"^(\w+)(?:\[(\d+)\])?$");
				item = item?.GetType().GetProperty(match.Groups[1].Value)?.GetValue(item);
				if (match.Groups[2].Success)
				{
					item = ((IList)item)[int.Parse(match.Groups[2].Value)];
				}
			}
			return item;
		}
	}
}
