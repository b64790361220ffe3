// Stand-in for the CECommon engine library (not served by any registry): the enums and globals the program uses.
namespace CECommon
{
	/// <summary>
	/// Applications a rule or formatter can be executed from.
	/// </summary>
	public enum SrcApplications
	{
		Omnipage
	}

	/// <summary>
	/// Applications a script can run in.
	/// </summary>
	public enum SourceApplications
	{
		Extraction,
		Validation
	}

	/// <summary>
	/// States a batch can be closed with.
	/// </summary>
	public enum ActivityStates
	{
		Finished,
		Cancelled
	}

	/// <summary>
	/// Where a document came from.
	/// </summary>
	public enum OriginTypes
	{
		File,
		Mail,
		MailImport
	}

	/// <summary>
	/// The engine part that runs the code.
	/// </summary>
	public enum ExecutingAssembly
	{
		Extraction,
		Validation
	}

	/// <summary>
	/// Process wide settings.
	/// </summary>
	public static class Global
	{
		/// <summary>
		/// This program is the validation side of the engine.
		/// </summary>
		public static ExecutingAssembly ExecutingAssembly => ExecutingAssembly.Validation;
	}

	/// <summary>
	/// Types of the validation form.
	/// </summary>
	public static class ValidationTypes
	{
		/// <summary>
		/// The control a validation field is shown with.
		/// </summary>
		public enum DesignFieldTypes
		{
			Textbox,
			Checkbox,
			Combobox
		}
	}
}

namespace CECommon.Documents
{
	/// <summary>
	/// Kinds of combobox content.
	/// </summary>
	public enum ComboboxContentTypes
	{
		List
	}
}
