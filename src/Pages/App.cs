/*
 * Renders the whole HTML page by hand: a fixed head with the stylesheet, then a body that holds
 * the ValidationBatch page, followed by the Blazor script and the page's own validation script.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace CyteNix.Pages
{
    /// <summary>
    /// The HTML document around the validation page.
    /// </summary>
    public class App : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<!DOCTYPE html>");
            builder.OpenElement(1, "html");
            builder.AddMarkupContent(2, "<head><meta charset=\"utf-8\" /><base href=\"/\" /><title>CyteNix Validation Preview</title><link rel=\"stylesheet\" href=\"css/site.css\" /></head>");
            builder.OpenElement(3, "body");
            builder.OpenComponent<ValidationBatch>(4);
            // With prerendering off, the page is rendered only once the interactive server circuit
            // connects, not also as static HTML first.
            builder.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "<script src=\"_framework/blazor.web.js\"></script><script src=\"js/validation.js\"></script>");
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
