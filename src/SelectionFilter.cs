/*
 * Limits interactive picking to whole elements of one built-in category; elements without a
 * category, and all references, are refused.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace LevelManager
{
	/// <summary>
	/// Selection filter
	/// </summary>
	public class SelectionFilter : ISelectionFilter
	{
		public BuiltInCategory Category { get; private set; }

		public SelectionFilter(BuiltInCategory builtInCat)
		{
			Category = builtInCat;
		}

		public bool AllowElement(Element elem)
		{
			if (elem.Category != null)
			{
				// Compares category ids by building an ElementId from the stored enum value.
				if (elem.Category.Id == new ElementId(Category))
					return true;
				else
					return false;
			}
			else
				return false;
		}

		public bool AllowReference(Reference reference, XYZ position)
		{
			return false;
		}
	}
}
