/*
 * Renders a text input for a textbox field, with an optional label, an optional training button
 * and the field's error text. The border comes from the field's state through Style, and the value
 * is written back to Field.Value on the input's change event. Focusing an editable input makes it
 * the parent's selected field and re-renders the fields region. Enter then marks that selected
 * field modified and validates it, while Escape hides the lookup dialog.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;

namespace CyteNix.Pages.Validation.Components
{
    public class ValidationTextBox : ComponentBase
    {
        string Id => Field.Name;

        [Parameter]
        public FieldTextboxViewModel Field { get; set; }
        [Parameter]
        public BaseFieldsViewModel FieldsVm { get; set; }
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public string TextAlignment { get; set; }
        [Parameter]
        public string Class { get; set; }
        [Parameter]
        public bool AddMargins { get; set; }

        #nullable disable

        [Inject]
        private IJSRuntime JSRuntime { get; set; }

        /// <summary>
        /// Checks run in order and the first match wins: read-only gets alignment only, then
        /// selection gets a blue border, then modified or invalid gets red, otherwise green. A
        /// selected field that is also invalid still shows blue.
        /// </summary>
        public string Style
        {
            get
            {
                if (Field.IsReadOnly)
                {
                    return $"text-align: {TextAlignment};";
                }

                if (Field.IsSelection)
                {
                    return $"text-align: {TextAlignment}; border: 1px solid #5A8DEE; margin-right: 8px;";
                }

                if (Field.IsModified || !Field.IsValid)
                {
                    return $"text-align: {TextAlignment}; margin-right: 8px; border: 1px solid Red;";
                }

                return $"text-align: {TextAlignment}; margin-right: 8px; border: 1px solid Green;";
            }
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fieldcontainer " + (AddMargins ? "fieldcontainermargins" : ""));

            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(2, "label");
                builder.AddAttribute(3, "for", Field.Name);
                builder.AddAttribute(4, "class", "fieldlabel");
                builder.AddContent(5, Label);
                builder.CloseElement();
            }

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "style", "display: flex;");
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "type", "text");
            builder.AddAttribute(10, "class", "field-textbox " + Class);
            builder.AddAttribute(11, "autocomplete", "off");
            builder.AddAttribute(12, "spellcheck", "false");
            // Given a bool, Blazor writes the readonly attribute only when it is true and leaves
            // it out when false.
            builder.AddAttribute(13, "readonly", Field.IsReadOnly);
            builder.AddAttribute(14, "id", Field.Name);
            builder.AddAttribute(15, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, e => { FocusIn(e); }));
            builder.AddAttribute(16, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => { KeyUp(e); }));
            builder.AddAttribute(17, "style", Style);
            builder.AddAttribute(18, "value", BindConverter.FormatValue(Field.Value));
            // Uses the change event, not input, so Field.Value updates when the user commits the
            // edit, such as by leaving the box, not on every keystroke.
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => { Field.Value = value; }, Field.Value));
            // Marks value as the attribute the onchange binder updates, so diffing does not
            // overwrite the text being typed with a stale value.
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            // The training button renders only for trainable fields, and its color and tooltip
            // come from the field.
            if (Field.IsTrainable)
            {
                builder.OpenElement(20, "button");
                builder.AddAttribute(21, "class", "iconbutton");
                builder.AddAttribute(22, "style", "color: " + Field.TrainingIndicatorColor);
                builder.AddAttribute(23, "title", Field.TrainingIndicatorToolTip);
                builder.AddAttribute(24, "onclick", EventCallback.Factory.Create(this, () => { Field.UpdateTrainingIndicator(); }));
                builder.AddMarkupContent(25, "<svg class=\"icon\"><use xlink:href=\"#icon-train\"></use></svg>");
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "errtext");
            builder.AddContent(29, Field.ErrDescription);
            builder.CloseElement();

            builder.CloseElement();
        }

        private async void FocusIn(FocusEventArgs args)
        {
            if (!Field.IsReadOnly)
            {
                // KeyUp relies on this step, because Enter acts on FieldsVm.SelectedField rather
                // than on Field.
                Field.Parent.SelectedField = Field;
                // Requests a re-render of the fields region only, so the new selection's style is
                // redrawn.
                Field.Parent.BaseParent.StateHasChanged(ViewRegions.Fields);
            }
        }

        private void KeyUp(KeyboardEventArgs args)
        {
            if (!Field.IsReadOnly)
            {
                if (args.Key == "Enter")
                {
                    //This change the field style, value is the same but it validates the field to update footer indicators
                    FieldsVm.SelectedField.IsModified = true;
                    FieldsVm.SelectedField?.ValidateField(FieldsVm.DocProcess, true);
                }
                else if (args.Key == "Escape")
                {
                    //Hides the Lookup Dialog and sets flag on baseparent and triggers a re-render
                    FieldsVm.BaseParent.IsLookupVisible = false;
                    FieldsVm.BaseParent.StateHasChanged(ViewRegions.LookupDialog);
                }
            }
        }
    }
}
