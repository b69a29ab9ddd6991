// EditApplicationSettingsViewModel.InitializeFormFields.cs as the first commit has it (moved here unchanged). Its import-samples form
// offers configurations whose Type is the ListSampleImport name and copies the choice on focus-left through
// RefreshableViewModel/LookupHelper.CopyObjectFromLookupToWorkingCopy; its connector form overrides InitializeFormFields
// (which no base class declares) and offers, per entity, a ReferenceTable_*/BestmixTable_* pair of lookups over the
// cross-reference tables flagged IsProposableTable. None of ListConfiguration.Type, ListCrossReferenceTable.IsProposableTable,
// ApplicationSettings.ReferenceTable_*/BestmixTable_*, RefreshableViewModel or LookupHelper exists anywhere in the tree,
// so the compiled .InitializeFormFields.cs filters on the ImportSamples composed type, stores the choice through
// OnImportSamplesDefaultConfigurationIdEdit and builds the cross-reference lookups with AddCrossReferenceTableLookup
// (.CalveTixFields) and the nutrient/unit lookups of .ConnectorCrossReferenceLookups; this file is left out of the build.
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
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Frontend.ViewModels.Common;
public sealed partial class EditApplicationSettingsViewModel
    : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Builds the import-samples form. It fetches every ListConfiguration from ApiClient, keeps
    /// those whose Type equals the string that nameof yields for ListSampleImport (the bare class
    /// name), and offers them in one lookup bound to ImportSamplesDefaultConfiguration.
    /// </summary>
    private async Task<NorrorelFormContext<ApplicationSettings>> InitializeImportSamplesFormFields()
    {
        NorrorelFormContext<ApplicationSettings> dialogContext = new(this);
        dialogContext.AddFieldTitle(BestmixToken.UiLabel_ImportSamples);

        // The fetch is awaited here, but Where is deferred, so the Type filter runs whenever
        // configs is enumerated and not on this line.
        IEnumerable<ListConfiguration> configs = (await ApiClient.GetListObjects<ListConfiguration>()).Where(x => x.Type == nameof(ListSampleImport));

        // When focus leaves the lookup, its EditValue is cast to ListConfiguration and copied into
        // WorkingCopy.ImportSamplesDefaultConfiguration, and the result goes to
        // RefreshableViewModel. A null EditValue passes the cast as null, while a value of any
        // other type throws InvalidCastException.
        dialogContext.AddFieldLookupedit<ListConfiguration>(
            BestmixToken.Field_ImportSamplesDefaultConfiguration,
            x => x.ImportSamplesDefaultConfiguration,
            this.GridContextBuilder.CreateLookupEditContext(configs),
            fieldWidth: DisplayWidth.W300,
            onFocusLeft: focusLeft => RefreshableViewModel(LookupHelper.CopyObjectFromLookupToWorkingCopy((ListConfiguration)focusLeft.EditValue, WorkingCopy.ImportSamplesDefaultConfiguration)));

        dialogContext.Entity = WorkingCopy;
        return dialogContext;
    }

    /// <summary>
    /// Builds the connector form. When MyAfzVisible is false, no field is added and the returned
    /// context is empty apart from its Entity.
    /// </summary>
    protected override async Task<NorrorelFormContext<ApplicationSettings>> InitializeFormFields()
    {
        // Awaiting an already completed task returns at once; the first real wait is the table
        // fetch further down.
        await Task.FromResult(true);
        NorrorelFormContext<ApplicationSettings> dialogContext = new(this);
        if (MyAfzVisible)
        {
            // The three text fields below take the connector URL, the tenant GUID and the personal
            // access token, each 600 wide and limited to 256 characters.
            dialogContext
                .AddFieldTitle(BestmixToken.Navigation_MyAFZConnector);
            dialogContext
                .AddFieldText(BestmixToken.Field_Connector_Url, x => x.MyAfzConnectorUrl, fieldWidth: 600)
                .WithMaxLength(256);
            dialogContext
                .AddFieldText(BestmixToken.Field_MyAfzConnector_TenantGuid, x => x.MyAfzConnectorApiTenantGuid, fieldWidth: 600)
                .WithMaxLength(256);
            dialogContext
                .AddFieldText(BestmixToken.Field_MyAfzConnector_PAT, x => x.MyAfzConnectorApiPersonalAccessToken, fieldWidth: 600)
                .WithMaxLength(256);

            dialogContext
                .AddFieldLabel(BestmixToken.Navigation_CrossReferences);

            // All cross-reference tables are fetched once, and every lookup below shares them.
            IEnumerable<ListCrossReferenceTable> allRelationTables = await ApiClient
                .GetListObjects<ListCrossReferenceTable>();

            // Only tables whose IsProposableTable compares equal to true are kept. The actions
            // below read this captured variable and run only after this reassignment, so every
            // lookup sees the filtered sequence.
            allRelationTables = allRelationTables
                .Where(rt => rt.IsProposableTable == true);

            // Keys are token names, one for each entity: ingredient, customer, site, nutrient and
            // unit. Each value adds that entity's pair of lookups, a reference table and then a
            // Bestmix table, both 230 wide over the same tables. The collection initializer calls
            // Add, so two tokens with the same Name would throw ArgumentException here.
            Dictionary<string, System.Action> functions = new() {
                { BestmixToken.Field_Ingredient.Name, () => {
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_ReferenceTable,
                            x => x.ReferenceTable_Ingredient, allRelationTables, width: DisplayWidth.W230);
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_BestmixTable,
                            x => x.BestmixTable_Ingredient, allRelationTables, width: DisplayWidth.W230);
                } },
                { BestmixToken.Field_Customer.Name, () => {
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_ReferenceTable,
                            x => x.ReferenceTable_Customer, allRelationTables, width: DisplayWidth.W230);
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_BestmixTable,
                            x => x.BestmixTable_Customer, allRelationTables, width: DisplayWidth.W230);
                } },
                { BestmixToken.Field_Site.Name, () => {
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_ReferenceTable,
                            x => x.ReferenceTable_Site, allRelationTables, width: DisplayWidth.W230);
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_BestmixTable,
                            x => x.BestmixTable_Site, allRelationTables, width: DisplayWidth.W230);
                } },
                { BestmixToken.Field_Nutrient.Name, () => {
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_ReferenceTable,
                            x => x.ReferenceTable_Nutrient, allRelationTables, width: DisplayWidth.W230);
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_BestmixTable,
                            x => x.BestmixTable_Nutrient, allRelationTables, width: DisplayWidth.W230);
                } },
                { BestmixToken.Field_Unit.Name, () => {
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_ReferenceTable,
                            x => x.ReferenceTable_Unit, allRelationTables, width: DisplayWidth.W230);
                    dialogContext
                        .AddFieldLookupedit<ListCrossReferenceTable>(BestmixToken.Field_BestmixTable,
                            x => x.BestmixTable_Unit, allRelationTables, width: DisplayWidth.W230);
                } }
            };

            // Runs every action, so the lookup pairs are added in the dictionary's enumeration
            // order; the keys only hold the actions, and nothing is looked up by them here.
            functions.Select(val => val.Value).ForEach(act => act());
        }
        // Assigned last on both paths, so even an empty form points at WorkingCopy.
        dialogContext.Entity = WorkingCopy;
        return dialogContext;
    }
}
