/*
 * Modeless window that shows the level being deleted with its hosted element count and lists the
 * remaining levels as radio buttons. OK stores the chosen level in LevelHostManager.newLevel and
 * raises the external event with Ok; Cancel raises it with Cancel. The handler then runs in
 * Revit's API context and closes the window through App.CloseWindow, which calls Dispose.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Autodesk.Revit.DB;
using LevelManager.Auxiliar;

namespace LevelManager
{
	/// <summary>
	/// Interaction logic for LevelManagerUI.xaml
	/// </summary>
	public partial class LevelManagerUI : Window, IDisposable
	{
		/// <summary>
		/// Buttons are built in this list's order, so a checked button's index maps straight back
		/// to its level here.
		/// </summary>
		private List<Level> levelList;
		private RequestHandler windowHandler;
		private ExternalEvent windowExternalEvent;

		public LevelManagerUI(ExternalEvent exEvent, RequestHandler handler, List<Level> levels)
		{
			InitializeComponent();

			windowHandler = handler;
			windowExternalEvent = exEvent;
			levelList = levels;

			// LevelHostManager.oldLevel must already hold the level to delete; the deleter command
			// sets it before showing this window.
			CreateUIDeletedLevel(LevelHostManager.oldLevel);
			CreateRadioButtons(levelList);
		}

		#region UI Methods

		private void CreateUIDeletedLevel(Level level)
		{
			//Cria e substitui o nome do nivel deletado
			string levelName = CreateUILevelName(level);
			deletedLevelText.Text = levelName;

			//Cria e substitui número de elementos do nível deletado 
			int numElements = LevelHostManager.GetElementsHostedAtLevel(level, false).Count;
			numOfElementsText.Text = "Elementos: " + numElements.ToString();
		}

		private void CreateRadioButtons(List<Level> levels)
		{
			foreach (var item in levels)
			{
				string levelName = CreateUILevelName(item);
				bool isChecked = false;
				// Only the first level starts checked; GetRemainingLevels sorts by elevation, so
				// that is the lowest remaining level.
				if (levels.IndexOf(item) == 0)
				{
					isChecked = true;
				}

				RadioButton radioButton = new RadioButton()
				{
					Style = FindResource(typeof(System.Windows.Controls.Primitives.ToggleButton)) as Style,
					Content = levelName,
					HorizontalContentAlignment = HorizontalAlignment.Left,
					HorizontalAlignment = HorizontalAlignment.Stretch,
					Padding = new Thickness(5, 0, 0, 0),
					Height = 25,
					Background = Brushes.White,
					Foreground = Brushes.Black,
					BorderThickness = new Thickness(0, 0, 0, 0),
					IsChecked = isChecked,
				};

				levelsStackPanel.Children.Add(radioButton); //Cria radio buttons
			}
		}

		private string CreateUILevelName(Level level)
		{
			// Elevation comes in internal units and is shown in metres with two decimals, e.g. an
			// elevation of 3 m gives "(3.00m) " before the name.
			double levelElev = UnitUtils.ConvertFromInternalUnits(level.Elevation, UnitTypeId.Meters);
			string levelElevString = string.Format("{0:0.00}", levelElev) + "m";
			string levelName = level.Name;
			string shortenedName = ReduceUILevelName(levelName);
			string uiLevelName = "(" + levelElevString + ") " + shortenedName;
			return uiLevelName;
		}

		private string ReduceUILevelName(string levelName)
		{
			string shortenedLevelName;
			int cutLength = 27;

			if (IsAllUpper(levelName))
			{
				cutLength = 24;
			}

			// Long names keep cutLength minus 4 characters plus "...", e.g. a 30-character
			// mixed-case name shows 23 characters, and an all-caps one shows 20.
			if (levelName.Length > cutLength)
			{
				shortenedLevelName = levelName.Substring(0, cutLength - 4) + "...";
			}
			else
			{
				shortenedLevelName = levelName;
			}
			return shortenedLevelName;
		}

		/// <summary>
		/// Check if the string is all upper case
		/// </summary>
		/// <param name="input"></param>
		/// <returns></returns>
		private bool IsAllUpper(string input)
		{
			for (int i = 0; i < input.Length; i++)
			{
				// Non-letters are skipped, so a name with no letters, or an empty one, counts as
				// all upper case.
				if (Char.IsLetter(input[i]) &&
					!Char.IsUpper(input[i]))
					return false;
			}

			return true;
		}

		#endregion

		#region Window Events

		private void OKButton_Click(object sender, RoutedEventArgs e)
		{
			// Falls back to index 0 when no button is checked.
			int index = GetIndexOfSelectedRadioButton();
			LevelHostManager.newLevel = levelList[index];
			MakeRequest(RequestId.Ok);
		}

		private int GetIndexOfSelectedRadioButton()
		{
			//Cria lista de radio buttons
			List<RadioButton> radioButtonList = levelsStackPanel.Children.OfType<RadioButton>().ToList();

			//Busca o radio button selecionado
			int selectedIndex = 0;
			foreach (var item in radioButtonList)
			{
				if (item.IsChecked == true)
				{
					selectedIndex = radioButtonList.IndexOf(item);
					break;
				}
			}
			return selectedIndex;
		}

		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			MakeRequest(RequestId.Cancel);
		}

		#endregion

		#region IDisposable

		private void MakeRequest(RequestId request)
		{
			windowHandler.Request.Make(request);
			// Raise only queues the handler; Revit runs it later in API context, not inside this
			// click.
			windowExternalEvent.Raise();
		}

		/// <summary>
		/// Dispose method to clean up resources
		/// </summary>
		public void Dispose()
		{
			// Dispose of managed resources
			windowExternalEvent.Dispose();

			// Set managed objects to null
			windowExternalEvent = null;
			windowHandler = null;
			levelList = null;
			Close();
		}
		#endregion
	}
}
