/*
 * Lists the image viewer's mouse interaction modes, from panning and zooming to several kinds of
 * selection.
 */
namespace CyteNix.Data.Validation.ImageViewerViewModels
{
	public enum MouseHandlingMode
	{
		None,
		DraggingRectangles,
		ZoneSelection,
		Panning,
		Zooming,
		TextSelection,
		FixedSelection,
		MultiSelection,
		ZoomSelection
	}
}
