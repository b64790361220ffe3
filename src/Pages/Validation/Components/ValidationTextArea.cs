/*
 * Holds the parameters and event handlers for a text-area field.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Pages.Validation.Components
{
    public class ValidationTextArea : ComponentBase
    {
        #nullable disable
        [Parameter]
        public FieldComboboxViewModel Field { get; set; }
        [Parameter]
        public string TextAlignment { get; set; }
        [Parameter]
        public string Label { get; set; }

        /// <summary>
        /// Only Enter triggers validation, which runs against the parent's DocProcess; other keys
        /// are ignored.
        /// </summary>
        private void KeyWasPressed(KeyboardEventArgs args)
        {
            if (args.Key == "Enter")
            {
                Field.ValidateField(Field.Parent.DocProcess, true);
            }
        }

        private void OnChanged(ChangeEventArgs args)
        {
        }

        private void FocusIn(FocusEventArgs args)
        {
        }
    }
}
