/*
 * Contract for a batch view model: visibility flags for its two field-collection dialogs and its
 * error dialog, a read-only field collection list, and the error message text.
 */
using System.Collections.Generic;

namespace CyteNix.Data
{
	public interface IBatchViewModel
	{
		bool IsShowBatchFieldsCollectionDialog { get; set; }
		bool IsShowDocumentFieldsCollectionDialog { get; set; }
		List<FieldCollInfo> FieldInfoCollection { get; }
		bool IsShowBatchErrorDialog { get; set; }
		string BatchErrorMessage { get; set; }
    }
}
