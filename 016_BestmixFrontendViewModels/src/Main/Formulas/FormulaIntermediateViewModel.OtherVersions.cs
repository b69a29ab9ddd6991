// SetIngredientPriceAndUnit of another generation of FormulaIntermediateViewModel: it runs a shared function
// SetIngredientPriceAndUnit that exists nowhere (not in 003's SharedFunction catalogue, no executor in 013) and reads an
// `ingredient` that is declared nowhere in the class. Nothing calls it, so it was moved here unchanged from
// FormulaIntermediateViewModel.EntitySetters.cs and this file is left out of the build.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Main.Ingredients;
using Bestmix.Frontend.ViewModels.Startup;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using DevExpress.Xpf.Docking;

namespace Bestmix.Frontend.ViewModels.Main.Formulas;

public partial class FormulaIntermediateViewModel<TFormula> : ViewModelBase, IHasEntity<TFormula>, IHasEntityWithPermissionVersion where TFormula : Formula
{
    public async Task SetIngredientPriceAndUnit(double? x)
    {
        await ViewModel.ExecuteSharedFunction<TFormula>(SharedFunction.SetIngredientPriceAndUnit, Entity,
            new FunctionArgument().WithDouble(x).WithString(ingredient?.Unit));
        PriceListChanged = true;
    }
}
