/*
 * Plain single-value field view model; all behaviour comes from FieldBaseViewModel, given the
 * field and its parent.
 */
using CEActValidation.Settings;
using CECommon.Structures;

namespace CyteNix.Data.Validation.FieldsViewModels
{
	public class FieldTextboxViewModel : FieldBaseViewModel
	{
        public FieldTextboxViewModel(ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
        {
		}
	}
}
