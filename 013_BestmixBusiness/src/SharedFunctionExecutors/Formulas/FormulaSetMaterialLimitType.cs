/*
 * Sets or clears the limit type on one material's constraint, in the formula that holds the
 * material and in each formula that RelatedFormulasHelper lists as related to it within the edited
 * entity. When the material is itself a formula rather than an ingredient, its own related set
 * maps it to the copy that each target formula actually constrains. A missing constraint is
 * created only when a limit is being set. Each formula that gets a value is marked changed on the
 * entity.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetMaterialLimitType))]
public class FormulaSetMaterialLimitType : BestmixSharedFunctionExecutor<Formula>
{
  public override Task<FunctionResponse> Execute(FunctionArgument args)
  {
    FormulaSetMaterialLimitTypeArg p = args.Json.FromJson<FormulaSetMaterialLimitTypeArg>((JsonSerializerSettings) null);
    NorrorelTypedId materialParentFormulaTypedId = p.FormulaMaterialArg.MaterialParentFormulaTypedId;
    NorrorelTypedId materialTypedId = p.FormulaMaterialArg.MaterialTypedId;
    int? limitTypeId = p.LimitTypeId;
    bool flag = false;
    FormulaHelper formulaHelper = new FormulaHelper(this.BusinessServices);
    RelatedFormulasHelper relatedFormulasHelper = CreateRelatedFormulasHelper.Create(this.BusinessServices);
    Formula entity = this.Entity;
    NorrorelTypedId itemParent = materialParentFormulaTypedId;
    // Targets are the parent formula and its related formulas, as the helper returns them; the
    // concentrate flag passed here is false.
    List<(NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe)> tupleList1 = relatedFormulasHelper.DetermineRelatedFormulas(entity, itemParent, flag);
    // Ingredients need no mapping, so this stays null for them; for a formula material it lists
    // that material's related copies, used below to pick the one each target references.
    List<(NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe)> tupleList2 = materialTypedId.IsIngredient() ? null : relatedFormulasHelper.DetermineRelatedFormulas(this.Entity, materialTypedId, flag);
    foreach ((NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe) t in tupleList1)
    {
      NorrorelTypedId typedId = t.TypedId;
      bool isConcentrate = t.IsConcentrate;
      Formula selfOrSubFormula = this.Entity.GetSelfOrSubFormula(typedId);
      NorrorelTypedId norrorelTypedId = materialTypedId;
      if (tupleList2 != null)
        norrorelTypedId = selfOrSubFormula.MaterialConstraints.Join(tupleList2, x => x.MaterialTypedId, x => x.TypedId, (_, y) => y.TypedId).FirstOrDefault() ?? materialTypedId;
      // The lookup matches on both the material id and the target's concentrate flag, so the same
      // material can have separate constraints for concentrate and non-concentrate.
      MaterialConstraint materialConstraint = selfOrSubFormula.MaterialConstraints.Find(norrorelTypedId, isConcentrate);
      if (materialConstraint == null)
      {
        // Clearing a limit on a material without a constraint skips only this formula, so later
        // related formulas are still handled.
        if (!limitTypeId.HasValue)
          continue;
        materialConstraint = new MaterialConstraint(norrorelTypedId, isConcentrate)
        {
          ConstraintTypeName = (isConcentrate || (object) selfOrSubFormula == (object) this.Entity ? BestmixFormulaMaterialConstraintType.Amount : BestmixFormulaMaterialConstraintType.AmountRecipe).Name,
          Use = true
        };
        selfOrSubFormula.MaterialConstraints.Add(materialConstraint);
      }
      // A null limitTypeId only reaches this line for a constraint that already exists, where it
      // clears the limit.
      materialConstraint.LimitTypeId = limitTypeId;
      // The target is flagged as changed even when the new limit equals the old one, since no
      // comparison is made.
      this.Entity.SetChangedSubFormula(selfOrSubFormula.GetTypedId());
    }
    return FunctionResponse.OkTask();
  }
}
