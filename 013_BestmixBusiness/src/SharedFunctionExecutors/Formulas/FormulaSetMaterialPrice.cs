/*
 * Applies one or more material prices from a request to the edited formula. Each value goes in
 * turn through the private Execute, which branches on the material kind. A product or recipe base
 * gets an overlay price, copied to every included sub-formula that shares its base. An ingredient
 * price is handed to FormulaCalculatePricesHelper under a price-data domain key, with an optional
 * customer discount. The unit converter, discount collection and set of keys already written are
 * built once and shared by all values, and AfterPriceChange runs once at the end.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.Blobs.Customer;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Newtonsoft.Json;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction(nameof(FormulaSetMaterialPrice))]
public class FormulaSetMaterialPrice : BestmixSharedFunctionExecutor<Formula>
{
  public override async Task<FunctionResponse> Execute(FunctionArgument args)
  {
    FormulaCalculatePricesHelper formulaCalculatePricesHelper = new FormulaCalculatePricesHelper(this.BusinessServices);
    FormulaSetMaterialPriceArg arg = args.Json.FromJson<FormulaSetMaterialPriceArg>((JsonSerializerSettings) null);
    HashSet<string> priceDatadDomainKeysAlreadySet = new HashSet<string>();
    UnitConverter unitConverter = await formulaCalculatePricesHelper.GetUnitConverter();
    MaterialDiscountsCollection materialDiscountsCollection = (MaterialDiscountsCollection) null;
    // Discounts are read only when the entity is a Ration whose CustomerId is not -1; otherwise,
    // or when FormulaRelatedData is null, the collection stays null and no discount applies.
    if (this.Entity is Ration entity1 && entity1.CustomerId != -1)
      materialDiscountsCollection = this.Entity.FormulaRelatedData?.MaterialDiscountsForFormulaCustomer;
    // Values are awaited one after another because they share the key set: a later value that maps
    // to an already written price record is skipped.
    foreach (FormulaSetMaterialPriceArg.ValueArg valueArg in arg.ValueArgs)
      await this.Execute(formulaCalculatePricesHelper, arg, valueArg, priceDatadDomainKeysAlreadySet, materialDiscountsCollection, unitConverter);
    // Runs once after all values, passing through the request's ExecuteFinancialEquation flag.
    await formulaCalculatePricesHelper.AfterPriceChange(this.Entity, arg.ExecuteFinancialEquation);
    return FunctionResponse.Ok();
  }

  private async Task Execute(
    FormulaCalculatePricesHelper formulaCalculatePricesHelper,
    FormulaSetMaterialPriceArg arg,
    FormulaSetMaterialPriceArg.ValueArg valueArg,
    HashSet<string> alreadySetPriceDatas,
    MaterialDiscountsCollection? materialDiscounts,
    UnitConverter unitConverter)
  {
    NorrorelTypedId materialTypedId = valueArg.FormulaMaterial.MaterialTypedId;
    NorrorelTypedId materialParentFormulaTypedId = valueArg.FormulaMaterial.MaterialParentFormulaTypedId;
    double? visualPrice1 = valueArg.VisualPrice;
    string fieldName = arg.FieldName;
    bool setPricesToRevert = arg.SetPricesToRevert;
    // A nonzero price for the VisualPrice field is reduced by the parent formula's visual added
    // cost, e.g. 10 with an added cost of 2 becomes 8; a null or zero price, or any other field,
    // is kept as sent.
    if (fieldName == "VisualPrice" && visualPrice1.HasValue && visualPrice1.Value != 0.0)
    {
      Formula parentFormula = this.Entity.GetSelfOrSubFormula(materialParentFormulaTypedId);
      if (parentFormula.VisualAddedCost.HasValue)
        visualPrice1 -= parentFormula.VisualAddedCost;
    }
    // This runs once per value, so a request with several values repeats it on the entity.
    if (setPricesToRevert)
      formulaCalculatePricesHelper.SetPricesToRevert(this.Entity);
    // An ingredient's price belongs to its parent formula; a product or recipe base is itself a
    // sub-formula and serves as its own base.
    NorrorelTypedId baseFormulaTypedId = materialTypedId.IsIngredient() ? materialParentFormulaTypedId : materialTypedId;
    Formula selfOrSubFormula = this.Entity.GetSelfOrSubFormula(baseFormulaTypedId);
    int? ingredientPricelistId = selfOrSubFormula.IngredientPricelistId;
    // The pricelist check comes before the branch, so product and recipe-base prices also throw
    // here even though those paths never read the pricelist.
    if (!ingredientPricelistId.HasValue)
      throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"No pricelist found for formula {selfOrSubFormula.Code}", innerException: (Exception) null);
    double? priceConverted;
    if (materialTypedId.IsProduct())
    {
      if (fieldName != "VisualPrice")
        throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Can only set product overlay price on product base", innerException: (Exception) null);
      WorkingDataSet workingDataSet = new WorkingDataSet(this.Context);
      List<Formula> source = new List<Formula>() { selfOrSubFormula };
      RelatedFormulasHelper formulasHelper = CreateRelatedFormulasHelper.Create(this.BusinessServices);
      NorrorelTypedId typedId = selfOrSubFormula.GetTypedId();
      NorrorelTypedId baseTypedId = formulasHelper.BaseTypedId(this.Entity, typedId);
      // Adds every other included sub-formula whose BaseTypedId equals this formula's, so all
      // copies sharing the base get the same overlay price.
      source.AddRange(this.Entity.IncludedSubFormulas.Where(x => !ReferenceEquals(x, selfOrSubFormula) && formulasHelper.BaseTypedId(this.Entity, x.GetTypedId()) == baseTypedId));
      // unitToBase is one price-weight unit expressed in base units; dividing by it gives a price
      // per base unit, e.g. 500 with 1 unit = 1000 base gives 0.5, which is then converted from
      // the working data set's currency id to the formula's.
      double? unitToBase = unitConverter.ConvertValueFromUnitToBase(new double?(1.0), workingDataSet.PriceWeightUnitId);
      priceConverted = unitConverter.ConvertValueFromUnitToUnit(visualPrice1 / unitToBase, workingDataSet.CurrencyId, selfOrSubFormula.CurrencyId);
      foreach (Formula formula in source)
      {
        formula.OverlayPrice = priceConverted;
        (formula as Product)!.OverlayPriceChanged = true;
      }
    }
    else if (materialTypedId.IsRecipeBase())
    {
      if (fieldName != "VisualPrice")
        throw new NorrorelException(NorrorelExceptionCode.ApiFunction, "Can only set recipe overlay price on product base", innerException: (Exception) null);
      if (!(selfOrSubFormula is RecipeBase))
        throw new NorrorelException(NorrorelExceptionCode.ApiFunction, $"invalid 'FormulaMaterialArg' object. Cannot set overlay price for formula {selfOrSubFormula.Code}", innerException: (Exception) null);
      WorkingDataSet workingDataSet = new WorkingDataSet(this.Context);
      List<Formula> source = new List<Formula>() { selfOrSubFormula };
      RelatedFormulasHelper formulasHelper = CreateRelatedFormulasHelper.Create(this.BusinessServices);
      NorrorelTypedId typedId = selfOrSubFormula.GetTypedId();
      NorrorelTypedId baseTypedId = formulasHelper.BaseTypedId(this.Entity, typedId);
      source.AddRange(this.Entity.IncludedSubFormulas.Where(x => !ReferenceEquals(x, selfOrSubFormula) && formulasHelper.BaseTypedId(this.Entity, x.GetTypedId()) == baseTypedId));
      double? unitToBase = unitConverter.ConvertValueFromUnitToBase(new double?(1.0), workingDataSet.PriceWeightUnitId);
      // Same per-base-unit division as for products, with no currency conversion.
      priceConverted = visualPrice1 / unitToBase;
      foreach (Formula formula in source)
      {
        formula.OverlayPrice = priceConverted;
        this.Entity.SetChangedSubFormula(formula.GetTypedId());
      }
    }
    else
    {
      // A material that is neither product, recipe base nor ingredient is left alone without
      // error.
      if (!materialTypedId.IsIngredient())
        return;
      int id = materialTypedId.Id;
      ingredientPricelistId = selfOrSubFormula.IngredientPricelistId;
      // The key picks one price record by pricelist, ingredient id, and the base formula's site
      // and customer.
      string domainKey = PriceData.CreateDomainKey(ingredientPricelistId.Value, id, selfOrSubFormula.SiteId, selfOrSubFormula.CustomerId);
      double? price1 = new double?();
      // The discount price stays null unless discounts exist, the helper allows them for this
      // formula, and one is found for this ingredient id.
      if (materialDiscounts.IsNotNullOrEmpty<MaterialDiscount>() && MaterialDiscountsHelper.CanApplyDiscount(this.Entity, selfOrSubFormula))
      {
        MaterialDiscount byMaterialId = materialDiscounts.Find(materialTypedId.Id);
        if (byMaterialId != null)
          price1 = formulaCalculatePricesHelper.GetPriceConverted(byMaterialId.Discount, byMaterialId.CurrencyId, unitConverter);
      }
      // The first value for a given key wins; later duplicates return here before anything is
      // written.
      if (!alreadySetPriceDatas.Add(domainKey))
        return;
      // The adjusted visual price, the discount price (possibly null) and the field name are
      // handed to the helper for this key.
      await formulaCalculatePricesHelper.SetChangedPriceWithDeletePermissionCheck(this.Entity, selfOrSubFormula, domainKey, visualPrice1, price1, fieldName);
    }
  }
}
