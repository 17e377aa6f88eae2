/*
 * Checks three rules: the picked level is left out and the rest are ordered by elevation, a filter
 * passes only levels, and a request yields its id once.
 */
using Autodesk.Revit.DB;
using LevelManager.Auxiliar;
using Xunit;
using static LevelManager.Tests.Model;

namespace LevelManager.Tests
{
	/// <summary>
	/// The rules the window and the commands rest on.
	/// </summary>
	public class RuleTests
	{
		[Fact]
		public void RemainingLevelsLeaveOutThePickedOneLowestFirst()
		{
			Document doc = new Document();
			// Levels are added out of elevation order, so the expected basement, ground, top order
			// (-10, 0, 20) must come from sorting.
			Level top = AddLevel(doc, "Cobertura", 20);
			Level ground = AddLevel(doc, "Térreo", 0);
			Level first = AddLevel(doc, "Pavimento 1", 10);
			Level basement = AddLevel(doc, "Subsolo", -10);
			DocInfo.Init(CommandData(doc));

			Assert.Equal(new[] { basement, ground, top }, LevelSelection.GetRemainingLevels(first));
		}

		[Fact]
		public void SelectionFilterAdmitsLevelsOnly()
		{
			SelectionFilter filter = new SelectionFilter(BuiltInCategory.OST_Levels);

			Assert.True(filter.AllowElement(new Level()));
			Assert.False(filter.AllowElement(new Wall { Category = new Category(BuiltInCategory.OST_Walls) }));
			// An element with no category set is rejected too.
			Assert.False(filter.AllowElement(new Element()));
		}

		[Fact]
		public void RequestIsTakenOnce()
		{
			Request request = new Request();
			request.Make(RequestId.Ok);

			Assert.Equal(RequestId.Ok, request.Take());
			Assert.Equal(RequestId.Invalid, request.Take());
		}
	}
}
