using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LevelManager
{
	/// <summary>
	/// Active document of the running command. Each command calls Init first; the window's
	/// external event later works on the same document.
	/// </summary>
	public static class DocInfo
	{
		public static UIDocument UIDoc { get; private set; }
		public static Document Doc { get; private set; }

		public static void Init(ExternalCommandData commandData)
		{
			UIDoc = commandData.Application.ActiveUIDocument;
			Doc = UIDoc.Document;
		}
	}
}
