/*
 * Builds the form contexts for the application settings dialog. Each method creates a
 * NorrorelFormContext over ApplicationSettings, adds fields bound by property selectors, and then
 * attaches WorkingCopy as the entity, so every field reads and writes that instance. One method
 * builds the import samples section from configurations fetched through ApiClient. The other adds
 * the MyAFZ connector text fields and cross-reference lookups only when MyAfzVisible is true. All
 * cross-reference lookups draw on one fetched list of cross-reference tables.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;
public sealed partial class EditApplicationSettingsViewModel
    : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Returns a context with a title and a single lookup, and routes user edits of that lookup to
    /// OnImportSamplesDefaultConfigurationIdEdit.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> InitializeImportSamplesFormFields()
    {
        NorrorelFormContext<ApplicationSettings> dialogContext = new(this);
        dialogContext.AddFieldTitle(BestmixToken.UiLabel_ImportSamples);

        // Only configurations of the ImportSamples composed type are offered as the import
        // default; if none match, the lookup opens empty.
        IEnumerable<ListConfiguration> configs = (await ApiClient.GetListObjects<ListConfiguration>()).Where(x => x.ConfigurationComposedTypeName == BestmixConfigurationComposedType.ImportSamples.Name);

        dialogContext.AddFieldLookupedit<ListConfiguration>(
            BestmixToken.Field_ImportSamplesDefaultConfiguration,
            x => x.ImportSamplesDefaultConfiguration,
            this.GridContextBuilder.CreateLookupEditContext(configs),
            displayWidth: DisplayWidth.W300,
            onFieldUserEdited: OnImportSamplesDefaultConfigurationIdEdit);

        // Entity is assigned only after the fields exist, so the lookup's selector x =>
        // x.ImportSamplesDefaultConfiguration binds to WorkingCopy.
        dialogContext.Entity = WorkingCopy;
        return dialogContext;
    }

    protected async Task<NorrorelFormContext<ApplicationSettings>> InitializeFormFields()
    {
        await Task.FromResult(true);
        NorrorelFormContext<ApplicationSettings> dialogContext = new(this);
        // When MyAfzVisible is false, this skips the whole MyAFZ section, including the
        // cross-reference fetch, and no API call is made.
        if (MyAfzVisible)
        {
            dialogContext
                .AddFieldTitle(BestmixToken.Navigation_MyAFZConnector);
            // Each of the three connector text fields gets a width of 600 by casting to
            // DisplayWidth, and WithMaxLength caps it at 256 characters.
            dialogContext
                .AddFieldText(BestmixToken.Field_Connector_Url, x => x.MyAfzConnectorUrl, displayWidth: (DisplayWidth)600)
                .WithMaxLength(256);
            dialogContext
                .AddFieldText(BestmixToken.Field_MyAfzConnector_TenantGuid, x => x.MyAfzConnectorApiTenantGuid, displayWidth: (DisplayWidth)600)
                .WithMaxLength(256);
            dialogContext
                .AddFieldText(BestmixToken.Field_MyAfzConnector_PAT, x => x.MyAfzConnectorApiPersonalAccessToken, displayWidth: (DisplayWidth)600)
                .WithMaxLength(256);

            // A label rather than a title heads the cross-reference lookups added below.
            dialogContext
                .AddFieldLabel(BestmixToken.Navigation_CrossReferences);

            // The same list backs every cross-reference lookup; each lookup narrows it to its own
            // table type.
            IEnumerable<ListCrossReferenceTable> allRelationTables = await ApiClient
                .GetListObjects<ListCrossReferenceTable>();

            // The keys are the field tokens' names, so two tokens with the same name would make
            // the initializer throw ArgumentException. Ingredient, customer and site share
            // AddCrossReferenceTableLookup and differ only in table type, field token, selector,
            // id name and domain plural. Each of them also passes the MyAFZ connector, the same
            // label token, 25 and false. Nutrient and unit use their own helpers.
            Dictionary<string, System.Action> functions = new() {
                { BestmixToken.Field_Ingredient.Name, () => AddCrossReferenceTableLookup(dialogContext, allRelationTables, BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name, BestmixToken.Field_Ingredient, x => x.MyAfzConnectorCrossReferenceTables.IngredientCrossReference, "IngredientCrossReferenceId", BestmixConnectorType.MyAFZ.Name, BestmixDomainType.Ingredient.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false) },
                { BestmixToken.Field_Customer.Name, () => AddCrossReferenceTableLookup(dialogContext, allRelationTables, BestmixCrossReferenceTableType.CustomerCrossReferenceTable.Name, BestmixToken.Field_Customer, x => x.MyAfzConnectorCrossReferenceTables.CustomerCrossReference, "CustomerCrossReferenceId", BestmixConnectorType.MyAFZ.Name, BestmixDomainType.Customer.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false) },
                { BestmixToken.Field_Site.Name, () => AddCrossReferenceTableLookup(dialogContext, allRelationTables, BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name, BestmixToken.Field_Site, x => x.MyAfzConnectorCrossReferenceTables.SiteCrossReference, "SiteCrossReferenceId", BestmixConnectorType.MyAFZ.Name, BestmixDomainType.Site.TranslateTokenPlural, BestmixToken.UiLabel_Connector_CrossReference_ContainsCodesOfEntitesWhichAreKnown, 25, false) },
                { BestmixToken.Field_Nutrient.Name, () => AddMyAfzNutrientCrossReferenceLookup(dialogContext, allRelationTables) },
                { BestmixToken.Field_Unit.Name, () => AddMyAfzUnitCrossReferenceLookup(dialogContext, allRelationTables) }
            };

            // Each action adds its cross-reference lookup in the order the dictionary is
            // enumerated, which for this freshly built Dictionary with no removals follows
            // insertion order: ingredient, customer, site, nutrient, unit.
            functions.Select(val => val.Value).ForEach(act => act());
        }
        // When MyAfzVisible is false, this line is reached with a context that holds no fields,
        // and WorkingCopy is still attached as its entity.
        dialogContext.Entity = WorkingCopy;
        return dialogContext;
    }
}
