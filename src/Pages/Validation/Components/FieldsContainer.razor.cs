/*
 * Blazor component that takes a fields view model from its parent and lets other code ask it to
 * re-render.
 */
using CECommon.Structures;
using CEActValidation;
using CEActValidation.Settings.ValidationRules;
using Microsoft.AspNetCore.Components;
using CyteNix.Data.Validation.FieldsViewModels;
using CyteNix.Pages.Validation;
using System;
using System.Threading.Tasks;

namespace CyteNix.Pages.Validation.Components
{
    public partial class FieldsContainer : ComponentBase
    {
        [Parameter]
        public FieldsViewModel FieldsViewModel { get; set; }

        protected override void OnInitialized()
        {
            
        }

        public async Task<bool> NotifyStateHasChanged()
        {
            // InvokeAsync runs StateHasChanged on the renderer's dispatcher, so callers on other
            // threads can trigger a re-render.
            await InvokeAsync(() => StateHasChanged());
            return true;
        }
    }
}
