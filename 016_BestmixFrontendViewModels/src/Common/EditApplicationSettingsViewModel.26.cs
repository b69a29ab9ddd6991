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
            ctx.AddFieldEnumLookup(BestmixApplicationSettingKey.MyFeedPrintEnvironment.TranslateToken, x => x.MyFeedPrintEnvironment, BestmixMyFeedPrintEnvironment.GetAll(), m => RefreshForm());

            // The key stays read-only while no environment is chosen. The environment lookup calls
            // RefreshForm on change, so this flag is read again when the form is rebuilt.
            ctx
                .AddFieldText(BestmixToken.Field_ApiKey, x => x.MyFeedPrintConnectorApiKey, DisplayWidth.Large)
                .WithMaxLength(256)
                .WithIsReadOnly(WorkingCopy.MyFeedPrintEnvironment.IsNullOrEmpty())
                ;

            // A single request serves all cross-reference tables, which are then split by Token.
            // The Where queries are deferred, but they run over this list already fetched, so
            // there is no further request.
            var crossReferenceTable = await ApiClient.GetListObjects<ListCrossReferenceTable>(null);

            var ingredientCrossReferenceTables = crossReferenceTable.Where(x => x.Token == BestmixToken.Ingredient.Name);
            var originCrossReferenceTables = crossReferenceTable.Where(x => x.Token == Bestmix.Domain.DomainTypes.BestmixDomainType.Origin.TranslateToken.Name);
            var siteCrossReferenceTables = crossReferenceTable.Where(x => x.Token == BestmixToken.Site.Name);
            // This holds both nutrient kinds. Each nutrient mapping below narrows it to its own
            // token.
            var inputNutrientCrossReferenceTables = crossReferenceTable.Where(x => x.Token == BestmixToken.Field_InputNutrient.Name || x.Token == BestmixToken.Field_ResultNutrient.Name);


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
                { BestmixToken.Field_Ingredient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintIngredientCrossReferenceFeedNameMapping,
                                    ingredientCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckBox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // The order of this list sets the order of the fields: the mapping comes
                    // first, then the checkbox. Null names are dropped, and a key with no entry in
                    // methodMap is skipped by TryGetValue.
                    var keys = new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_Origin.Name, () => ApiClient.GetListObjects<ListOrigin>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintOriginCrossReferenceFeedNameMapping,
                                    originCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckBox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    var

                    keys = new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_Site.Name, () => ApiClient.GetListObjects<ListSite>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Reference.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintSiteCrossReferenceFeedNameMapping,
                                    siteCrossReferenceTables,
                                    j.Result.Select(x => new ListLookup(x.Reference, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_Ingredient.Name,() => ctx.AddFieldCheckBox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    var keys
                    =
                    new[] { BestmixToken.Field_Reference.Name, BestmixToken.Field_Ingredient.Name }
                    .Where(key => key != null)
                    .ToList();

                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_InputNutrient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Token.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintInputNutrientCrossReferenceFeedNameMapping,
                                    inputNutrientCrossReferenceTables.Where(x => x.Token == BestmixToken.Field_InputNutrient.Name),
                                    j.Result.Select(x => new ListLookup(x.Token, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_MyFeedPrint.Name,() => ctx.AddFieldCheckBox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    // Nutrient entries are keyed by Token rather than Reference, so their lookups
                    // are built from each item's Token.
                    var keys
                    = new[] { BestmixToken.Field_Token.Name, BestmixToken.Field_MyFeedPrint.Name }
                    .Where(key => key !=
                    null)
                    .ToList();

                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })},
                {
                BestmixToken.Field_ResultNutrient.Name, () => ApiClient.GetListObjects<ListIngredient>(null).ContinueWith(j =>
                {
                    // Set up your mapping dictionary
                    Dictionary<string, Action>

                    methodMap = new Dictionary<string, Action>
                    {
                        { BestmixToken.Field_Token.Name, () =>
                            ctx.AddFieldMapping(BestmixToken.Field_FeedName,
                                    x => x.MyFeedPrintResultNutrientCrossReferenceFeedNameMapping,
                                    inputNutrientCrossReferenceTables.Where(x => x.Token == BestmixToken.Field_ResultNutrient.Name),
                                    j.Result.Select(x => new ListLookup(x.Token, x.PrimaryKey)),
                                    300)
                                    },
                        { BestmixToken.Field_MyFeedPrint.Name,() => ctx.AddFieldCheckBox(BestmixToken.Field_MyFeedPrint, x=>x.MyFeedPrintUseIngredient, 300)
                                .WithEnumValues(MyFeedPrintCrossReferenceMethod.GetAll())
                            }
                        ,
                     };

                    var keys
                    = new[] { BestmixToken.Field_Token.Name, BestmixToken.Field_MyFeedPrint.Name }
                    .Where(key => key !=
                    null)
                    .ToList();

                    keys.ForEach(key =>
                    {
                        if (methodMap.TryGetValue(key, out var method))
                        {
                            method();
                        }
                    });
                })
                },
            };


            // The entries outside the impact-calculation set run here, before the unit system
            // field, and those in LCIAFields run after the calculation label further down. Each
            // entry only starts its list request and returns at once. Its fields are added to ctx
            // later, in the continuation, once the list has arrived, so they do not wait for the
            // awaits that follow.
            valueMethodMap
                .Where(x => !LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());

            // This is awaited, so the unit system field is added after the first pass has started
            // its requests. It is not necessarily added after the fields those requests add.
            var unitSystems = await ApiClient.GetListObjects<ListUnitSystem>(null);

            var unitSystemsGridCtx = GridContextBuilder.CreateLookupEditContext<ListUnitSystem>(unitSystems, null, null, null);

            ctx.AddFieldLookupedit(BestmixToken.Field_MyFeedPrint_UnitSystem, x => x.MyFeedPrintUnitSystem, unitSystemsGridCtx, DisplayWidth.Medium)
            .WithInformationTokenDialogCommand(
            FieldInformationDialogViewModel.CreateDialogCommand(
            BestmixImage.Connectors,
            BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MyFeedPrint_UnitSystem),
            BestmixToken.UILabel_MyFeedPrint_UnitSystemInformation,
            this));

            ctx.AddFieldLabel(BestmixToken.Field_LCIACalculation);

            // These are the nutrient entries held back from the first pass so that their mappings
            // follow the impact-calculation label. Their fields also land in ctx only when their
            // own request completes.
            valueMethodMap
                .Where(x => LCIAFields.Contains(x.Key))
                .Select(x => x.Value)
                .ForEach(x => x());


            #endregion
        }

        // The entity is set last, after every field has been registered or scheduled. The
        // continuations add fields to this same ctx instance.
        ctx.Entity = WorkingCopy;

        return ctx;
    }
}
