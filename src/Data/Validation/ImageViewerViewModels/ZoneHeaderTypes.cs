/*
 * Header styles for zones; the values 0 to 2 are explicitly fixed.
 */
namespace CyteNix.Data.Validation.ImageViewerViewModels
{
    public enum ZoneHeaderTypes
    {
        DescriptionValue = 0,
        FieldName = 1,
		NoHeader = 2
    }
}
