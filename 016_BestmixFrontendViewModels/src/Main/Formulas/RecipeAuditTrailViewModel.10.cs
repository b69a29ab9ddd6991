using Norrorel.Framework.Core;
using Norrorel.Framework.Frontend.Interfaces.General;
using Norrorel.Framework.Frontend.Interfaces.InterfaceFunctions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.Calculation;
using Bestmix.Business.Helpers.RecipeRecalculation;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.Recipes;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Entities;
using Bestmix.Domain.Helpers;
using Bestmix.Frontend.ViewModels.Components.Equation;
using Bestmix.Frontend.ViewModels.Enum;
using Bestmix.Frontend.ViewModels.EventMessages;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Shared.Interfaces;
using Bestmix.Shared.Models.Recipe;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeAuditTrailViewModel : DialogViewModelBase, ICanConfirm, IAuditTrailViewModel
    {
    }
}
