using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

namespace LevelManager
{
	/// <summary>
	/// Level selection helpers
	/// </summary>
	public static class LevelSelection
	{
		/// <summary>
		/// Seleção de um nível.
		/// </summary>
		/// <returns></returns>
		public static Level SelectLevel()
		{
			// Throws Autodesk.Revit.Exceptions.OperationCanceledException when the user presses
			// Esc. The filter only allows elements in the Levels category.
			var selObj = DocInfo.UIDoc.Selection.PickObject(ObjectType.Element, new SelectionFilter(BuiltInCategory.OST_Levels), "Selecione um nível");
			var selectedId = selObj.ElementId;

			Level hostLevel = DocInfo.Doc.GetElement(selectedId) as Level;
			return hostLevel;
		}

		/// <summary>
		/// Lista com os níveis do projeto restantes após remover determinado nível.
		/// </summary>
		/// <param name="selectedLevel"></param>
		/// <returns></returns>
		public static List<Level> GetRemainingLevels(Level selectedLevel)
		{
			FilteredElementCollector collector = new FilteredElementCollector(DocInfo.Doc);
			// Sorted by elevation so that the list index matches the order of the window's radio
			// buttons.
			var allLevelsRevit = collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Levels).Excluding(new List<ElementId>() { selectedLevel.Id }).ToElements();
			List<Level> levelsRevit = allLevelsRevit.Cast<Level>().OrderBy(elem => elem.Elevation).ToList();
			return levelsRevit;
		}
	}
}
