/*
 * Draws the current page image and its field zones from an ImageViewerViewModel as pixel-sized
 * markup. An outer imageview div holds an imagecanvas div sized to the image. Inside it are the
 * img and one coloured, labelled div per zone, placed in the same pixel coordinates. The canvas
 * carries data-width, so client script can scale the canvas, image and zones together as one.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using CyteNix.Data.Validation.ImageViewerViewModels;

namespace CyteNix.Pages.Validation.Components
{
    /// <summary>
    /// The page image with the field zones, in one element that the page script scales for zooming.
    /// </summary>
    public class ImageView : ComponentBase
    {
        [Parameter]
        public ImageViewerViewModel ViewModel { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "id", "imageview");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "id", "imagecanvas");
            builder.AddAttribute(4, "data-width", ViewModel.ImageWidth);
            builder.AddAttribute(5, "style", $"width: {ViewModel.ImageWidth}px; height: {ViewModel.ImageHeight}px;");
            // When the image string is null no img is rendered, but the canvas keeps its size and
            // the zones are still drawn.
            if (ViewModel.CurrentImageBase64 != null)
            {
                builder.OpenElement(6, "img");
                builder.AddAttribute(7, "src", ViewModel.CurrentImageBase64);
                builder.AddAttribute(8, "draggable", "false");
                builder.CloseElement();
            }
            foreach (var zone in ViewModel.Zones)
            {
                builder.OpenElement(9, "div");
                builder.AddAttribute(10, "class", "zone zone-" + zone.Color);
                // InvariantCulture always writes a dot for fractional coordinates, e.g. 12.5px. A
                // culture with a decimal comma would write 12,5px, which CSS rejects.
                builder.AddAttribute(11, "style", string.Format(CultureInfo.InvariantCulture, "left: {0}px; top: {1}px; width: {2}px; height: {3}px;", zone.X, zone.Y, zone.Width, zone.Height));
                builder.OpenElement(12, "span");
                builder.AddContent(13, zone.Header);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
    }
}
