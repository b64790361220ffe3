// Stand-in for MatBlazor (not served by any registry): tab group and tabs (only the active tab renders its content),
// accordion and expansion panels as plain sections.
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace MatBlazor
{
	public class MatTabGroup : ComponentBase
	{
		private readonly List<MatTab> tabs = new();

		[Parameter] public bool HideTabHeader { get; set; }
		[Parameter] public int ActiveIndex { get; set; }
		[Parameter] public EventCallback<int> ActiveIndexChanged { get; set; }
		[Parameter] public RenderFragment ChildContent { get; set; }

		internal bool IsActive(MatTab tab) => tabs.IndexOf(tab) == ActiveIndex;

		internal void AddTab(MatTab tab)
		{
			tabs.Add(tab);
			StateHasChanged();
		}

		internal void RemoveTab(MatTab tab)
		{
			tabs.Remove(tab);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", "mat-tab-group");
			if (!HideTabHeader)
			{
				builder.OpenElement(2, "div");
				builder.AddAttribute(3, "class", "mdc-tab-bar");
				for (int i = 0; i < tabs.Count; i++)
				{
					int index = i;
					builder.OpenElement(4, "button");
					builder.AddAttribute(5, "class", "mdc-tab");
					builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ActiveIndexChanged.InvokeAsync(index)));
					builder.AddContent(7, tabs[i].Label);
					if (i == ActiveIndex)
					{
						builder.AddMarkupContent(8, "<span class=\"mdc-tab-indicator__content--underline\"></span>");
					}
					builder.CloseElement();
				}
				builder.CloseElement();
			}
			builder.OpenComponent<CascadingValue<MatTabGroup>>(9);
			builder.AddComponentParameter(10, "Value", this);
			builder.AddComponentParameter(11, "IsFixed", true);
			builder.AddComponentParameter(12, "ChildContent", ChildContent);
			builder.CloseComponent();
			builder.CloseElement();
		}
	}

	public class MatTab : ComponentBase, IDisposable
	{
		[CascadingParameter] internal MatTabGroup Group { get; set; }
		[Parameter] public string Label { get; set; }
		[Parameter] public RenderFragment ChildContent { get; set; }

		protected override void OnInitialized()
		{
			Group.AddTab(this);
		}

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			if (Group.IsActive(this))
			{
				builder.AddContent(0, ChildContent);
			}
		}

		public void Dispose()
		{
			Group.RemoveTab(this);
		}
	}

	/// <summary>
	/// A plain section with a class, style and content.
	/// </summary>
	public abstract class MatSection : ComponentBase
	{
		[Parameter] public string Style { get; set; }
		[Parameter] public RenderFragment ChildContent { get; set; }

		protected abstract string CssClass { get; }

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenElement(0, "div");
			builder.AddAttribute(1, "class", CssClass);
			builder.AddAttribute(2, "style", Style);
			builder.AddContent(3, ChildContent);
			builder.CloseElement();
		}
	}

	public class MatAccordion : MatSection
	{
		/// <summary>
		/// Multi is ignored in this stub; the sections never collapse.
		/// </summary>
		[Parameter] public bool Multi { get; set; }

		protected override string CssClass => "mat-accordion";
	}

	public class MatExpansionPanel : MatSection
	{
		/// <summary>
		/// Expanded is ignored here: the stub always renders the panel's content, whereas
		/// MatBlazor's expansion panel shows its details only when expanded.
		/// </summary>
		[Parameter] public bool Expanded { get; set; }

		protected override string CssClass => "mat-expansion-panel";
	}

	public class MatExpansionPanelSummary : MatSection
	{
		[Parameter] public string Class { get; set; }

		protected override string CssClass => "mat-expansion-panel-summary " + Class;
	}

	public class MatExpansionPanelHeader : MatSection
	{
		protected override string CssClass => "mat-expansion-panel-header";
	}

	public class MatExpansionPanelDetails : MatSection
	{
		protected override string CssClass => "mat-expansion-panel-details";
	}
}
