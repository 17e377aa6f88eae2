using System;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

// The commands keep their state in static fields and dialogs write to the console, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LevelManager.Tests
{
	/// <summary>
	/// Builds models on the Revit stand-in and runs the add-in's code on them.
	/// </summary>
	internal static class Model
	{
		public static Level AddLevel(Document doc, string name, double elevation)
		{
			return doc.Add(new Level { Name = name, Elevation = elevation });
		}

		public static T Add<T>(Document doc, T element, BuiltInCategory category, params (BuiltInParameter id, object value)[] parameters) where T : Element
		{
			element.Category = new Category(category);
			foreach ((BuiltInParameter id, object value) in parameters)
			{
				element.AddParameter(id, value);
			}
			return doc.Add(element);
		}

		public static ExternalCommandData CommandData(Document doc, params ElementId[] picks)
		{
			UIApplication app = new UIApplication(doc);
			foreach (ElementId pick in picks)
			{
				app.ActiveUIDocument.Selection.Picks.Enqueue(pick);
			}
			return new ExternalCommandData(app);
		}

		/// <summary>
		/// Runs the action and returns what it wrote where Revit shows dialogs and warnings.
		/// </summary>
		public static string Shown(Action action)
		{
			TextWriter console = Console.Out;
			StringWriter shown = new StringWriter();
			Console.SetOut(shown);
			try
			{
				action();
			}
			finally
			{
				Console.SetOut(console);
			}
			return shown.ToString();
		}
	}
}
