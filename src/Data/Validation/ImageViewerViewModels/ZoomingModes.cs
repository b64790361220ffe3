/*
 * Zoom behaviours for the image viewer, including fitting the whole page or its width.
 */
namespace CyteNix.Data.Validation.ImageViewerViewModels
{
	public enum ZoomingModes
	{
		None,
		AutoZoom,
		KeepZoom,
		PageWhole,
		PageWidth
	}
}
