// Stand-in for Revit's API (RevitAPIUI.dll), written for this add-in's build, tests and example.
// Revit's user interface is not rebuilt: the ribbon only keeps its tabs, a dialog writes its
// title and text to the console, and the user's picks are scripted on the selection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
	public enum Result { Cancelled, Failed, Succeeded }

	public interface IExternalApplication
	{
		Result OnStartup(UIControlledApplication application);
		Result OnShutdown(UIControlledApplication application);
	}

	public interface IExternalCommand
	{
		Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
	}

	public interface IExternalEventHandler
	{
		void Execute(UIApplication app);
		string GetName();
	}

	/// <summary>
	/// Revit calls the handler once it is idle; this host is idle at once, so Raise calls it.
	/// </summary>
	public class ExternalEvent : IDisposable
	{
		private IExternalEventHandler handler;

		private ExternalEvent(IExternalEventHandler handler)
		{
			this.handler = handler;
		}

		public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

		public void Raise()
		{
			handler?.Execute(UIApplication.Running);
		}

		public void Dispose()
		{
			handler = null;
		}
	}

	public class ExternalCommandData
	{
		public ExternalCommandData(UIApplication application)
		{
			Application = application;
		}

		public UIApplication Application { get; }
	}

	public class UIApplication
	{
		internal static UIApplication Running { get; private set; }

		public UIApplication(Document document)
		{
			ActiveUIDocument = new UIDocument(document);
			Running = this;
		}

		public UIDocument ActiveUIDocument { get; }
	}

	public class UIDocument
	{
		public UIDocument(Document document)
		{
			Document = document;
			Selection = new Selection.Selection(document);
		}

		public Document Document { get; }
		public Selection.Selection Selection { get; }
	}

	public class UIControlledApplication
	{
		private readonly List<string> tabs = new List<string>();

		public void CreateRibbonTab(string tabName)
		{
			if (tabs.Contains(tabName))
			{
				throw new ArgumentException("The tab \"" + tabName + "\" already exists.");
			}
			tabs.Add(tabName);
		}

		public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
		{
			if (!tabs.Contains(tabName))
			{
				throw new ArgumentException("There is no tab \"" + tabName + "\".");
			}
			return new RibbonPanel();
		}
	}

	public class RibbonPanel
	{
		public RibbonItem AddItem(RibbonItemData itemData) => new RibbonItem();
	}

	public abstract class RibbonItemData { }

	public class PushButtonData : RibbonItemData
	{
		public PushButtonData(string name, string text, string assemblyName, string className)
		{
			Name = name;
			Text = text;
			AssemblyName = assemblyName;
			ClassName = className;
		}

		public string Name { get; }
		public string Text { get; }
		public string AssemblyName { get; }
		public string ClassName { get; }
		public ImageSource LargeImage { get; set; }
		public string ToolTip { get; set; }
	}

	public class RibbonItem { }

	public enum TaskDialogResult { Ok, Cancel }

	[Flags]
	public enum TaskDialogCommonButtons { None = 0, Ok = 1, Cancel = 2 }

	public static class TaskDialog
	{
		public static TaskDialogResult Show(string title, string mainInstruction) => Show(title, mainInstruction, TaskDialogCommonButtons.Ok);

		/// <summary>
		/// Writes the dialog to the console; with no one to press a button, the dialog is closed,
		/// which answers Cancel where it offers Cancel.
		/// </summary>
		public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons)
		{
			Console.WriteLine("[" + title + "] " + mainInstruction);
			return buttons.HasFlag(TaskDialogCommonButtons.Cancel) ? TaskDialogResult.Cancel : TaskDialogResult.Ok;
		}
	}
}

namespace Autodesk.Revit.UI.Selection
{
	public enum ObjectType { Element }

	public interface ISelectionFilter
	{
		bool AllowElement(Element elem);
		bool AllowReference(Reference reference, XYZ position);
	}

	public class Selection
	{
		private readonly Document document;
		private ICollection<ElementId> selected = new List<ElementId>();

		internal Selection(Document document)
		{
			this.document = document;
		}

		/// <summary>
		/// Stand-in only: the elements the user will click, in order.
		/// </summary>
		public Queue<ElementId> Picks { get; } = new Queue<ElementId>();

		/// <summary>
		/// Takes the user's next click that the filter allows; with none left, the user pressed Esc.
		/// </summary>
		public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
		{
			while (Picks.Count > 0)
			{
				Element element = document.GetElement(Picks.Dequeue());
				if (element != null && selectionFilter.AllowElement(element))
				{
					return new Reference(element);
				}
			}
			throw new Exceptions.OperationCanceledException();
		}

		public ICollection<ElementId> GetElementIds() => selected;

		public void SetElementIds(ICollection<ElementId> elementIds)
		{
			selected = elementIds.ToList();
		}
	}
}

namespace Autodesk.Revit.UI.Events
{
	/// <summary>Placeholder: the add-in imports this namespace and uses nothing in it.</summary>
	public class IdlingEventArgs : EventArgs { }
}
