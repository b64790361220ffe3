/*
 * Lists where a lookup dialog can come from: validation rule, database or script.
 */
namespace CyteNix.Data
{
	public enum LookupDialogOrigins
	{
		ValidationRule,
		Database,
		Script
	}
}
