using CEActExtraction.Settings;
using CEActValidation.Settings;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldCheckboxViewModel : FieldBaseViewModel
    {
        /// <summary>
        /// Creates a new instance of the FieldCheckboxViewModel class
        /// </summary>
        /// <param name="field">The field for which the view model will be created</param>
        /// <param name="parent">The parent view model which holds all fields</param>
        public FieldCheckboxViewModel(ValidationField field, BaseFieldsViewModel parent) : base(field, parent)
        {
        }

        /// <summary>
        /// Gets the field value in boolean form
        /// </summary>
        public bool BoolValue
        {
            get
            {
                if (this.Field.ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField omrLocator)
                {
                    // Only an exact, case-sensitive match with ReturnValueTrue counts as checked,
                    // so an unrecognized value reads as unchecked, just like ReturnValueFalse.
                    return this.Field.ExtractionResult.Value.Equals(omrLocator.ReturnValueTrue);
                }
                else if (string.IsNullOrWhiteSpace(this.Value) || this.Value.Equals("0") || this.Value.Equals("false", System.StringComparison.InvariantCultureIgnoreCase) || Value.Equals("f", System.StringComparison.InvariantCultureIgnoreCase) || Value.Equals("N", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return false;
                }
                else
                {
                    // Any other non-empty text, such as "no" or "off", counts as checked.
                    return true;
                }
            }
            set
            {
                if (this.Field.ExtractionResult.ExtractionField.LocatorField is ZoneLocatorOmrField omrLocator)
                {
                    // OMR fields store the locator's own true and false values.
                    this.Field.ExtractionResult.Value = value == true ? omrLocator.ReturnValueTrue : omrLocator.ReturnValueFalse;
                }
                else
                {
                    // Writes "True" or "False", which the non-OMR getter reads back as true and
                    // false.
                    this.Field.ExtractionResult.Value = value.ToString();
                }
            }
        }
    }
}
