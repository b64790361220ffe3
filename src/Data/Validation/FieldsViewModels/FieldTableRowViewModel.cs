/*
 * Holds one row of a validation table: one cell view model per table field, in column order, plus
 * a link back to the owning table.
 */
using System.Collections.Generic;
using System.Linq;
using CEActValidation.Settings;
using CECommon.Structures;

namespace CyteNix.Data.Validation.FieldsViewModels
{
    public class FieldTableRowViewModel
    {
		public FieldTableRowViewModel()
		{
        }

        public FieldTableRowViewModel(ValidationField field, FieldTableViewModel table)
        {
			this.ParentTable = table;

        }

		public FieldTableViewModel ParentTable { get; set; }

		private List<FieldTableFieldViewModel> fields;
		/// <summary>
		/// Created empty on first read; cells are added by the owning table.
		/// </summary>
		public List<FieldTableFieldViewModel> Fields
		{
			get
            {
                if(fields == null)
                {
					fields = new List<FieldTableFieldViewModel>();
                }
                return fields;
            }
		}

        /// <summary>
        /// First cell that still needs attention: invalid or edited, and neither forced nor
        /// read-only; null when no cell qualifies.
        /// </summary>
        public FieldTableFieldViewModel FirstInvalidField
        {
            get { return Fields.FirstOrDefault(p => (!p.IsValid || p.IsModified) && !p.IsForced && !p.IsReadOnly); }
        }
    }
}
