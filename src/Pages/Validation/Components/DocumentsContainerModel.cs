using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using CyteNix.Data;

namespace CyteNix.Pages.Validation.Components
{
    /// <summary>
    /// Base of the documents panel.
    /// </summary>
    public class DocumentsContainerModel : ComponentBase
    {
        [Parameter]
        public BaseBatchViewModel ViewModel { get; set; }

        /// <summary>
        /// Enter in the search box searches the documents.
        /// </summary>
        protected void SearchKeyDown(KeyboardEventArgs args)
        {
            // Compares Key, not Code, so the numpad Enter key, whose Key is also "Enter", searches
            // too. Other keys do nothing.
            if (args.Key == "Enter")
            {
                ViewModel.SearchDocument();
            }
        }
    }
}
