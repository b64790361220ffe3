/*
 * Wraps one cell of a validation table: a field paired with one Alternative, which holds that
 * field's value for a single row. Value, error text, validity and modified state all read and
 * write through the Alternative, so edits land directly in the field's extraction result. The base
 * view model receives the fields view model that owns the table, reached through the row's
 * ParentTable, so the row must already have its table set.
 */
using CECommon.Structures;
using CEActValidation.Settings;
using CyteNix.Data;

namespace CyteNix.Data.Validation.FieldsViewModels
{
	public class FieldTableFieldViewModel : FieldBaseViewModel
	{
		public FieldTableFieldViewModel(ValidationField field, Alternative alt, FieldTableRowViewModel parent) : base(field, parent.ParentTable.Parent) 
        {
			this.Alternative = alt;
			this.ParentRow = parent;
		}

		public FieldTableRowViewModel ParentRow { get; set; }
        public Alternative Alternative { get; set; }


		public override string Value 
        {
            get => this.Alternative.Value;
            set
            {                               
                this.Alternative.Value = value;
				// Any assignment counts as an edit, even one that leaves the value unchanged.
				this.IsModified = true;
			}
        }

        /// <summary>
        /// Stores a value picked from the image as a one-word OCR line at the given page and
        /// rectangle, and sets its confidence to 100; when Field is null, nothing changes.
        /// </summary>
        public override void UpdateFieldValue(string value, double x1, double y1, double width, double height, int pageIndex, int mediaIndex)
        {
            if (Field != null)
            {
                this.IsModified = true;
                OcrLine line = new OcrLine();
                OcrWord word = new OcrWord() { Height = height, Left = x1, Top = y1, Text = value, Width = width, PageIndex = pageIndex };
                line.Words.Add(word);
                this.Alternative.MediaIndex = mediaIndex;
                this.Alternative.Line = line;
                this.Alternative.Value = value;
                this.Alternative.Confidence = 100;
            }
        }

        public override string ErrDescription { get => this.Alternative.ErrDescription; }
        public override bool IsValid { get => this.Alternative.IsValidationValid; }
        public override bool IsModified
        {
            get => this.Alternative.IsValidationModified;
			set => this.Alternative.IsValidationModified = value;
        }
    }
}
