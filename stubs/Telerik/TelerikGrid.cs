// Stand-in for Telerik UI for Blazor (not served by any registry): the grid and its columns, rendered as a plain
// HTML table; in-cell edit mode shows an input per cell.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
	/// <summary>
	/// The part of a grid its columns register with.
	/// </summary>
	public abstract class GridBase : ComponentBase
	{
		internal List<GridColumn> Columns { get; } = new();

		internal void AddColumn(GridColumn column)
		{
			Columns.Add(column);
			StateHasChanged();
		}

		internal void RemoveColumn(GridColumn column)
		{
			Columns.Remove(column);
		}
	}

	public class TelerikGrid<TItem> : GridBase
	{
		[Parameter] public IEnumerable<TItem> Data { get; set; }
		[Parameter] public GridEditMode EditMode { get; set; }
		[Parameter] public bool Groupable { get; set; }
		[Parameter] public string Height { get; set; }
		[Parameter] public EventCallback<GridCommandEventArgs> OnUpdate { get; set; }
		/// <summary>
		/// This stub never raises OnDelete, since it renders no delete command. Telerik raises it
		/// from a grid delete command.
		/// </summary>
		[Parameter] public EventCallback<GridCommandEventArgs> OnDelete { get; set; }
		/// <summary>
		/// Sortable, Pageable, Groupable, Resizable and SelectionMode are ignored here: every row
		/// is shown in data order. Telerik's grid sorts, pages, groups, resizes or selects when
		/// these are set.
		/// </summary>
		[Parameter] public bool Sortable { get; set; }
		[Parameter] public RenderFragment GridColumns { get; set; }
		[Parameter] public GridSelectionMode SelectionMode { get; set; }
		[Parameter] public bool Resizable { get; set; }
		[Parameter] public bool Pageable { get; set; }
		[Parameter] public EventCallback<GridRowClickEventArgs> OnRowClick { get; set; }
		[Parameter] public GridFilterMode FilterMode { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "k-grid");
			builder.AddAttribute(2, "style", "height: " + Height);
			builder.OpenComponent<CascadingValue<GridBase>>(3);
			builder.AddComponentParameter(4, "Value", this);
			builder.AddComponentParameter(5, "IsFixed", true);
			builder.AddComponentParameter(6, "ChildContent", GridColumns);
			builder.CloseComponent();
			builder.OpenComponent<GridTable<TItem>>(7);
			builder.AddComponentParameter(8, "Grid", this);
			builder.CloseComponent();
			builder.CloseElement();
		}
	}

	/// <summary>
	/// The table of a grid; rendered after the grid's columns, so that it shows the columns as they are now.
	/// </summary>
	internal class GridTable<TItem> : ComponentBase
	{
		[Parameter] public TelerikGrid<TItem> Grid { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "table");
			builder.OpenElement(1, "thead");
			builder.OpenElement(2, "tr");
			foreach (var column in Grid.Columns)
			{
				builder.OpenElement(10, "th");
				builder.AddContent(11, column.Title);
				builder.CloseElement();
			}
			builder.CloseElement();
			if (Grid.FilterMode == GridFilterMode.FilterRow)
			{
				builder.OpenElement(12, "tr");
				builder.AddAttribute(13, "class", "k-filter-row");
				foreach (var column in Grid.Columns)
				{
					builder.OpenElement(14, "td");
					// Only a column's FilterCellTemplate fills the filter row, and a column
					// without one gets an empty cell. Telerik renders a built-in filter editor
					// there.
					builder.AddContent(15, column.FilterCellTemplate?.Invoke(new FilterCellTemplateContext()));
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.OpenElement(16, "tbody");
			int index = 0;
			foreach (var item in Grid.Data ?? Enumerable.Empty<TItem>())
			{
				builder.OpenElement(17, "tr");
				builder.AddAttribute(18, "class", index++ % 2 == 1 ? "k-alt" : "");
				builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Grid.OnRowClick.InvokeAsync(new GridRowClickEventArgs { Item = item })));
				foreach (var column in Grid.Columns)
				{
					string value = ItemReader.Read(item, column.Field)?.ToString();
					builder.OpenElement(20, "td");
					if (Grid.EditMode == GridEditMode.Incell)
					{
						builder.OpenElement(21, "input");
						builder.AddAttribute(22, "value", value);
						builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
							Grid.OnUpdate.InvokeAsync(new GridCommandEventArgs { Item = item, Field = column.Field, Value = e.Value })));
						builder.CloseElement();
					}
					else
					{
						builder.AddContent(24, value);
					}
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
		}
	}

	/// <summary>
	/// A column of the grid around it.
	/// </summary>
	public class GridColumn : ComponentBase, IDisposable
	{
		[CascadingParameter] internal GridBase Grid { get; set; }
		[Parameter] public string Title { get; set; }
		[Parameter] public string Field { get; set; }
		[Parameter] public RenderFragment<FilterCellTemplateContext> FilterCellTemplate { get; set; }

		protected override void OnInitialized()
		{
			Grid.AddColumn(this);
		}

		public void Dispose()
		{
			Grid.RemoveColumn(this);
		}
	}
}
