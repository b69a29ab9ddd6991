/*
 * Wires connector settings into the application settings form. The Add…Lookup methods register
 * cross-reference table lookups for the MyAFZ, MyCVB and MyFeedPrint connectors. Each one
 * delegates to the shared AddCrossReferenceTableLookup helper with a table type name, field token,
 * property selector, id name, connector name, plural token, hint label, a number and a read-only
 * flag. The Set… handlers copy each edited value straight into WorkingCopy, the state they all
 * share, and return an already completed task. MyFeedPrint lookups read
 * WorkingCopy.MyFeedPrintEnvironment when they are added, and SetMyFeedPrintEnvironment later
 * toggles those fields through SetMyFeedPrintFieldsReadOnly.
 */
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Accordion;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    #region Cross reference lookups
    /// <summary>
    /// The selector reaches through MyAfzConnectorCrossReferenceTables, so that container must be
    /// set on the edited settings. The last argument is the constant false, so unlike the
    /// MyFeedPrint lookups the read-only state does not depend on any environment value.
    /// </summary>
    private void AddMyAfzNutrientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name, BestmixToken.Field_Nutrient, x => x.MyAfzConnectorCrossReferenceTables.NutrientCrossReference, "NutrientCrossReferenceId", BestmixConnectorType.MyAFZ.Name, BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }

    /// <summary>
    /// Same argument pattern as the MyAFZ nutrient lookup; only the table type, field token,
    /// selector, id name and plural token change.
    /// </summary>
    private void AddMyAfzUnitCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.UnitCrossReferenceTable.Name, BestmixToken.Field_Unit, x => x.MyAfzConnectorCrossReferenceTables.UnitCrossReference, "UnitCrossReferenceId", BestmixConnectorType.MyAFZ.Name, BestmixDomainType.Unit.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }
    #endregion

    #region Subscriptions
    /// <summary>
    /// Being async and awaiting a completed task, the method finishes synchronously, and any
    /// exception from the assignment ends up in the returned task rather than being thrown to the
    /// caller.
    /// </summary>
    private async Task SetMyCvbConnectorUrl(string x)
    {
        WorkingCopy.MyCvbConnectorUrl = x;

        await Task.CompletedTask;
    }

    private async Task SetMyCvbConnectorApiTenantGuid(string x)
    {
        WorkingCopy.MyCvbConnectorApiTenantGuid = x;

        await Task.CompletedTask;
    }

    private async Task SetMyCvbConnectorApiPersonalAccessToken(string x)
    {
        WorkingCopy.MyCvbConnectorApiPersonalAccessToken = x;

        await Task.CompletedTask;
    }
    #endregion

    #region Cross reference lookups
    /// <summary>
    /// The MyCVB lookups mirror the MyAFZ ones: they pass the MyCVB connector name, the shared
    /// connector hint label, 25 and false, and select through MyCvbConnectorCrossReferenceTables.
    /// </summary>
    private void AddMyCvbIngredientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, BestmixToken.Field_Ingredient, x => x.MyCvbConnectorCrossReferenceTables.IngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.MyCVB.Name, BestmixDomainType.Ingredient.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }

    private void AddMyCvbCustomerCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name, BestmixToken.Field_Customer, x => x.MyCvbConnectorCrossReferenceTables.CustomerCrossReference, "CustomerCrossReferenceId", BestmixConnectorType.MyCVB.Name, BestmixDomainType.Customer.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }

    private void AddMyCvbSiteCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name, BestmixToken.Field_Site, x => x.MyCvbConnectorCrossReferenceTables.SiteCrossReference, "SiteCrossReferenceId", BestmixConnectorType.MyCVB.Name, BestmixDomainType.Site.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }

    /// <summary>
    /// Uses the same table type and id name as the MyAFZ nutrient lookup; only the selector and the
    /// connector name differ.
    /// </summary>
    private void AddMyCvbNutrientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name, BestmixToken.Field_Nutrient, x => x.MyCvbConnectorCrossReferenceTables.NutrientCrossReference, "NutrientCrossReferenceId", BestmixConnectorType.MyCVB.Name, BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }

    private void AddMyCvbUnitCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> allRelationTables)
    {
        AddCrossReferenceTableLookup(ctx, allRelationTables, BestmixCrossReferenceTableType.UnitCrossReferenceTable.Name, BestmixToken.Field_Unit, x => x.MyCvbConnectorCrossReferenceTables.UnitCrossReference, "UnitCrossReferenceId", BestmixConnectorType.MyCVB.Name, BestmixDomainType.Unit.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false);
    }
    #endregion

    #region Subscriptions
    /// <summary>
    /// The environment is stored before the read-only switch, so the working copy already holds the
    /// new value when the fields are toggled. A null or empty argument passes true, which makes the
    /// fields read-only, while "prod" passes false and makes them editable. The Task&lt;bool&gt;
    /// result is returned as a plain Task, so callers see no value.
    /// </summary>
    private Task SetMyFeedPrintEnvironment(NorrorelFormContext<ApplicationSettings> ctx, string arg)
    {
        WorkingCopy.MyFeedPrintEnvironment = arg;
        SetMyFeedPrintFieldsReadOnly(ctx, arg.IsNullOrEmpty());

        return Task.FromResult(true);
    }

    /// <summary>
    /// Unlike SetMyFeedPrintEnvironment, changing the key does not touch any read-only state.
    /// </summary>
    private Task SetMyFeedPrintConnectorApiKey(string x)
    {
        WorkingCopy.MyFeedPrintConnectorApiKey = x;

        return Task.CompletedTask;
    }
    #endregion

    #region Subscriptions
    /// <summary>
    /// Clearing the selection passes null, so the stored unit system id becomes null rather than
    /// throwing.
    /// </summary>
    private Task SetMyFeedPrintUnitSystem(ListUnitSystem x)
    {
        WorkingCopy.MyFeedPrintUnitSystemId = x?.Id;

        return Task.CompletedTask;
    }
    #endregion

    #region Cross reference lookups
    /// <summary>
    /// The read-only flag is computed once, when the lookup is added: if MyFeedPrintEnvironment is
    /// empty at that moment, the lookup starts read-only. Later changes to the environment only
    /// reach it through SetMyFeedPrintEnvironment. This lookup passes null where most other lookups
    /// pass 25.
    /// </summary>
    private void AddMyFeedPrintIngredientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> ingredientCrossReferenceTables)
    {
        AddCrossReferenceTableLookup(ctx, ingredientCrossReferenceTables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, BestmixToken.Field_Ingredient, x => x.MyFeedPrintIngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.MyFeedPrint.Name, BestmixDomainType.Ingredient.TranslateTokenPlural, BestmixToken.UILabel_MyFeedPrint_CrossReference_ContaintsCodesOfEntitiesWhichAreKnown, null, WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty());
    }

    /// <summary>
    /// Follows the ingredient lookup's pattern, including null for the number and the
    /// environment-based read-only flag.
    /// </summary>
    private void AddMyFeedPrintOriginCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> originCrossReferenceTables)
    {
        AddCrossReferenceTableLookup(ctx, originCrossReferenceTables, BestmixCrossReferenceTableType.OriginCrossReferenceTable.Name, BestmixToken.Field_Origin, x => x.MyFeedPrintOriginCrossReference, "OriginCrossReferenceId", BestmixConnectorType.MyFeedPrint.Name, BestmixDomainType.Origin.TranslateTokenPlural, BestmixToken.UILabel_MyFeedPrint_CrossReference_ContaintsCodesOfEntitiesWhichAreKnown, null, WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty());
    }

    private void AddMyFeedPrintSiteCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> siteCrossReferenceTables)
    {
        AddCrossReferenceTableLookup(ctx, siteCrossReferenceTables, BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name, BestmixToken.Field_Site, x => x.MyFeedPrintSiteCrossReference, "SiteCrossReferenceId", BestmixConnectorType.MyFeedPrint.Name, BestmixDomainType.Site.TranslateTokenPlural, BestmixToken.UILabel_MyFeedPrint_CrossReference_ContaintsCodesOfEntitiesWhichAreKnown, null, WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty());
    }

    /// <summary>
    /// The input and result nutrient lookups use the same nutrient table type and plural token.
    /// They are told apart by field token, selector, id name and label; here the id name is
    /// "NutrientCrossReferenceId".
    /// </summary>
    private void AddMyFeedPrintInputNutrientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> inputNutrientCrossReferenceTables)
    {
        AddCrossReferenceTableLookup(ctx, inputNutrientCrossReferenceTables, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name, BestmixToken.Field_InputNutrient, x => x.MyFeedPrintInputNutrientCrossReference, "NutrientCrossReferenceId", BestmixConnectorType.MyFeedPrint.Name, BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixToken.UILabel_MyFeedPrint_InputNutrientCrossReference, 25, WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty());
    }

    /// <summary>
    /// Receives its tables under the parameter name inputNutrientCrossReferenceTables and passes
    /// them on unchanged. The id name "MyFeedPrintResultNutrientCrossReferenceId" differs from the
    /// input lookup's, so the two fields stay separate even though they share a table type.
    /// </summary>
    private void AddMyFeedPrintResultNutrientCrossReferenceLookup(NorrorelFormContext<ApplicationSettings> ctx, IEnumerable<ListCrossReferenceTable> inputNutrientCrossReferenceTables)
    {
        AddCrossReferenceTableLookup(ctx, inputNutrientCrossReferenceTables, BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name, BestmixToken.Field_ResultNutrient, x => x.MyFeedPrintResultNutrientCrossReference, "MyFeedPrintResultNutrientCrossReferenceId", BestmixConnectorType.MyFeedPrint.Name, BestmixDomainType.Nutrient.TranslateTokenPlural, BestmixToken.UILabel_MyFeedPrint_ResultNutrientCrossReference, 25, WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty());
    }

    /// <summary>
    /// Exact complement of IsLciaField for the same inputs. Enumerable.Contains uses the default
    /// string comparer, so the key match is ordinal and case-sensitive, and it scans the array
    /// linearly. A null lciaFields array throws ArgumentNullException.
    /// </summary>
    private static bool IsNotLciaField(string[] lciaFields, KeyValuePair<string, Action> x)
    {
        return !lciaFields.Contains(x.Key);
    }

    /// <summary>
    /// Matches the pair's key only; the Action value is ignored, so two entries with the same key
    /// classify the same way.
    /// </summary>
    private static bool IsLciaField(string[] lciaFields, KeyValuePair<string, Action> x)
    {
        return lciaFields.Contains(x.Key);
    }
    #endregion

    #region Subscriptions
    /// <summary>
    /// Stores the value exactly as given; no trimming or URL validation happens here.
    /// </summary>
    private Task SetExessConnectorUrl(string x)
    {
        WorkingCopy.ExessConnectorUrl = x;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Returns Task.FromResult(true) where the neighbouring setters return Task.CompletedTask;
    /// since the return type is Task, callers cannot observe the true.
    /// </summary>
    private Task SetExessConnectorGhsVersionName(string arg)
    {
        WorkingCopy.ExessConnectorGhsVersionName = arg;

        return Task.FromResult(true);
    }

    /// <summary>
    /// A null folder, such as a cleared selection, stores a null folder id.
    /// </summary>
    private Task SetExessConnectorFolder(ListFolder x)
    {
        WorkingCopy.ExessConnectorFolderId = x?.Id;

        return Task.CompletedTask;
    }
    #endregion

    #region Subscriptions
    /// <summary>
    /// Awaits a completed task, so the flag is written synchronously before the returned task
    /// completes.
    /// </summary>
    private async Task SetExessUsePrefixesForIngredient(bool x)
    {
        WorkingCopy.ExessUsePrefixesForIngredient = x;

        await Task.CompletedTask;
    }
    #endregion
}
