/*
 * Key, value and display strings for one extraction field shown in a dialog.
 */
namespace CyteNix.Data
{
	public class FieldCollInfo
	{
        public string Key { get; set; }

        public string Value { get; set; }

        public string DisplayValue { get; set; }
        public string DescriptionValue { get; set; }


    }
}
