using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;

using Norrorel.Framework.Core;

using Norrorel.Framework.DynamicQueries;

using Norrorel.Framework.Enums;

using Norrorel.Framework.Extensions;


using Norrorel.Framework.Frontend.Classes.Form;

using Norrorel.Framework.Frontend.Classes.Grid;


using Norrorel.Framework.Frontend.Enums;

using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;

using Norrorel.Framework.Frontend.ViewModels.Base;

using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;

using Bestmix.Domain;

using Bestmix.Domain.NorrorelEnums;



using Bestmix.Domain.Helpers;

using Bestmix.Domain.ListObjects;

using Bestmix.Domain.TranslateTokens;

using Bestmix.Frontend.ViewModels.Builders;

using Jaldatia.Launcher.Shared;

using Caliburn.Micro;

using System;

using System.Collections.Generic;



using System.Linq;

using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Common;

public sealed partial class EditApplicationSettingsViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    public async Task<NorrorelFormContext<ApplicationSettings>> CreateInputContext()
    {
        NorrorelFormContext<ApplicationSettings> ctx = new NorrorelFormContext<ApplicationSettings>(this);

        #region LC connector

        // When the section is hidden, none of these fields are added and no lists are fetched. The
        // context still gets WorkingCopy below.
        if (MyFeedPrintIsVisible)
        {
            ctx.AddFieldTitle(BestmixToken.Navigation_MyFeedPrint);
            ctx.AddFieldEnumLookup(BestmixApplicationSettingKey.MyFeedPrintEnvironment.TranslateToken, x => x.MyFeedPrintEnvironment, BestmixMyFeedPrintEnvironment.GetAll(), m => SetMyFeedPrintEnvironment(ctx, m), DisplayWidth.Medium);

            // The key stays read-only while no environment is chosen. The environment lookup locks
            // or unlocks it again on change.
            ctx
                .AddFieldText(BestmixToken.Field_ApiKey, x => x.MyFeedPrintConnectorApiKey, DisplayWidth.Large)
                .WithMaxLength(256)
                .WithIsReadOnly(WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty())
                ;

            // A single request serves all cross-reference tables, which are then split by type.
            // The Where queries are deferred, but they run over this list already fetched, so
            // there is no further request.
            var crossReferenceTable = await ApiClient.GetListObjects<ListCrossReferenceTable>(null);

            var ingredientCrossReferenceTables = crossReferenceTable.Where(x => x.DomainSubTypeName == BestmixCrossReferenceTableType.IngredientCrossReferenceTable.Name);
            var originCrossReferenceTables = crossReferenceTable.Where(x => x.DomainSubTypeName == BestmixCrossReferenceTableType.OriginCrossReferenceTable.Name);
            var siteCrossReferenceTables = crossReferenceTable.Where(x => x.DomainSubTypeName == BestmixCrossReferenceTableType.SiteCrossReferenceTable.Name);
            // This holds the nutrient tables for both the input and the result nutrient lookup.
            var inputNutrientCrossReferenceTables = crossReferenceTable.Where(x => x.DomainSubTypeName == BestmixCrossReferenceTableType.NutrientCrossReferenceTable.Name);


            // Keys listed here are held out of the first pass over valueMethodMap and run only
            // after the calculation label. A new nutrient-style entry must be added here too, or
            // it will show among the earlier mappings.
            string[] LCIAFields =
            [
                BestmixToken.Field_InputNutrient.Name,
                BestmixToken.Field_ResultNutrient.Name
            ];

            // Set up your mapping dictionary
            Dictionary<string, Action> valueMethodMap = new Dictionary<string, Action>
            {
                { BestmixToken.Field_Ingredient.Name, () => AddMyFeedPrintIngredientCrossReferenceLookup(ctx, ingredientCrossReferenceTables) },
                { BestmixToken.Field_Origin.Name, () => AddMyFeedPrintOriginCrossReferenceLookup(ctx, originCrossReferenceTables) },
                { BestmixToken.Field_Site.Name, () => AddMyFeedPrintSiteCrossReferenceLookup(ctx, siteCrossReferenceTables) },
                { BestmixToken.Field_InputNutrient.Name, () => AddMyFeedPrintInputNutrientCrossReferenceLookup(ctx, inputNutrientCrossReferenceTables) },
                { BestmixToken.Field_ResultNutrient.Name, () => AddMyFeedPrintResultNutrientCrossReferenceLookup(ctx, inputNutrientCrossReferenceTables) },
            };


            // The entries outside the impact-calculation set run here, before the unit system
            // field, and those in LCIAFields run after the calculation label further down.
            valueMethodMap
                .Where(x => !LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());

            // The unit system field follows the cross-reference lookups of the first pass.
            var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>(null);

            var unitSystemsGridCtx = GridContextBuilder.CreateLookupEditContext<ListUnitSystem>(unitSystems, null, null, null);

            ctx.AddFieldLookupedit(BestmixToken.Field_MyFeedPrint_UnitSystem, x => x.MyFeedPrintUnitSystem, unitSystemsGridCtx, DisplayWidth.Medium, SetMyFeedPrintUnitSystem)
            .WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(
            BestmixImage.Connectors,
            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MyFeedPrint_UnitSystem),
            BestmixToken.UILabel_MyFeedPrint_UnitSystemInformation,
            this));

            ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);

            // These are the nutrient entries held back from the first pass so that their mappings
            // follow the impact-calculation label.
            valueMethodMap
                .Where(x => LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());


            #endregion
        }

        // The entity is set last, after every field has been registered.
        ctx.Entity = WorkingCopy;

        return ctx;
    }
}
