/*
 * Declares a contract nested in the generic composition view model for objects that carry a
 * constraint type from a NorrorelEnum subtype, plus an editable string of filter characters.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Frontend.ViewModels.Common.GridSortHandlers;
using Bestmix.Frontend.ViewModels.Dtos.Formulas;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces.Formulas;
using Caliburn.Micro;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
  public partial class FormulaCompositionControlViewModel<TFormula> : ViewModelBase, IFormulaCompositionControlViewModel, IHasEntity, IHandle<RecipeSwingHelper.SwingConstraintsChanged>, IHandle<RecipeSwingHelper.SwingUseConstraintsChanged>, INorrorelGridPasteContentHandler where TFormula : Formula
  {
    /// <summary>
    /// TEnum must derive from NorrorelEnum, so each implementer fixes which enum family its
    /// constraint type comes from.
    /// </summary>
    public interface IHasConstraint<TEnum> where TEnum : NorrorelEnum
    {
      string FilterCharacters { get; set; }
      /// <summary>
      /// Both getter and setter are required, so implementers must let the constraint type be
      /// changed after construction.
      /// </summary>
      TEnum TranslatedConstraintType { get; set; }
    }
  }
}
