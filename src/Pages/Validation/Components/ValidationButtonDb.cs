/*
 * Renders a lookup button with the same markup and icon choice as the plain validation button. A
 * click passes the whole lookup button definition to Parent.ExecuteLookup instead of just its
 * name.
 */
using CEActValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data;

namespace CyteNix.Pages.Validation.Components
{
    public class ValidationButtonDb : ComponentBase
    {
        [Parameter]
        public ValidationFormLookupButton Btn { get; set; }
        [Parameter]
        public BaseFieldsViewModel Parent { get; set; }
        [Parameter]
        public string Class { get; set; }
        [Parameter]
        public bool AddMargins { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fields-btn-cont " + (AddMargins ? "fieldcontainermargins" : ""));
            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "class", "btn btnsecondary iconbuttonfields");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
            // Icon is lower-cased before matching, so case does not matter. It must not be null,
            // and a name outside the five cases renders only the caption.
            switch (Btn.Icon.ToLower())
            {
                case "cancel":
                    builder.AddMarkupContent(5, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-cancel\"></use></svg>");
                    break;
                case "search":
                    builder.AddMarkupContent(6, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-search\"></use></svg>");
                    break;
                case "delete":
                    builder.AddMarkupContent(7, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-delete\"></use></svg>");
                    break;
                case "execute":
                    builder.AddMarkupContent(8, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-execute\"></use></svg>");
                    break;
                case "question":
                    builder.AddMarkupContent(9, "<svg class=\"icon\"><use xlink:href=\"#icon-btn-question\"></use></svg>");
                    break;
            }

            builder.OpenElement(10, "span");
            builder.AddContent(11, Btn.Text);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        /// <summary>
        /// The full ValidationFormLookupButton object is passed, not only its name as
        /// ValidationButton does.
        /// </summary>
        private void Click(MouseEventArgs e)
        {
            Parent.ExecuteLookup(Btn);
        }
    }
}
