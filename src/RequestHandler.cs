/*
 * Runs in Revit's API context when the window raises its external event: it takes the pending
 * request, rehosts elements on Ok, and closes the window on Ok or Cancel.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using LevelManager.Auxiliar;

namespace LevelManager
{
	/// <summary>
	/// RequestHandler class
	/// </summary>
	public class RequestHandler : IExternalEventHandler
	{
		public Request Request { get; } = new Request();

		public void Execute(UIApplication app)
		{
			switch (this.Request.Take())
			{
				// Invalid means no request is pending, so nothing happens and the window stays
				// open.
				case RequestId.Invalid:
					return;
				case RequestId.Ok:
					OperationSuccess();
					break;
				case RequestId.Cancel:
					OperationCanceled();
					break;
				default:
					TaskDialog.Show("Warning", "No valid request has been taken");
					break;
			}
		}

		public string GetName()
		{
			return "Level Manager External Event";
		}

		#region Remove Methods

		private void OperationCanceled()
		{
			App.thisApp.CloseWindow();
		}

		private void OperationSuccess()
		{
			LevelHostManager.RehostManager();
			App.thisApp.CloseWindow();
		}

		#endregion
	}
}
