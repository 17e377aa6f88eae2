// Stand-in for Revit's API (RevitAPI.dll): the smaller namespaces the add-in uses.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
	public enum TransactionMode { Manual, ReadOnly }

	public enum RegenerationOption { Manual }

	[AttributeUsage(AttributeTargets.Class)]
	public class TransactionAttribute : Attribute
	{
		public TransactionAttribute(TransactionMode mode)
		{
			Mode = mode;
		}

		public TransactionMode Mode { get; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RegenerationAttribute : Attribute
	{
		public RegenerationAttribute(RegenerationOption option)
		{
			Option = option;
		}

		public RegenerationOption Option { get; }
	}
}

namespace Autodesk.Revit.Exceptions
{
	public class OperationCanceledException : Exception
	{
		public OperationCanceledException() : base("The user cancelled the operation.") { }
	}

	public class InvalidObjectException : Exception
	{
		public InvalidObjectException(string message) : base(message) { }
	}
}

namespace Autodesk.Revit.Creation
{
	public class Document
	{
		private readonly DB.Document document;

		internal Document(DB.Document document)
		{
			this.document = document;
		}

		/// <summary>
		/// Groups the elements under a new group type and posts the warning that group edits raise.
		/// </summary>
		public Group NewGroup(ICollection<ElementId> elementIds)
		{
			GroupType groupType = document.Add(new GroupType());
			groupType.Name = "Group " + groupType.Id;
			Group group = document.Add(new Group { GroupType = groupType });
			foreach (ElementId elementId in elementIds)
			{
				document.GetElement(elementId).GroupId = group.Id;
			}
			document.Failures.Add("Group \"" + groupType.Name + "\" was created.");
			return group;
		}
	}
}

namespace Autodesk.Revit.DB.Architecture
{
	public class Railing : Element
	{
		public bool HasHost { get; set; }
	}

	public class BuildingPad : CeilingAndFloor { }
}

namespace Autodesk.Revit.DB.Structure
{
	/// <summary>Placeholder: the add-in imports this namespace and uses nothing in it.</summary>
	public enum StructuralType { NonStructural }
}

namespace Autodesk.Revit.DB.Events
{
	/// <summary>Placeholder: the add-in imports this namespace and uses nothing in it.</summary>
	public class DocumentOpenedEventArgs : EventArgs { }
}
