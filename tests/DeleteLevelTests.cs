using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static LevelManager.Tests.Model;

namespace LevelManager.Tests
{
	/// <summary>
	/// Runs the deletion as RequestHandler does after the window's OK.
	/// </summary>
	public class DeleteLevelTests
	{
		private static string Delete(Document doc, Level level)
		{
			// DocInfo is static, so each call re-points it at this document before the selection
			// and the deletion run.
			DocInfo.Init(CommandData(doc, level.Id));
			LevelHostManager.oldLevel = LevelSelection.SelectLevel();
			// The window starts with the lowest remaining level checked.
			LevelHostManager.newLevel = LevelSelection.GetRemainingLevels(LevelHostManager.oldLevel)[0];
			return Shown(LevelHostManager.RehostManager);
		}

		/// <summary>
		/// Both helpers throw NullReferenceException when the element lacks the parameter, because
		/// get_Parameter then gives null.
		/// </summary>
		private static ElementId Id(Element element, BuiltInParameter parameter) => element.get_Parameter(parameter).AsElementId();

		private static double Value(Element element, BuiltInParameter parameter) => element.get_Parameter(parameter).AsDouble();

		[Fact]
		public void MovesEveryElementToTheNewLevelKeepingItsHeightAndDeletesTheLevel()
		{
			Document doc = new Document();
			Level ground = AddLevel(doc, "Térreo", 0);
			Level old = AddLevel(doc, "Pavimento 1", 10);
			Level top = AddLevel(doc, "Cobertura", 20);
			// The wall starts 1 foot above the old level (10), so it ends 11 feet above ground
			// (0).
			Wall wall = Add(doc, new Wall(), BuiltInCategory.OST_Walls, (BuiltInParameter.WALL_BASE_CONSTRAINT, old.Id),
				(BuiltInParameter.WALL_BASE_OFFSET, 1.0), (BuiltInParameter.WALL_HEIGHT_TYPE, top.Id));
			CeilingAndFloor floor = Add(doc, new CeilingAndFloor(), BuiltInCategory.OST_Floors, (BuiltInParameter.LEVEL_PARAM, old.Id),
				(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0.5));
			CeilingAndFloor ramp = Add(doc, new CeilingAndFloor(), BuiltInCategory.OST_Floors, (BuiltInParameter.LEVEL_PARAM, old.Id),
				(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, 0.5), (BuiltInParameter.ROOF_SLOPE, 0.2));
			FamilyInstance column = Add(doc, new FamilyInstance(), BuiltInCategory.OST_StructuralColumns, (BuiltInParameter.SCHEDULE_LEVEL_PARAM, old.Id),
				(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, old.Id), (BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, 0.0),
				(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, top.Id), (BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, -1.0));
			FamilyInstance twoLevel = Add(doc, new FamilyInstance(), BuiltInCategory.OST_GenericModel, (BuiltInParameter.SCHEDULE_LEVEL_PARAM, old.Id),
				(BuiltInParameter.FAMILY_BASE_LEVEL_PARAM, old.Id), (BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM, 0.0),
				(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM, top.Id), (BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM, -1.0));
			FootPrintRoof roofOnLevel = Add(doc, new FootPrintRoof(), BuiltInCategory.OST_Roofs, (BuiltInParameter.ROOF_BASE_LEVEL_PARAM, old.Id),
				(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, 0.0), (BuiltInParameter.ROOF_UPTO_LEVEL_PARAM, top.Id), (BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM, 1.0));
			FootPrintRoof roofCutAtLevel = Add(doc, new FootPrintRoof(), BuiltInCategory.OST_Roofs, (BuiltInParameter.ROOF_BASE_LEVEL_PARAM, ground.Id),
				(BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM, 0.0), (BuiltInParameter.ROOF_UPTO_LEVEL_PARAM, old.Id), (BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM, 2.0));
			FamilyInstance door = Add(doc, new FamilyInstance(), BuiltInCategory.OST_Doors, (BuiltInParameter.FAMILY_LEVEL_PARAM, old.Id),
				(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, 1.0), (BuiltInParameter.HOST_ID_PARAM, "Parede básica"));
			FamilyInstance window = Add(doc, new FamilyInstance(), BuiltInCategory.OST_Windows, (BuiltInParameter.FAMILY_LEVEL_PARAM, old.Id),
				(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM, 1.0), (BuiltInParameter.HOST_ID_PARAM, "Nível : Pavimento 1"));
			// These two share the wall as host but sit on different levels; only the one on the
			// old level may move.
			FamilyInstance onWall = Add(doc, new FamilyInstance { Host = wall }, BuiltInCategory.OST_GenericModel,
				(BuiltInParameter.FAMILY_LEVEL_PARAM, old.Id), (BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, 2.0));
			FamilyInstance onWallAbove = Add(doc, new FamilyInstance { Host = wall }, BuiltInCategory.OST_GenericModel,
				(BuiltInParameter.FAMILY_LEVEL_PARAM, top.Id), (BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, 2.0));
			FamilyInstance sink = Add(doc, new FamilyInstance(), BuiltInCategory.OST_GenericModel,
				(BuiltInParameter.FAMILY_LEVEL_PARAM, old.Id), (BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM, 0.5));
			// Its level cannot be changed, and it goes with the level it is hosted by.
			FamilyInstance locked = Add(doc, new FamilyInstance { Host = old }, BuiltInCategory.OST_GenericModel);
			// Added read-only, so Parameter.Set refuses it; the element still disappears, because
			// Document.Delete also removes what the deleted level hosts.
			locked.AddParameter(BuiltInParameter.FAMILY_LEVEL_PARAM, old.Id, true);
			// The ids run from 1 in order of Add: levels 1 to 3, elements 4 to 16, the group type
			// 17 and the group 18, so the rebuilt name below is "Banheiro (#itC18)".
			Group group = doc.Create.NewGroup(new[] { floor.Id, sink.Id });
			group.GroupType.Name = "Banheiro";

			string shown = Delete(doc, old);

			Assert.Null(doc.GetElement(old.Id));
			Assert.Equal(ground.Id, Id(wall, BuiltInParameter.WALL_BASE_CONSTRAINT));
			Assert.Equal(11.0, Value(wall, BuiltInParameter.WALL_BASE_OFFSET));
			// The top constraint is cleared to InvalidElementId even though the top level still
			// exists.
			Assert.Equal(ElementId.InvalidElementId, Id(wall, BuiltInParameter.WALL_HEIGHT_TYPE));
			Assert.Equal(ground.Id, Id(floor, BuiltInParameter.LEVEL_PARAM));
			// 0.5 above the old level at 10 is 10.5 above ground.
			Assert.Equal(10.5, Value(floor, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM));
			// A sloped floor only changes its level.
			Assert.Equal(ground.Id, Id(ramp, BuiltInParameter.LEVEL_PARAM));
			Assert.Equal(0.5, Value(ramp, BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM));
			Assert.Equal(ground.Id, Id(column, BuiltInParameter.FAMILY_BASE_LEVEL_PARAM));
			Assert.Equal(10.0, Value(column, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM));
			Assert.Equal(ground.Id, Id(column, BuiltInParameter.FAMILY_TOP_LEVEL_PARAM));
			// The top was 1 foot under the level at 20, so against ground it is 20 - 1 = 19, and
			// both ends now name ground.
			Assert.Equal(19.0, Value(column, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM));
			// A two-level family's top stays where it was, at the level above.
			Assert.Equal(10.0, Value(twoLevel, BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM));
			Assert.Equal(19.0, Value(twoLevel, BuiltInParameter.FAMILY_TOP_LEVEL_OFFSET_PARAM));
			Assert.Equal(ground.Id, Id(roofOnLevel, BuiltInParameter.ROOF_BASE_LEVEL_PARAM));
			Assert.Equal(10.0, Value(roofOnLevel, BuiltInParameter.ROOF_LEVEL_OFFSET_PARAM));
			Assert.Equal(ground.Id, Id(roofOnLevel, BuiltInParameter.ROOF_UPTO_LEVEL_PARAM));
			// 1 foot above the top level at 20 becomes 21 above ground; the roof's base goes from
			// 0 to 10 likewise.
			Assert.Equal(21.0, Value(roofOnLevel, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM));
			Assert.Equal(ground.Id, Id(roofCutAtLevel, BuiltInParameter.ROOF_UPTO_LEVEL_PARAM));
			// This roof's base was already on ground; only its upper limit moves, from 2 above the
			// level at 10 to 12 above ground.
			Assert.Equal(12.0, Value(roofCutAtLevel, BuiltInParameter.ROOF_UPTO_LEVEL_OFFSET_PARAM));
			// A door in a wall keeps its sill; a window hosted by the level keeps its height.
			Assert.Equal(ground.Id, Id(door, BuiltInParameter.FAMILY_LEVEL_PARAM));
			Assert.Equal(1.0, Value(door, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM));
			Assert.Equal(ground.Id, Id(window, BuiltInParameter.FAMILY_LEVEL_PARAM));
			// The door's host text names a wall type, the window's names the level, and only the
			// window's sill gains the 10 feet.
			Assert.Equal(11.0, Value(window, BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM));
			Assert.Equal(ground.Id, Id(onWall, BuiltInParameter.FAMILY_LEVEL_PARAM));
			Assert.Equal(12.0, Value(onWall, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM));
			// One on the wall that belongs to another level stays as it was.
			Assert.Equal(top.Id, Id(onWallAbove, BuiltInParameter.FAMILY_LEVEL_PARAM));
			Assert.Equal(2.0, Value(onWallAbove, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM));
			Assert.Equal(ground.Id, Id(sink, BuiltInParameter.FAMILY_LEVEL_PARAM));
			Assert.Equal(10.5, Value(sink, BuiltInParameter.INSTANCE_FREE_HOST_OFFSET_PARAM));
			// Gone with its host level, not moved.
			Assert.Null(doc.GetElement(locked.Id));

			// The group is rebuilt under a marked name, with a warning; the group edits' own warnings are cleared.
			Group regrouped = new FilteredElementCollector(doc).OfClass(typeof(Group)).Cast<Group>().Single();
			// The old group was deleted by ungrouping, so exactly one group exists and it carries
			// the old group's id in its type name.
			Assert.Equal("Banheiro (#itC" + group.Id + ")", regrouped.GroupType.Name);
			Assert.Equal(regrouped.Id, floor.GroupId);
			Assert.Equal(regrouped.Id, sink.GroupId);
			Assert.Equal("[Warning] Aviso: 1 grupo foi duplicado para" + System.Environment.NewLine + "garantir a integridade do modelo." + System.Environment.NewLine, shown);

			// A second deletion has no group of its own and rebuilds none of the first one's.
			Assert.Equal(string.Empty, Delete(doc, top));
			Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Group)));
		}
	}
}
