/*
 * Runs the hosted-element selection command on built documents, with CommandData queuing the ids
 * the command gets as picks. One test checks which elements count as hosted on a picked level. The
 * other walks through the no-level, non-level-pick and empty-level outcomes in one document,
 * adding a level and a wall between steps.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;
using static LevelManager.Tests.Model;

namespace LevelManager.Tests
{
	public class HostElementsTests
	{
		/// <summary>
		/// Starts message empty and passes a fresh ElementSet, so each call begins with nothing
		/// carried over from an earlier run.
		/// </summary>
		private static Result Run(ExternalCommandData commandData, out string message)
		{
			message = string.Empty;
			return new SelectHostedElements().Execute(commandData, ref message, new ElementSet());
		}

		[Fact]
		public void SelectsExactlyTheElementsOnThePickedLevel()
		{
			Document doc = new Document();
			Level ground = AddLevel(doc, "Térreo", 0);
			Level first = AddLevel(doc, "Pavimento 1", 10);
			Wall wall = Add(doc, new Wall(), BuiltInCategory.OST_Walls, (BuiltInParameter.WALL_BASE_CONSTRAINT, ground.Id));
			CeilingAndFloor floor = Add(doc, new CeilingAndFloor(), BuiltInCategory.OST_Floors, (BuiltInParameter.LEVEL_PARAM, ground.Id));
			Add(doc, new FamilyInstance(), BuiltInCategory.OST_GenericModel, (BuiltInParameter.FAMILY_LEVEL_PARAM, first.Id));
			// This wall is based on the upper level, and only its height parameter points at
			// ground, so a reference other than the base does not make it hosted on ground.
			Add(doc, new Wall(), BuiltInCategory.OST_Walls, (BuiltInParameter.WALL_BASE_CONSTRAINT, first.Id), (BuiltInParameter.WALL_HEIGHT_TYPE, ground.Id));
			ExternalCommandData commandData = CommandData(doc, ground.Id);

			Assert.Equal(Result.Succeeded, Run(commandData, out _));
			Assert.Equal(new[] { wall.Id, floor.Id }, commandData.Application.ActiveUIDocument.Selection.GetElementIds());
		}

		[Fact]
		public void ReportsNoLevelEscAndAnEmptyLevel()
		{
			Document doc = new Document();
			Assert.Equal(Result.Failed, Run(CommandData(doc), out string message));
			Assert.Equal("Level Manager: Não existem níveis no projeto.", message);

			Level ground = AddLevel(doc, "Térreo", 0);
			Wall wall = Add(doc, new Wall(), BuiltInCategory.OST_Walls);
			Assert.Equal(Result.Cancelled, Run(CommandData(doc, wall.Id), out _));

			ExternalCommandData commandData = CommandData(doc, ground.Id);
			commandData.Application.ActiveUIDocument.Selection.SetElementIds(new[] { wall.Id });
			Result result = Result.Failed;
			// The result is captured inside the lambda because Shown takes an Action and returns
			// only the console text.
			string shown = Shown(() => result = Run(commandData, out _));
			Assert.Equal(Result.Succeeded, result);
			Assert.Contains("[Warning] Não existem elementos hosteados no nível selecionado.", shown);
			Assert.Equal(new[] { wall.Id }, commandData.Application.ActiveUIDocument.Selection.GetElementIds());
		}
	}
}
