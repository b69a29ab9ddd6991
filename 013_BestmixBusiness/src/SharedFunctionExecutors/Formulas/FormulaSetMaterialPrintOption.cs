/*
 * Sets a print option name on the main-material info records for one material, in the formula that
 * holds it and in its related formulas. All records live in the edited entity's MainMaterialInfos
 * and are told apart by a domain key. The key is built from the material's type name and id, a
 * concentrate flag, and for ordinary sub-formulas their id and material type name. An existing
 * record is updated in place, and a missing one is created and added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Domain;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetMaterialPrintOption))]
public class FormulaSetMaterialPrintOption : BestmixSharedFunctionExecutor<Formula>
{
  public override Task<FunctionResponse> Execute(FunctionArgument args)
  {
    FormulaSetMaterialPrintOptionArg printOptionArg = args.Json.FromJson<FormulaSetMaterialPrintOptionArg>((JsonSerializerSettings) null);
    NorrorelTypedId materialParentFormulaTypedId = printOptionArg.FormulaMaterialArg.MaterialParentFormulaTypedId;
    NorrorelTypedId materialTypedId = printOptionArg.FormulaMaterialArg.MaterialTypedId;
    bool flag = printOptionArg.FormulaMaterialArg.IsConcentrate;
    string printOptionTypeName = printOptionArg.PrintOptionTypeName;
    // A concentrate material addressed on the entity itself is moved to the first included
    // concentrate sub-formula, if any, so related formulas are resolved from there.
    if (flag && materialParentFormulaTypedId == this.Entity.GetTypedId())
      materialParentFormulaTypedId = this.Entity.IncludedSubFormulas.FirstOrDefault<RecipeBase>(x => x.IsConcentrate)?.GetTypedId() ?? materialParentFormulaTypedId;
    RelatedFormulasHelper formulasHelper = CreateRelatedFormulasHelper.Create(this.BusinessServices);
    List<(NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe)> tupleList1 = formulasHelper.DetermineRelatedFormulas(this.Entity, materialParentFormulaTypedId, flag);
    // Null for ingredients; for a formula material it lists the related copies used below to map
    // the material per target.
    List<(NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe)> tupleList2 = materialTypedId.IsIngredient() ? null : formulasHelper.DetermineRelatedFormulas(this.Entity, materialTypedId, flag);
    foreach ((NorrorelTypedId TypedId, bool IsConcentrate, bool IsRecipe) t in tupleList1)
    {
      NorrorelTypedId typedId = t.TypedId;
      Formula selfOrSubFormula = this.Entity.GetSelfOrSubFormula(typedId);
      int? formulaId;
      // The formula id is null for the entity itself and for any concentrate, so those records
      // share one key per material; other sub-formulas get their own id and material type name in
      // the key.
      if (!(typedId == this.Entity.GetTypedId()))
        formulaId = new int?(selfOrSubFormula.Id);
      else
        formulaId = new int?();
      if (selfOrSubFormula.IsConcentrate)
        formulaId = new int?();
      string materialTypeName = formulaId.HasValue ? selfOrSubFormula.MaterialTypeName : (string) null;
      // From here flag holds each target's own concentrate value; both lists were already built
      // with the request's value.
      flag = t.IsConcentrate;
      NorrorelTypedId norrorelTypedId = materialTypedId;
      if (tupleList2 != null)
        norrorelTypedId = selfOrSubFormula.MaterialConstraints.Join(tupleList2, x => x.MaterialTypedId, x => x.TypedId, (_, y) => y.TypedId).FirstOrDefault() ?? materialTypedId;
      string key = new MainMaterialInfo(norrorelTypedId.DomainTypeName, norrorelTypedId.Id, flag, materialTypeName, formulaId).DomainKey;
      MainMaterialInfo? mainMaterialInfo = this.Entity.MainMaterialInfos.GetByDomainKey(key);
      // A match only has its print option replaced; otherwise a record with the same key fields is
      // added.
      if (mainMaterialInfo != null)
      {
        mainMaterialInfo.PrintOptionName = printOptionTypeName;
        continue;
      }
      MainMaterialInfo instance = new MainMaterialInfo(norrorelTypedId.DomainTypeName, norrorelTypedId.Id, flag, materialTypeName, formulaId);
      instance.PrintOptionName = printOptionTypeName;
      this.Entity.MainMaterialInfos.Add(instance);
    }
    return FunctionResponse.OkTask();
  }
}
