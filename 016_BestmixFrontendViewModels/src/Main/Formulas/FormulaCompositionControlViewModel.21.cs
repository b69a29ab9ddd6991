using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Converter;
using Norrorel.Framework.Core;
using Norrorel.Framework.Core.Classes;
using Norrorel.Framework.Frontend.Behaviours;
using Norrorel.Framework.Frontend.Behaviours.BehaviourParams;
using Norrorel.Framework.Frontend.Behaviours.BehaviourParams.Command;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Collections;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.ContainerModel;
using Norrorel.Framework.Frontend.ContainerModel.Interfaces;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.MessageTypes;
using Norrorel.Framework.Frontend.Services.Dispatchers;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Mapping;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Frontend.ViewModels.Common.FormPopupViewModels;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Constants;
using Bestmix.Frontend.ViewModels.Converters;
using Bestmix.Frontend.ViewModels.Dtos.DataGrid;
using Bestmix.Frontend.ViewModels.Dtos.DataGrid.Formulas.RecipeMix;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Dtos.Formulas.Constants;
using Bestmix.Frontend.ViewModels.Dtos.Formulas.RecipeMix;
using Bestmix.Frontend.ViewModels.Factories;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Common;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Bestmix.Frontend.ViewModels.Messages.Formulas;
using Bestmix.Frontend.ViewModels.Messages.Ingredients;
using Bestmix.Frontend.ViewModels.Resources;
using Bestmix.Frontend.ViewModels.Services.DataGrid.Interfaces;
using Bestmix.Frontend.ViewModels.Services.DataGrid.Recipe;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
  {
    /// <summary>
    /// Nested in a generic class, so each TFormula gets its own distinct constructed interface
    /// type; implementations must match the TFormula of the view model they are used with.
    /// </summary>
    public interface IHasConstraint<TEnum> where TEnum : NorrorelEnum
    {
      string FilterCharacters { get; set; }
      TEnum TranslatedConstraintType { get; set; }
    }
  }
}
