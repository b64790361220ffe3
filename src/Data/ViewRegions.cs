/*
 * Names the parts of the view that can be addressed on their own, including scroll-into-view
 * targets, plus All.
 */
namespace CyteNix.Data
{
    public enum ViewRegions
    {
        All,
        Fields,
        LookupDialog,
        Zones,
        Image,
        Actions,
        ActiveDocIntoView,
        ActiveSearchResultIntoView,
        ActiveZoneIntoView,
        ImageOverlay,
        Documents,
        Dialogs,
        ZoomToSelectedField
    }
}
