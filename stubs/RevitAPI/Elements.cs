// Stand-in for Revit's API (RevitAPI.dll), written for this add-in's build, tests and example.
// Revit is not rebuilt here: a document is a plain list of elements, each with its parameters.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Exceptions;

namespace Autodesk.Revit.DB
{
	public enum BuiltInCategory
	{
		OST_Levels = -2000, OST_Views, OST_IOSModelGroups, OST_Walls, OST_CurtainWallPanels, OST_Doors, OST_Windows,
		OST_Stairs, OST_Ramps, OST_StairsRailing, OST_Railings, OST_Columns, OST_StructuralColumns,
		OST_StructuralFraming, OST_Floors, OST_Roofs, OST_GenericModel
	}

	public enum BuiltInParameter
	{
		BUILDINGPAD_HEIGHTABOVELEVEL_PARAM = -1000, CEILING_HEIGHTABOVELEVEL_PARAM, FAMILY_BASE_LEVEL_OFFSET_PARAM,
		FAMILY_BASE_LEVEL_PARAM, FAMILY_LEVEL_PARAM, FAMILY_TOP_LEVEL_OFFSET_PARAM, FAMILY_TOP_LEVEL_PARAM,
		FLOOR_HEIGHTABOVELEVEL_PARAM, HOST_ID_PARAM, INSTANCE_FREE_HOST_OFFSET_PARAM, INSTANCE_REFERENCE_LEVEL_PARAM,
		INSTANCE_SCHEDULE_ONLY_LEVEL_PARAM, INSTANCE_SILL_HEIGHT_PARAM, LEVEL_PARAM, LEVEL_UP_TO_LEVEL,
		MULTISTORY_STAIRS_REF_LEVEL, RBS_START_LEVEL_PARAM, ROOF_BASE_LEVEL_PARAM, ROOF_CONSTRAINT_LEVEL_PARAM,
		ROOF_CONSTRAINT_OFFSET_PARAM, ROOF_LEVEL_OFFSET_PARAM, ROOF_SLOPE, ROOF_UPTO_LEVEL_OFFSET_PARAM,
		ROOF_UPTO_LEVEL_PARAM, ROOM_UPPER_LEVEL, SCHEDULE_LEVEL_PARAM, STAIRS_BASE_LEVEL_PARAM, STAIRS_BASE_OFFSET,
		STAIRS_RAILING_BASE_LEVEL_PARAM, STAIRS_RAILING_HEIGHT_OFFSET, STAIRS_TOP_LEVEL_PARAM, WALL_BASE_CONSTRAINT,
		WALL_BASE_OFFSET, WALL_HEIGHT_TYPE
	}

	public enum StorageType { None, Double, String, ElementId }

	public enum ViewType { FloorPlan, CeilingPlan }

	public class ElementId
	{
		public static readonly ElementId InvalidElementId = new ElementId(-1);

		public ElementId(int id)
		{
			IntegerValue = id;
		}

		public ElementId(BuiltInCategory category) : this((int)category) { }

		public int IntegerValue { get; }

		public override bool Equals(object obj) => obj is ElementId other && other.IntegerValue == IntegerValue;
		public override int GetHashCode() => IntegerValue;
		public override string ToString() => IntegerValue.ToString();
		public static bool operator ==(ElementId left, ElementId right) => left is null ? right is null : left.Equals(right);
		public static bool operator !=(ElementId left, ElementId right) => !(left == right);
	}

	public class Category
	{
		public Category(BuiltInCategory category)
		{
			Id = new ElementId(category);
		}

		public ElementId Id { get; }
	}

	/// <summary>
	/// Holds its value as set; the storage type follows the first value (ElementId, double or string).
	/// </summary>
	public class Parameter
	{
		private object value;

		public Parameter(object value, bool isReadOnly)
		{
			this.value = value;
			IsReadOnly = isReadOnly;
			StorageType = value is ElementId ? StorageType.ElementId : value is double ? StorageType.Double
				: value is string ? StorageType.String : StorageType.None;
		}

		public bool IsReadOnly { get; }
		public StorageType StorageType { get; }

		public ElementId AsElementId() => value as ElementId;
		public double AsDouble() => value is double number ? number : 0;
		public string AsString() => value as string;
		public bool Set(ElementId newValue) => Store(StorageType.ElementId, newValue);
		public bool Set(double newValue) => Store(StorageType.Double, newValue);

		private bool Store(StorageType storageType, object newValue)
		{
			if (IsReadOnly || StorageType != storageType)
			{
				return false;
			}
			value = newValue;
			return true;
		}
	}

	public class Element
	{
		private readonly Dictionary<BuiltInParameter, Parameter> parameters = new Dictionary<BuiltInParameter, Parameter>();
		private Category category;
		internal bool isDeleted;

		public Document Document { get; internal set; }
		public ElementId Id { get; internal set; }
		public string Name { get; set; }
		public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
		public IEnumerable<Parameter> Parameters => parameters.Values;

		/// <summary>
		/// Like every member of a deleted element in Revit, throws once the element is deleted.
		/// </summary>
		public Category Category
		{
			get
			{
				CheckValid();
				return category;
			}
			// The setter exists only in this stub, so hosts and tests can give an element its
			// category; in Revit, Element.Category has a getter only.
			set { category = value; }
		}

		public Parameter get_Parameter(BuiltInParameter parameterId)
		{
			CheckValid();
			parameters.TryGetValue(parameterId, out Parameter parameter);
			return parameter;
		}

		/// <summary>
		/// Stand-in only: gives the element a parameter, as its family or type does in Revit.
		/// </summary>
		public Parameter AddParameter(BuiltInParameter parameterId, object value, bool isReadOnly = false)
		{
			return parameters[parameterId] = new Parameter(value, isReadOnly);
		}

		/// <summary>
		/// Only Category and get_Parameter call this check here, so Name, Id, GroupId and
		/// Parameters still answer for a deleted element in this stub.
		/// </summary>
		private void CheckValid()
		{
			if (isDeleted)
			{
				throw new InvalidObjectException("The element " + Id + " has been deleted.");
			}
		}
	}

	public class ElementType : Element { }

	public class GroupType : ElementType { }

	public class Level : Element
	{
		public Level()
		{
			Category = new Category(BuiltInCategory.OST_Levels);
		}

		/// <summary>In feet, Revit's internal unit.</summary>
		public double Elevation { get; set; }
	}

	public class View : Element
	{
		public View()
		{
			Category = new Category(BuiltInCategory.OST_Views);
		}

		public ViewType ViewType { get; set; }
		/// <summary>
		/// GenLevel, like FamilyInstance.Host, has a setter only in this stub so a model can be
		/// built by hand; in Revit both are read-only.
		/// </summary>
		public Level GenLevel { get; set; }
	}

	public class ViewPlan : View { }

	public class Group : Element
	{
		public Group()
		{
			Category = new Category(BuiltInCategory.OST_IOSModelGroups);
		}

		public GroupType GroupType { get; internal set; }

		/// <summary>
		/// Frees the members, deletes the group and posts the warning that group edits raise.
		/// </summary>
		public ICollection<ElementId> UngroupMembers()
		{
			List<Element> members = Document.Elements.Where(element => element.GroupId == Id).ToList();
			members.ForEach(member => member.GroupId = ElementId.InvalidElementId);
			Document.Delete(Id);
			Document.Failures.Add("Group \"" + GroupType.Name + "\" was ungrouped.");
			return members.Select(member => member.Id).ToList();
		}
	}

	public class FamilyInstance : Element
	{
		public Element Host { get; set; }
		public bool IsSlantedColumn { get; set; }
	}

	public class HostObject : Element { }

	public class CeilingAndFloor : HostObject { }

	public class Ceiling : CeilingAndFloor { }

	public class FootPrintRoof : HostObject { }

	public class ExtrusionRoof : HostObject { }

	public class MEPCurve : HostObject { }

	public class Wall : HostObject { }

	public class Opening : Element { }

	public class Reference
	{
		public Reference(Element element)
		{
			ElementId = element.Id;
		}

		public ElementId ElementId { get; }
	}

	public class XYZ { }

	public class ElementSet { }

	public class Document
	{
		private readonly List<Element> elements = new List<Element>();
		private int lastId;

		public Document()
		{
			Create = new Creation.Document(this);
		}

		public Creation.Document Create { get; }

		internal IEnumerable<Element> Elements => elements;

		/// <summary>
		/// Warnings posted since the open transaction started.
		/// </summary>
		internal List<string> Failures { get; } = new List<string>();

		/// <summary>
		/// Stand-in only: puts a new element into the document and gives it the next id.
		/// </summary>
		public T Add<T>(T element) where T : Element
		{
			element.Id = new ElementId(++lastId);
			element.Document = this;
			elements.Add(element);
			return element;
		}

		public Element GetElement(ElementId id) => elements.FirstOrDefault(element => element.Id == id);

		/// <summary>
		/// Deletes the element and, as Revit does, what depends on it: the members of a group, the
		/// instances it hosts and the views a level generates.
		/// </summary>
		public ICollection<ElementId> Delete(ElementId elementId)
		{
			List<ElementId> deleted = new List<ElementId>();
			Element element = GetElement(elementId);
			if (element == null)
			{
				return deleted;
			}
			elements.Remove(element);
			element.isDeleted = true;
			deleted.Add(elementId);
			foreach (Element dependent in elements.Where(other => other.GroupId == elementId
				|| (other as FamilyInstance)?.Host?.Id == elementId || (other as View)?.GenLevel?.Id == elementId).ToList())
			{
				deleted.AddRange(Delete(dependent.Id));
			}
			return deleted;
		}
	}

	public class ForgeTypeId
	{
		internal ForgeTypeId(double unitsPerFoot)
		{
			UnitsPerFoot = unitsPerFoot;
		}

		internal double UnitsPerFoot { get; }
	}

	public static class UnitTypeId
	{
		/// <summary>
		/// Meters is the only unit defined here, and this stub's ForgeTypeId carries a factor per
		/// foot, where Revit's identifies the unit by its type id string; 10 feet converts to 10 *
		/// 0.3048 = 3.048 meters.
		/// </summary>
		public static ForgeTypeId Meters { get; } = new ForgeTypeId(0.3048);
	}

	public static class UnitUtils
	{
		public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.UnitsPerFoot;
	}
}
