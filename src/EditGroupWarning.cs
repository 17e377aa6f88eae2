using Autodesk.Revit.DB;

namespace LevelManager
{
	/// <summary>
	/// Deletes the warnings that ungrouping and regrouping post, so the transaction commits
	/// without stopping to show them.
	/// </summary>
	public class EditGroupWarning : IFailuresPreprocessor
	{
		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			failuresAccessor.DeleteAllWarnings();
			return FailureProcessingResult.Continue;
		}
	}
}
