// Stand-in for the CEActRouting engine library (not served by any registry): the projects of the loaded batch.
using CECommon.Structures;

namespace CEActRouting.Settings
{
	/// <summary>
	/// The projects of the loaded batch.
	/// </summary>
	public static class ProjectsCollection
	{
		public static List<Project> Projects { get; } = new();
	}
}
