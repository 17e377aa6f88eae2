using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.UI.Selection;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.Exceptions;

namespace LevelManager
{
	/// <summary>
	/// Revit Level Deleter External Command
	/// </summary>
	[TransactionAttribute(TransactionMode.Manual)]
	[RegenerationAttribute(RegenerationOption.Manual)]
	public class LevelDeleter : IExternalCommand
	{
		/// <summary>
		/// Any failure or cancellation before the window opens leaves the document unchanged. The
		/// actual deletion and rehosting run later, from the window's external event.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			DocInfo.Init(commandData);
			
			try
			{
				//Verifica se a deleção é viável (ao menos 2 níveis no projeto)
				VerifyDeletionViability();
				
				//Pede ao usuário para selecionar o nível que será deletado
				Level selLev = LevelSelection.SelectLevel();
				
				//Armazena o nível deletado no Level Host Manager (para rehost futuro)
				LevelHostManager.oldLevel = selLev;

				//Caso exista alguma vista no nível que será deletado pergunta se o usuário de prosseguir ou cancelar
				WarningDependentViews(selLev);
				
				//Cria lista de níveis restantes do projeto
				List<Level> revLevsList = LevelSelection.GetRemainingLevels(selLev);
				//Mostra o WindowUI
				App.thisApp.ShowWindow(revLevsList);
				// Succeeded only means the window was shown; the user can still cancel from it.
				return Result.Succeeded;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
			{
				return Result.Cancelled;
			}
			catch (System.OperationCanceledException)
			{
				return Result.Cancelled;
			}
			catch (NotEnoughLevelsException e)
			{
				message = e.Message;
				return Result.Failed;
			}
			catch (Exception e)
			{
				message = e.Message;
				return Result.Failed;
			}
		}

		/// <summary>
		/// Deleting a level requires at least one other level as the rehost target, so 0 or 1
		/// levels are rejected with a message for each case.
		/// </summary>
		private static void VerifyDeletionViability()
		{
			FilteredElementCollector collector = new FilteredElementCollector(DocInfo.Doc);
			List<Element> levelsRevit = collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Levels).ToList();

			if (levelsRevit.Count < 2)
			{
				string errorMsg;

				switch (levelsRevit.Count)
				{
					case 0:
						errorMsg = "Level Manager: Não existem níveis no projeto.";
						break;
					case 1:
						errorMsg = "Level Manager: Não é possível deletar o único nível do projeto.";
						break;
					// Cannot be reached, because the surrounding check only allows counts of 0 and
					// 1.
					default:
						errorMsg = "Level Manager: Erro desconhecido.";
						break;
				}
				throw new NotEnoughLevelsException(errorMsg);
			}
		}

		/// <summary>
		/// If the user chooses Cancel, this throws and ends the command before any change is made.
		/// If there are no dependent views, no dialog is shown.
		/// </summary>
		private static void WarningDependentViews(Level level)
		{
			List<View> dependentViews = CollectDependentViews(level);
			if (dependentViews != null && dependentViews.Count > 0)
			{
				string listDepView = string.Empty; //Lista de vistas que serão deletadas
				int dvCount = dependentViews.Count; //Número de vistas que serão deletadas

				// The last entry gets no trailing newline, so the dialog text does not end with a
				// blank line.
				for (int i = 0; i < dvCount; i++)
				{
					string viewType = dependentViews[i].ViewType.ToString();
					string value = (i + 1).ToString() + ") ";
					if (i == dvCount - 1)
					{
						listDepView = listDepView + value + viewType + ": " + dependentViews[i].Name;
					}
					else
					{
						listDepView = listDepView + value + viewType + ": " + dependentViews[i].Name + Environment.NewLine;
					}
				}
				//Mostra TaskDialog com o aviso sobre a deleção de vistas
				TaskDialogResult result = TaskDialog.Show("Warning",
					"As vistas abaixo serão deletadas" + Environment.NewLine + listDepView,
					 TaskDialogCommonButtons.Ok | TaskDialogCommonButtons.Cancel);

				//Verifica se o usuário prosseguiu ou cancelou o procedimento
				if (result == TaskDialogResult.Cancel)
				{
					throw new System.OperationCanceledException();
				}
			}
		}

		/// <summary>
		/// Only plan views whose GenLevel is this level are collected. Views with no generating
		/// level, such as sections, are skipped.
		/// </summary>
		private static List<View> CollectDependentViews(Level level)
		{
			FilteredElementCollector collector = new FilteredElementCollector(DocInfo.Doc);
			var allViewsRevit = collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Views).ToElements();

			//Cria coleção de plantas baixas hosteadas no nível atual
			List<View> viewsRevit = allViewsRevit.Cast<View>().Where(elem => elem is ViewPlan).Where(elem => elem.GenLevel != null && elem.GenLevel.Id == level.Id).ToList();

			return viewsRevit;
		}
	}
}
