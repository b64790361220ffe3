/*
 * Actions the page can queue to run after it renders, such as focusing or scrolling into view.
 */
namespace CyteNix.Pages
{
	public enum AfterRenderActions
	{
		None,
		FocusSelectedField,
		ResizeCanvas,
		ActiveDocIntoView,
		ActiveSearchResultIntoView,
		ActiveZoneIntoView,
		RefreshLookup
    }
}
