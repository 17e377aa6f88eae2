// Example host: plays Revit's part for one ribbon button, on the Revit stand-in of stubs/. It opens
// a model from a text file, creates the command whose full class name is given from LevelManager.dll
// (as Revit creates the class a PushButtonData names) and runs it; the level named on the command
// line is the user's pick, and with none the user pressed Esc.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace LevelManager.Example
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Console.OutputEncoding = new UTF8Encoding(false);
			if (args.Length < 2)
			{
				Console.WriteLine("usage: mono LevelManager.Example.exe <model file> <command class> [level name]");
				return 2;
			}

			Document doc = ReadModel(args[0]);
			UIApplication uiApp = new UIApplication(doc);
			if (args.Length > 2)
			{
				uiApp.ActiveUIDocument.Selection.Picks.Enqueue(ByName(doc, args[2]).Id);
			}

			string assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LevelManager.dll");
			IExternalCommand command = (IExternalCommand)Assembly.LoadFrom(assemblyPath).CreateInstance(args[1]);
			string message = string.Empty;
			Result result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());

			Console.WriteLine("Result: " + result);
			Console.WriteLine("Message: " + message);
			foreach (ElementId id in uiApp.ActiveUIDocument.Selection.GetElementIds())
			{
				Console.WriteLine("Selected: " + doc.GetElement(id).Name);
			}
			return 0;
		}

		/// <summary>
		/// One element a line: kind; name; key=value; ... (see model.txt).
		/// </summary>
		private static Document ReadModel(string path)
		{
			Document doc = new Document();
			Dictionary<string, List<ElementId>> groups = new Dictionary<string, List<ElementId>>();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] fields = line.Split(';').Select(field => field.Trim()).ToArray();
				if (fields[0].Length == 0 || fields[0].StartsWith("#"))
				{
					continue;
				}

				Type kind = typeof(Element).Assembly.GetTypes().First(type => type.Name == fields[0]);
				Element element = doc.Add((Element)Activator.CreateInstance(kind));
				element.Name = fields[1];
				foreach (string field in fields.Skip(2))
				{
					string key = field.Substring(0, field.IndexOf('='));
					string value = field.Substring(key.Length + 1);
					switch (key)
					{
						case "elevation":
							((Level)element).Elevation = double.Parse(value, CultureInfo.InvariantCulture);
							break;
						case "category":
							element.Category = new Category((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), value));
							break;
						case "host":
							((FamilyInstance)element).Host = ByName(doc, value);
							break;
						case "genlevel":
							((View)element).GenLevel = (Level)ByName(doc, value);
							break;
						case "group":
							if (!groups.ContainsKey(value))
							{
								groups[value] = new List<ElementId>();
							}
							groups[value].Add(element.Id);
							break;
						default:
							element.AddParameter((BuiltInParameter)Enum.Parse(typeof(BuiltInParameter), key), ParameterValue(doc, value));
							break;
					}
				}
			}

			foreach (KeyValuePair<string, List<ElementId>> group in groups)
			{
				doc.Create.NewGroup(group.Value).GroupType.Name = group.Key;
			}
			return doc;
		}

		/// <summary>
		/// @name is that element's id, a number a length in feet, anything else text.
		/// </summary>
		private static object ParameterValue(Document doc, string value)
		{
			if (value.StartsWith("@"))
			{
				return ByName(doc, value.Substring(1)).Id;
			}
			return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number) ? (object)number : value;
		}

		private static Element ByName(Document doc, string name)
		{
			return new FilteredElementCollector(doc).FirstOrDefault(element => element.Name == name)
				?? throw new ArgumentException("The model has no element named \"" + name + "\".");
		}
	}
}
