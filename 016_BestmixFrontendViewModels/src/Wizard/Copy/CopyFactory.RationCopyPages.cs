/*
 * Builds the ordered list of wizard pages for copying a Ration, and a filter that narrows which
 * existing formulas can receive the copy. It first asks the server, through a shared function on
 * the target entity, whether the source holds only customer base materials. That flag decides
 * whether the copy-allowed check stops the wizard, and is also passed to the target-selection and
 * field-editing pages. The copy method then chooses between a target-selection page and a template
 * page. ExtendFilterWithSubRecipeIds adds to that target filter before the selection page receives
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Wizard;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.ViewModels.Interfaces;
using Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic;

namespace Bestmix.Frontend.ViewModels.Wizard.Copy
{
  public partial class CopyFactory
  {
    private async Task<List<IWizardPageViewModel>> CreateRationCopyPages<TDomain, TList>(FormulaCopyContext<Bestmix.Domain.DomainObjects.Formulas.Ration> copyContext)
      where TDomain : class, IDomainObject, new()
      where TList : class, IListObject, IHasCustomer, IListFormula, IHasDomainSubType
    {
      FormulaCheckForCustomerSpecificArg formulaCheckForCustomerSpecificArg = new Bestmix.Domain.FunctionArguments.Formulas.FormulaCheckForCustomerSpecificArg(copyContext.SourceEntity.GetTypedId());
      // The shared function replies with the same argument type serialized as JSON, so the result
      // is read back into FormulaCheckForCustomerSpecificArg to get the computed flag.
      FunctionResponse response = await this.ViewModel.ExecuteSharedFunction<Bestmix.Domain.DomainObjects.Formulas.Ration>(SharedFunction.FormulaCheckForCustomerSpecific, copyContext.TargetEntity, formulaCheckForCustomerSpecificArg);
      FormulaCheckForCustomerSpecificArg checkResult = response.Result.Json.FromJson<Bestmix.Domain.FunctionArguments.Formulas.FormulaCheckForCustomerSpecificArg>();
      bool containsOnlyCustomerBaseMaterials = checkResult.ContainsOnlyCustomerBaseMaterials;
      // When this check returns true, no pages are built and the caller receives null instead of a
      // list.
      if (await this.CheckIfCopyAllowed<Bestmix.Domain.DomainObjects.Formulas.Ration>(copyContext, containsOnlyCustomerBaseMaterials))
      {
        return null;
      }
      // A title is produced only for the save-as flow; otherwise null is passed on to the
      // field-editing page.
      NorrorelTranslateToken titleToken = ((this.SaveAsSourceEntity == null) ? null : BestmixToken.UILabel_SaveAsNewEntity.WithParamsToLower(BestmixDomainType.Ration.TranslateToken.TokenTranslatedValue));
      List<IWizardPageViewModel> pages = new List<IWizardPageViewModel>();
      // The selective page comes first, and only for selective copies that create a new formula
      // (plain or customer-specific).
      if (copyContext.IsSelectiveCopy && (copyContext.CopyMethod == CopyMethod.CopyToNew || copyContext.CopyMethod == CopyMethod.CopyToNewCustomerSpecific))
      {
        pages.Add(new Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas.SelectiveFormulaViewModel<Bestmix.Domain.DomainObjects.Formulas.Ration>(copyContext));
      }
      if (copyContext.CopyMethod == CopyMethod.CopyToExisting)
      {
        NorrorelFilter<TList> entityFilter = CommonFilters.CreateCustomerFilter<TList>((IHasCustomer)copyContext.SourceEntity, false);
        // For CConly copies the only extra condition is that the target is formulated as a
        // concentrate, so the source itself and formulas of other subtypes stay selectable.
        if (copyContext.CustomCopyType == CustomCopyType.CConly)
        {
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => (object)x.FormulateAsConcentrate, NorrorelFilterOperator.Equal, true);
        }
        else
        {
          // Otherwise every condition is ANDed: the target must not be the source itself, must
          // share its domain subtype, and must match its concentrate setting.
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => (object)x.Id, NorrorelFilterOperator.NotEqual, copyContext.SourceEntity.Id);
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => ((IHasDomainSubType)x).DomainSubTypeName, NorrorelFilterOperator.Equal, ((IHasDomainSubType)copyContext.SourceEntity).DomainSubTypeName);
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => (object)x.FormulateAsConcentrate, NorrorelFilterOperator.Equal, ((IListFormula)copyContext.SourceEntity).FormulateAsConcentrate);
        }
        // The sub-recipe exclusions must be added before the filter is handed to the selection
        // page.
        await this.ExtendFilterWithSubRecipeIds(copyContext.SourceEntity, entityFilter);
        pages.Add(new Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas.SelectFormulaToCopyToViewModel<Bestmix.Domain.DomainObjects.Formulas.Ration, TList>(copyContext, this.ViewModel.TabManager, entityFilter, this._entityLockHelper, containsOnlyCustomerBaseMaterials));
      }
      // This is the exact complement of the branch above, so each flow gets either the
      // target-selection page or the template page, never both.
      if (copyContext.CopyMethod != CopyMethod.CopyToExisting)
      {
        // The set holds one permission version name: General when the method carries the CopyToNew
        // or SaveAs flag, otherwise Customer, which limits the templates offered.
        HashSet<string> hashSet = new HashSet<string>
        {
          copyContext.CopyMethod.HasFlag(CopyMethod.CopyToNew) || copyContext.CopyMethod.HasFlag(CopyMethod.SaveAs)
            ? HasCustomerPermissionVersion.General.Name
            : HasCustomerPermissionVersion.Customer.Name
        };
        pages.Add(new Bestmix.Frontend.ViewModels.Wizard.Generic.SelectFormulaTemplateViewModel<Bestmix.Domain.DomainObjects.Formulas.Ration, ListRationTemplate>(copyContext.TargetEntity, (Bestmix.Domain.DomainObjects.Formulas.Ration x) => x.RationTemplate, hashSet, copyContext.CustomCopyType == CustomCopyType.CConly));
      }
      // The field-editing page is always added last, whatever the copy method.
      pages.Add(new Bestmix.Frontend.ViewModels.Wizard.Copy.Formulas.ChangeFormulaFieldsViewModel<Bestmix.Domain.DomainObjects.Formulas.Ration>(copyContext, titleToken, containsOnlyCustomerBaseMaterials));
      return await Task.FromResult(pages);
    }

    /// <summary>
    /// Adds one AND NotEqual condition on Id for each sub-recipe id the server reports for the
    /// source, so those formulas drop out of the target list. If the server returns an empty list,
    /// the filter is left unchanged.
    /// </summary>
    private async Task ExtendFilterWithSubRecipeIds<TList>(IListObject sourceEntity, NorrorelFilter<TList> entityFilter) where TList : class, IListObject
    {
      if (sourceEntity.GetMappedDomainType().Name == BestmixDomainType.Recipe.Name)
      {
        // The server call differs by source type: recipes and rations use separate API functions,
        // and each is given a single-element id list holding the source id.
        FunctionResponse response = await this.ViewModel.ExecuteFunction(ApiFunction.GetSubRecipeIdsForRecipes, new Bestmix.Domain.DomainObjects.Formulas.Recipe(), new FunctionArgument().WithIntList(new List<int> { sourceEntity.Id }));
        foreach (int subRecipeId in response.Result.Json.FromJson<List<MaterialWithParent>>().Select((MaterialWithParent x) => x.MaterialId))
        {
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => (object)x.Id, NorrorelFilterOperator.NotEqual, subRecipeId);
        }
      }
      else if (sourceEntity.GetMappedDomainType().Name == BestmixDomainType.Ration.Name)
      {
        FunctionResponse response = await this.ViewModel.ExecuteFunction(ApiFunction.GetSubRecipeIdsForRations, new Bestmix.Domain.DomainObjects.Formulas.Ration(), new FunctionArgument().WithIntList(new List<int> { sourceEntity.Id }));
        foreach (int subRecipeId in response.Result.Json.FromJson<List<MaterialWithParent>>().Select((MaterialWithParent x) => x.MaterialId))
        {
          entityFilter.AddFilterField(NorrorelBooleanOperator.AND, (TList x) => (object)x.Id, NorrorelFilterOperator.NotEqual, subRecipeId);
        }
      }
      else
      {
        // Any source type other than Recipe or Ration raises an exception rather than leaving the
        // filter unextended.
        throw new NotImplementedException("DomainType " + sourceEntity.GetMappedDomainType().Name + " is not expected in ExtendFilterWithSubRecipeIds for CopyToExisting.");
      }
    }
  }
}
