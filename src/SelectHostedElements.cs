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
    /// Revit Select Hosted Elements External Command
    /// </summary>
    [TransactionAttribute(TransactionMode.ReadOnly)]
	public class SelectHostedElements : IExternalCommand
	{
		/// <summary>
		/// Opens no transaction, so it can only read the document and change the selection.
		/// </summary>
		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			DocInfo.Init(commandData);

			try
			{
				//Verifica se a seleção de elementos é viável (ao menos 1 nível no projeto)
				VerifySelectionViability();

				//Pede ao usuário para selecionar o nível para ser analisado
				Level selLev = LevelSelection.SelectLevel();

				//Seleciona os elementos hosteados no nível selecionado
				List<ElementId> hostedElementIds = LevelHostManager.GetElementsHostedAtLevel(selLev, false);
				//Verifica se existe elementos hostados e se não mostra aviso para o usuário
				if (hostedElementIds.Count == 0)
				{
					TaskDialog.Show("Warning", "Não existem elementos hosteados no nível selecionado.");
				}
				else
				{
					//Seleciona os elementos hosteados
					DocInfo.UIDoc.Selection.SetElementIds(hostedElementIds);
				}


				return Result.Succeeded;
			}
			catch (Autodesk.Revit.Exceptions.OperationCanceledException)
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
		/// Unlike deletion, a single level is enough here, because nothing is removed.
		/// </summary>
		private static void VerifySelectionViability()
		{
			FilteredElementCollector collector = new FilteredElementCollector(DocInfo.Doc);
			List<Element> levelsRevit = collector.WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_Levels).ToList();

			if (levelsRevit.Count == 0)
			{
				throw new NotEnoughLevelsException("Level Manager: Não existem níveis no projeto.");
			}
		}
	}
}
