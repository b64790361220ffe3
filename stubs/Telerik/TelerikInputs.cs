// Stand-in for Telerik UI for Blazor (not served by any registry): list view, text box and combobox, rendered as
// plain HTML.
using System.Linq.Expressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Telerik.Blazor.Components
{
	/// <summary>
	/// Renders every item through the template (the callers do not page it).
	/// </summary>
	public class TelerikListView<TItem> : ComponentBase
	{
		[Parameter] public IEnumerable<TItem> Data { get; set; }
		[Parameter] public string Class { get; set; }
		[Parameter] public string Width { get; set; }
		[Parameter] public string Height { get; set; }
		/// <summary>
		/// Pageable, PageSize and Page are ignored in this stub, and every item renders. Telerik's
		/// list view shows one page of PageSize items when Pageable is set.
		/// </summary>
		[Parameter] public bool Pageable { get; set; }
		[Parameter] public int PageSize { get; set; }
		[Parameter] public int Page { get; set; }
		[Parameter] public EventCallback<int> PageChanged { get; set; }
		[Parameter] public RenderFragment<TItem> Template { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "k-listview " + Class);
			builder.AddAttribute(2, "style", $"width: {Width}; height: {Height};");
			builder.OpenElement(3, "div");
			builder.AddAttribute(4, "class", "k-listview-content");
			foreach (var item in Data ?? Enumerable.Empty<TItem>())
			{
				builder.AddContent(5, Template(item));
			}
			builder.CloseElement();
			builder.CloseElement();
		}
	}

	/// <summary>
	/// A text input: ValueChanged on every keystroke, OnChange when the edit ends.
	/// </summary>
	public class TelerikTextBox : ComponentBase
	{
		[Parameter] public string Value { get; set; }
		[Parameter] public EventCallback<string> ValueChanged { get; set; }
		[Parameter] public Expression<Func<string>> ValueExpression { get; set; }
		[Parameter] public EventCallback<object> OnChange { get; set; }
		[Parameter] public string Placeholder { get; set; }
		[Parameter] public string Class { get; set; }
		[Parameter] public string Width { get; set; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "input");
			builder.AddAttribute(1, "class", "k-textbox " + Class);
			builder.AddAttribute(2, "style", Width == null ? null : "width: " + Width);
			builder.AddAttribute(3, "placeholder", Placeholder);
			builder.AddAttribute(4, "value", Value);
			builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValueChanged.InvokeAsync(e.Value?.ToString())));
			builder.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => OnChange.InvokeAsync(e.Value)));
			builder.CloseElement();
		}
	}

	/// <summary>
	/// A text input with a drop-down list of the items; typing filters the list, a click picks an item.
	/// </summary>
	public class TelerikComboBox<TItem, TValue> : ComponentBase
	{
		private bool isOpen;
		private string filter;

		[Parameter] public string Id { get; set; }
		[Parameter] public IEnumerable<TItem> Data { get; set; }
		[Parameter] public string Width { get; set; }
		[Parameter] public string TextField { get; set; }
		[Parameter] public string ValueField { get; set; }
		[Parameter] public bool Enabled { get; set; } = true;
		/// <summary>
		/// AllowCustom is ignored in this stub: typed text only filters the list and never becomes
		/// the value. Telerik's combobox with AllowCustom takes typed text as a custom value.
		/// </summary>
		[Parameter] public bool AllowCustom { get; set; }
		[Parameter] public bool Filterable { get; set; }
		[Parameter] public StringFilterOperator FilterOperator { get; set; }
		[Parameter] public TValue Value { get; set; }
		[Parameter] public EventCallback<TValue> ValueChanged { get; set; }
		[Parameter] public Expression<Func<TValue>> ValueExpression { get; set; }

		/// <summary>
		/// Opens the drop-down list.
		/// </summary>
		public void Open()
		{
			isOpen = true;
			filter = null;
			StateHasChanged();
		}

		private string Text(TItem item) => ItemReader.Read(item, TextField)?.ToString() ?? "";

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			var items = (Data ?? Enumerable.Empty<TItem>()).ToList();
			var selected = items.FirstOrDefault(p => Equals(ItemReader.Read(p, ValueField), Value));
			builder.OpenElement(0, "span");
			builder.AddAttribute(1, "class", "k-combobox");
			builder.AddAttribute(2, "style", "width: " + Width);
			builder.OpenElement(3, "input");
			builder.AddAttribute(4, "id", Id);
			builder.AddAttribute(5, "disabled", !Enabled);
			builder.AddAttribute(6, "value", filter ?? (selected == null ? Value?.ToString() : Text(selected)));
			builder.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { filter = e.Value?.ToString(); isOpen = true; }));
			builder.CloseElement();
			if (isOpen)
			{
				builder.OpenElement(8, "ul");
				builder.AddAttribute(9, "class", "k-list");
				foreach (var item in items.Where(p => !Filterable || string.IsNullOrEmpty(filter)
					|| (FilterOperator == StringFilterOperator.Contains ? Text(p).Contains(filter, StringComparison.InvariantCultureIgnoreCase)
						: Text(p).StartsWith(filter, StringComparison.InvariantCultureIgnoreCase))))
				{
					builder.OpenElement(10, "li");
					builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
					{
						isOpen = false;
						filter = null;
						return ValueChanged.InvokeAsync((TValue)ItemReader.Read(item, ValueField));
					}));
					builder.AddEventStopPropagationAttribute(12, "onclick", true);
					builder.AddContent(13, Text(item));
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			builder.CloseElement();
		}
	}
}
