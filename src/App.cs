using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using ImgRes = LevelManager.Properties.Resources;
using LevelManager.Auxiliar;

namespace LevelManager
{
	#region App Setup

	public partial class App : IExternalApplication
	{
		/// <summary>
		/// Set by OnStartup; the level deleter command uses it to show the window.
		/// </summary>
		public static App thisApp;
		public static LevelManagerUI window;

		/// <summary>
		/// Set by OnStartup before addRibbonItems builds the ribbon with it.
		/// </summary>
		public UIControlledApplication CachedUiCntrApp { get; private set; }

		/// <summary>
		/// Implement this method to implement the external application which should be called when 
		/// Revit starts before a file or default template is actually loaded.
		/// </summary>
		/// <param name="application">An object that is passed to the external application 
		/// which contains the controlled application.</param>
		/// <returns>Return the status of the external application. 
		/// A result of Succeeded means that the external application successfully started. 
		/// Cancelled can be used to signify that the user cancelled the external operation at 
		/// some point. 
		/// If false is returned then Revit should inform the user that the external application 
		/// failed to load.</returns>
		public Result OnStartup(UIControlledApplication application)
		{
			thisApp = this;
			CachedUiCntrApp = application;
			addRibbonItems();
			return Result.Succeeded;
		}

		/// <summary>
		/// Implement this method to implement the external application which should be called when 
		/// Revit is about to exit. 
		/// Any documents must have been closed before this method is called.
		/// </summary>
		/// <param name="application">An object that is passed to the external application 
		/// which contains the controlled application.</param>
		/// <returns>Return the status of the external application. 
		/// A result of Succeeded means that the external application successfully shutdown.
		/// Cancelled can be used to signify that the user cancelled an external operation at 
		/// some point. 
		/// If false is returned Revit should inform the user that the external application 
		/// failed to shutdown successfully.</returns>
		public Result OnShutdown(UIControlledApplication application)
		{
			return Result.Succeeded;
		}
	}

	#endregion

	#region Window

	partial class App
	{
		/// <summary>
		/// Shows the window modeless; its OK and Cancel reach RequestHandler through the external
		/// event, because the document can only be changed in Revit's API context.
		/// </summary>
		public void ShowWindow(List<Level> levels)
		{
			RequestHandler handler = new RequestHandler();
			ExternalEvent exEvent = ExternalEvent.Create(handler);
			window = new LevelManagerUI(exEvent, handler, levels);
			window.Show();
		}

		public void CloseWindow()
		{
			window.Dispose();
			window = null;
		}
	}

	#endregion

	#region Load Buttons

	partial class App
	{
		/// <summary>
		/// Both buttons load their command class by full type name from this assembly's path, so
		/// renaming LevelDeleter or SelectHostedElements or moving their namespace breaks the
		/// buttons. CreateRibbonTab fails if the tab already exists, so this must run once per
		/// session.
		/// </summary>
		public void addRibbonItems()
		{
			CachedUiCntrApp.CreateRibbonTab("Level Manager");
			RibbonPanel panel = CachedUiCntrApp.CreateRibbonPanel("Level Manager", "Level Manager");

			#region Level Deleter
			PushButtonData levelDeleterButtonData =
			new PushButtonData("Delete Level", "Delete Level", MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location, "LevelManager.LevelDeleter")
			{
				LargeImage = ImageToBitmapImage(ImgRes.LevelDeleterIcon),
				ToolTip = "Deleta nível selecionado e rehosteia elementos com host no nível deletado."
			};
			panel.AddItem(levelDeleterButtonData);
			#endregion
			
			#region Select Hosted Elements
			PushButtonData selectHostedElementsButtonData =
			new PushButtonData("Host Elements", "Host Elements", MethodBase.GetCurrentMethod().DeclaringType.Assembly.Location, "LevelManager.SelectHostedElements")
			{
				LargeImage = ImageToBitmapImage(ImgRes.SelectHostedElementsIcon),
				ToolTip = "Seleciona os elementos hosteados no nível selecionado."
			};
			panel.AddItem(selectHostedElementsButtonData);
			#endregion
		}
		
		/// <summary>
		/// Convert Image to BitmapImage for ribbon item
		/// </summary>
		/// <param name="img"></param>
		/// <returns></returns>
		public static BitmapImage ImageToBitmapImage(System.Drawing.Image img)
		{
			// The stream is not disposed because BitmapImage reads from it during EndInit.
			var stream = new MemoryStream();
			img.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
			// Rewinds after Save, otherwise the decoder would start reading at the end of the
			// stream and find no data.
			stream.Position = 0;
			var result = new BitmapImage();
			result.BeginInit();
			// OnLoad decodes the whole image during EndInit, so the bitmap does not depend on the
			// stream after this call.
			result.CacheOption = BitmapCacheOption.OnLoad;
			result.StreamSource = stream;
			result.EndInit();
			return result;
		}
	}

	#endregion
}
