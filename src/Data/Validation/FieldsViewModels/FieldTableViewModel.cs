/*
 * Presents a table-type validation form as rows of cells, where each column is a ValidationField
 * and row i maps to Alternatives[i] in every field's ExtractionResult. GenerateTable builds rows
 * from the alternatives already present; after that, adding or removing rows in Rows keeps each
 * field's Alternatives list in step through the CollectionChanged handler. Table-level validity,
 * confirmation and modified state are derived from the cells. ValidationFields must be filled
 * before GenerateTable runs, because it counts rows from the first field.
 */
using CEActValidation;
using CEActValidation.Settings;
using CECommon.Interfaces;
using CECommon.Structures;
using CyteNix.Data.Shared.PagesViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;

namespace CyteNix.Data.Validation.FieldsViewModels
{
	public class FieldTableViewModel : FieldBaseViewModel
	{

		/// <summary>
		/// Leaves Settings and ValidationFields null.
		/// </summary>
		public FieldTableViewModel() : base(null, null)
		{
		}

		/// <summary>
		/// No single field backs the table, so the base receives null.
		/// </summary>
		public FieldTableViewModel(ValidationFormTable table, BaseFieldsViewModel parent) : base(null, parent)
		{
			this.ValidationFields = new List<ValidationField>();
			this.Settings = table;
		}

		public ValidationFormTable Settings { get; set; }
		public List<ValidationField> ValidationFields { get; set; }

        /// <summary>
        /// Mirrors row changes into the fields' alternative lists, so a row's position always
        /// matches the alternative index in every field.
        /// </summary>
        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					// Only the first new item is handled, and the new alternative is appended,
					// which fits rows added one at a time at the end.
					FieldTableRowViewModel newRow = (FieldTableRowViewModel)e.NewItems[0];
					foreach (ValidationField field in this.ValidationFields)
					{
						// The new alternative takes the field's read-only, required and
						// always-valid flags.
						Alternative newAlt = new Alternative()
						{
							IsValidationConfirmed = field.IsReadOnly,
							IsValidationFieldRequired = field.IsRequired,
							IsValidationAlwaysValid = field.IsAlwaysValid
						};
						newRow.Fields.Add(new FieldTableFieldViewModel(field, newAlt, newRow));
						field.ExtractionResult.Alternatives.Add(newAlt);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
                    // Example: removing row 2 drops Alternatives[2] from every field.
                    int index = e.OldStartingIndex;
					foreach (ValidationField field in this.ValidationFields)
					{
						field.ExtractionResult.Alternatives.RemoveAt(index);
					}
					break;
				// Reset changes no alternatives, which is why ClearTable removes rows one by one.
				case NotifyCollectionChangedAction.Reset:
					break;
				default:
					// Move and Replace throw.
					throw new Exception("Unhandled validation grid observablecollection action: " + e.Action.ToString());
			}
        }

		private ObservableCollection<FieldTableRowViewModel> rows;
		/// <summary>
		/// Lazy creation attaches the handler exactly once.
		/// </summary>
		public ObservableCollection<FieldTableRowViewModel> Rows
		{
			get 
            {
				if (rows == null)
				{
					rows = new ObservableCollection<FieldTableRowViewModel>();
					rows.CollectionChanged += Rows_CollectionChanged;
				}
				return rows; 
            }
		}

		private FieldTableRowViewModel selectedRow;
        public FieldTableRowViewModel SelectedRow { get => selectedRow; set => selectedRow = value; }

        internal void GenerateTable()
        {
            // If all fields are blank, for example each holds a single empty alternative, the
            // alternatives are cleared so the table starts with zero rows instead of one empty
            // row.
            if (this.Settings.AllowEmptyTable)
            {
				bool hasValues = this.ValidationFields.Any(p => (p.ExtractionResult.Alternatives.Count > 1) || (!string.IsNullOrWhiteSpace((p.ExtractionResult.Alternatives.FirstOrDefault()?.Value))));

                if (!hasValues)
                {
                    this.ValidationFields.ForEach(p => p.ExtractionResult.Alternatives.Clear());
                }
			}

			// First throws if ValidationFields is empty, and every other field needs at least this
			// many alternatives.
			int rowsCount = this.ValidationFields.First().ExtractionResult.Alternatives.Count();
			// The handler is detached while rows are built from existing alternatives; otherwise
			// each Add would append a duplicate alternative to every field.
			this.Rows.CollectionChanged -= Rows_CollectionChanged;
			for (int i = 0; i < rowsCount; i++)
			{
				FieldTableRowViewModel newRow = new FieldTableRowViewModel(null, this);
				foreach (ValidationField field in this.ValidationFields)
				{
					newRow.Fields.Add(new FieldTableFieldViewModel(field, field.ExtractionResult.Alternatives[i] as Alternative, newRow));
				}
				this.Rows.Add(newRow);
			}
			this.Rows.CollectionChanged += Rows_CollectionChanged;
		}

		/// <summary>
		/// Returns (row, column) of the first cell needing attention, scanning rows from the top;
		/// (0,0) when none is found.
		/// </summary>
		public Point SelectedIndex
        {
			get
            {
				for (int i = 0; i < this.Rows.Count; i++)
				{
					FieldTableFieldViewModel invalidField = this.Rows[i].FirstInvalidField;
					if (invalidField != null)
                    {
						return new Point(i, this.Rows[i].Fields.IndexOf(invalidField));
                    }
				}
				return new Point();
            }
        }

        /// <summary>
        /// Same top-down scan as SelectedIndex, returning the cell itself or null.
        /// </summary>
        public FieldTableFieldViewModel FirstInvalidField
        {
			get
            {
				for (int i = 0; i < this.Rows.Count; i++)
				{
					FieldTableFieldViewModel invalidField = this.Rows[i].FirstInvalidField;
					if (invalidField != null)
					{
						return invalidField;
					}
				}
				return null;
			}
		}

        public override string Value { get => null; }
        public override bool IsReadOnly { get => false; }
        public override string ErrDescription { get => ""; }
        /// <summary>
        /// Valid when the table has rows or may be empty, and no row has a cell needing attention.
        /// </summary>
        public override bool IsValid { get => (this.Settings.AllowEmptyTable || this.Rows.Any()) && !this.Rows.Any(p => p.FirstInvalidField != null); }
        public override bool IsModified
        {
            // True if any cell is edited; assignments are ignored.
            get => this.Rows.Any(p => p.Fields.Any(q => q.IsModified));
			set { }
		}
        /// <summary>
        /// Unlike IsValid, this ignores whether the table may be empty.
        /// </summary>
        public override bool IsConfirmed { get => !this.Rows.Any(p => p.FirstInvalidField != null); }
        public override bool IsForced
        {
            get => false;
			set { }
		}

        /// <summary>
        /// Removes the selected row; if the first row is removed from a table that may not be empty
        /// and no rows remain, a blank row is added. It uses the rows field directly, so Rows must
        /// have been read first.
        /// </summary>
        private void RemoveRow()
        {
			if (this.SelectedRow != null)
            {
                if (this.rows.IndexOf(SelectedRow) == 0)
                {
					if (this.Settings.AllowEmptyTable)
                    {
						this.rows.Remove(SelectedRow);
                    }
                    else
                    {
						this.rows.Remove(SelectedRow);
						if (!this.rows.Any())
						{
							this.AddRow();
						}
					}
					
                    
                }
                else
                {
					this.rows.Remove(SelectedRow);
				}
			}
			
        }

        /// <summary>
        /// Removes rows from the end one at a time, so each removal raises Remove and the matching
        /// alternatives are dropped; Clear would raise Reset, which the handler ignores.
        /// </summary>
        internal void ClearTable()
        {
			int count = this.rows.Count;
            for (int i = count-1; i >= 0; i--)
            {
				this.rows.RemoveAt(i);
			}
			
			// A table that may not be empty gets one blank row whose cells carry the error text.
			if (!this.Settings.AllowEmptyTable)
			{
				this.AddRow();
				this.Rows[0].Fields.ForEach(p => p.Alternative.ErrDescription = "Table cannot be empty");
			}
            
        }

        internal void AddRow()
        {
			// The row starts with no cells; the collection handler fills them and appends an
			// alternative to every field.
			this.rows.Add(new FieldTableRowViewModel(null, this));
        }
    }
}
