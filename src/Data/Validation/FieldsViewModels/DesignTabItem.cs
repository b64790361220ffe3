using CEActValidation;
using CEActValidation.Settings;
using System.Collections.Generic;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    /// <summary>
    /// UI view model for <see cref="ValidationFormTab"/>.
    /// </summary>
    public class DesignTabItem
    {
        /// <summary>
        /// Name is copied from the tab once, so later changes to the tab's name do not appear here.
        /// </summary>
        public DesignTabItem(ValidationFormTab tab)
        {
            Name = tab.Name;
        }

        public DesignTabItem(ValidationFormTab tab, IEnumerable<ValidationField> fields)
        {
            Name = tab.Name;
        }

        /// <summary>
        /// Header value before the tab
        /// </summary>
        public virtual string Name { get; set; }
    }
}
