/*
 * Renders a labelled, filterable Telerik combo box for a combobox field, with the field's error
 * text below it. The selected display text is two-way bound to Field.SelectedDisplayValue. When
 * focus enters the container, this field becomes the parent's selected field, and Enter then marks
 * that selected field modified and validates it against FieldsVm.DocProcess. Clicking the wrapper
 * opens the dropdown through the captured component reference.
 */
using System;
using System.Linq.Expressions;
using CECommon.Structures;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data;
using CyteNix.Data.Validation.FieldsViewModels;
using Telerik.Blazor;
using Telerik.Blazor.Components;

namespace CyteNix.Pages.Validation.Components
{
    public class ValidationCombobox : ComponentBase
    {
        [Parameter]
        public FieldComboboxViewModel Field { get; set; }
        [Parameter]
        public BaseFieldsViewModel FieldsVm { get; set; }
        [Parameter]
        public string TextAlignment { get; set; }
        [Parameter]
        public string Label { get; set; }
        [Parameter]
        public string Class { get; set; }
        [Parameter]
        public bool AddMargins { get; set; } = false;

        /// <summary>
        /// Captured during rendering, so it is null until the combo box has rendered once.
        /// </summary>
        TelerikComboBox<ValidationListItem, string> ComboBoxRef { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "fieldcontainer " + (AddMargins ? "fieldcontainermargins" : ""));
            // The handlers sit on the container div, so focus and key events from the inner combo
            // box bubble up to them.
            builder.AddAttribute(2, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, e => { FocusIn(e); }));
            builder.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, e => { KeyDown(e); }));

            // A blank or whitespace-only label renders no label element.
            if (!string.IsNullOrWhiteSpace(Label))
            {
                builder.OpenElement(4, "label");
                builder.AddAttribute(5, "for", Field.Name);
                builder.AddAttribute(6, "class", "fieldlabel");
                builder.AddContent(7, Label);
                builder.CloseElement();
            }

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", Field.Class + " " + Class);
            // A click anywhere in the wrapper div opens the list through OpenDropdown.
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create(this, OpenDropdown));
            builder.OpenComponent<TelerikComboBox<ValidationListItem, string>>(11);
            builder.AddAttribute(12, "Id", Field.Name);
            builder.AddAttribute(13, "Data", Field.Items);
            builder.AddAttribute(14, "Width", "100%");
            builder.AddAttribute(15, "TextField", "DisplayValue");
            // Text and value both use DisplayValue, so the bound value is the item's display text.
            // Because AllowCustom is false, the value can only be one of the listed items.
            builder.AddAttribute(16, "ValueField", "DisplayValue");
            builder.AddAttribute(17, "Enabled", !Field.IsReadOnly);
            builder.AddAttribute(18, "AllowCustom", false);
            builder.AddAttribute(19, "Filterable", true);
            // Typing narrows the list to items whose text contains the typed string anywhere, e.g.
            // "ab" keeps "Cable".
            builder.AddAttribute(20, "FilterOperator", StringFilterOperator.Contains);
            builder.AddAttribute(21, "Value", Field.SelectedDisplayValue);
            builder.AddAttribute(22, "ValueChanged", EventCallback.Factory.Create<string>(this, (string value) => { Field.SelectedDisplayValue = value; }));
            builder.AddAttribute(23, "ValueExpression", (Expression<Func<string>>)(() => Field.SelectedDisplayValue));
            builder.AddComponentReferenceCapture(24, comboBox => { ComboBoxRef = (TelerikComboBox<ValidationListItem, string>)comboBox; });
            builder.CloseComponent();
            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "errtext");
            builder.AddContent(28, Field.ErrDescription);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void OpenDropdown()
        {
            // Read-only fields never open, and the null check skips the call while no reference
            // has been captured.
            if (!Field.IsReadOnly && ComboBoxRef != null)
            {
                ComboBoxRef.Open();
            }
        }

        private void FocusIn(FocusEventArgs args)
        {
            if (!Field.IsReadOnly)
            {
                // The Enter handler relies on this step, because it validates
                // FieldsVm.SelectedField rather than Field.
                Field.Parent.SelectedField = Field;
                StateHasChanged();
            }
        }

        private void KeyDown(KeyboardEventArgs args)
        {
            if (!Field.IsReadOnly && args.Key == "Enter")
            {
                // Acts on the selected field, which FocusIn set to this field when focus entered
                // it.
                FieldsVm.SelectedField.IsModified = true;
                FieldsVm.SelectedField?.ValidateField(FieldsVm.DocProcess, true);
            }
        }
    }
}
