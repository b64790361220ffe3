// Stand-in for the CEActValidation engine library (not served by any registry): page edits of a document's PDF,
// done with PdfSharpCore.
using CECommon.Structures;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.IO;

namespace CEActValidation
{
	/// <summary>
	/// Edits the files of validated documents.
	/// </summary>
	public class Validator
	{
		public Validator(object batch, int level, CancellationToken token)
		{
		}

		/// <summary>
		/// Removes a page from the medium's PDF; returns the path of a one-page PDF holding the removed page.
		/// </summary>
		public string UpdateDocumentPdf(Medium medium, int pageIndex, object progress)
		{
			string removedPath = Path.Combine(Path.GetDirectoryName(medium.FileName), Guid.NewGuid() + ".pdf");
			CopyPages(medium.FileName, removedPath, pageIndex, pageIndex + 1);
			using (var document = PdfReader.Open(medium.FileName, PdfDocumentOpenMode.Modify))
			{
				document.Pages.RemoveAt(pageIndex);
				document.Save(medium.FileName);
			}
			return removedPath;
		}

		/// <summary>
		/// The source keeps the pages before the index, the target gets a new PDF with the rest.
		/// </summary>
		public void SplitDocumentPdf(Medium source, Medium target, int pageIndex)
		{
			target.FileName = Path.Combine(Path.GetDirectoryName(source.FileName), Guid.NewGuid() + ".pdf");
			CopyPages(source.FileName, target.FileName, pageIndex, int.MaxValue);
			string kept = source.FileName + ".tmp";
			CopyPages(source.FileName, kept, 0, pageIndex);
			File.Move(kept, source.FileName, true);
		}

		private static void CopyPages(string sourcePath, string targetPath, int from, int to)
		{
			using var source = PdfReader.Open(sourcePath, PdfDocumentOpenMode.Import);
			using var target = new PdfDocument();
			for (int i = from; i < Math.Min(to, source.PageCount); i++)
			{
				target.AddPage(source.Pages[i]);
			}
			target.Save(targetPath);
		}
	}
}
