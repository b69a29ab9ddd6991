/*
 * Builds the recipe editor's grouped toolbar by first taking the inherited buttons and then adding
 * recipe-specific ones to numbered groups. Most buttons are added only when a function flag holds,
 * and many are also withheld when the recipe was opened from another entity or from a project or
 * multiblend context. Each button pairs an async command with an access predicate, so enabled
 * state is re-evaluated from view-model properties such as CanSave or EnableButtons rather than
 * fixed at build time. The method mutates the passed collection in place and finishes by handing
 * it to ButtonCalveTixLivestock.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.EntityProcessing;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public partial class RecipeEditViewModel : FormulaEditViewModel<Recipe>, ICanSaveAs
    {
        public override async Task CustomizeGroupedButtonBar(NorrorelMenuItemGroupCollection buttonGroupsCollection)
        {
            // The base buttons are added first, so the recipe buttons below are placed into groups
            // the base call may already have filled.
            await base.CustomizeGroupedButtonBar(buttonGroupsCollection);
            if (!IsOpenedFromOtherEntity && HasFunctionSaveAsIngredient)
            {
                // The command opens a modal that receives two save callbacks: SaveAsIngredient and
                // SaveAsNewIngredient, which takes two bool arguments. The command runs only while
                // CanSave holds, is bound to F12, and is further gated by
                // HasAccessSaveAsIngredient.
                buttonGroupsCollection.AddToSpecificGroup(10, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.UiLabel_SaveAsIngredient, BestmixImage.SaveRecipeAsIngredient, CommandBuilder.CreateAsync(() => OpenSaveAsIngredientModalScreen(new Func<Task>(SaveAsIngredient), new Func<bool, bool, Task>(SaveAsNewIngredient), BestmixToken.UiLabel_SaveAsIngredient), () => CanSave, Key.F12, ModifierKeys.None, true), () => HasAccessSaveAsIngredient, 45, false)
                    {
                        IsVisible = HasFunctionSaveAsIngredient
                    }
                });
            }
            // Save in dimension is withheld for recipes opened from a project or as a multiblend
            // main or sub recipe. Unlike most buttons here, it does not check
            // IsOpenedFromOtherEntity.
            if (FormulaOpenedFrom.IsNoneOf(new FormulaOpenedFrom[]
            {
                FormulaOpenedFrom.Project,
                FormulaOpenedFrom.Multiblend_MainRecipe,
                FormulaOpenedFrom.Multiblend_SubRecipe
            }))
            {
                if (HasFunctionSaveInDimension)
                {
                    buttonGroupsCollection.AddToSpecificGroup(10, new NorrorelMenuItem[]
                    {
                        new NorrorelMenuButton(BestmixToken.UiLabel_SaveInDimension, BestmixImage.SaveInDimension, CommandBuilder.CreateAsync(new Func<Task>(SaveInDimension), () => CanSaveInDimension, Key.F3, ModifierKeys.None, true), () => HasAccessSaveInDimension, 46, false)
                    });
                }
            }
            // F6 is shared by three buttons, each with a different modifier. Plain F6 runs
            // post-processing, Ctrl+Shift+F6 opens the multiple-sites wizard, and Ctrl+F6 opens
            // the label wizard. Each passes a null can-execute, so only EnableButtons controls
            // whether it is usable.
            if (!IsOpenedFromOtherEntity && HasFunctionPostProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.UILabel_PostProcessing, BestmixImage.PostProcessing, CommandBuilder.CreateAsync(new Func<Task>(ApplyPostProcessing), (Func<bool>)null, Key.F6, ModifierKeys.None, true), () => EnableButtons, 150, false)
                });
            }
            if (!IsOpenedFromOtherEntity && HasFunctionMultipleSitesPostProcessing)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.UILabel_PostProcessingMultipleSites, BestmixImage.PostProcessingSite, CommandBuilder.CreateAsync(new Func<Task>(ShowMultipleSitesPostProcessingWizard), (Func<bool>)null, Key.F6, ModifierKeys.Control | ModifierKeys.Shift, true), () => EnableButtons, 150, false)
                });
            }
            if (!IsOpenedFromOtherEntity && HasFunctionCreateLabel)
            {
                buttonGroupsCollection.AddToSpecificGroup(40, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.Button_CreateRecipeLabel, BestmixImage.Label, CommandBuilder.CreateAsync(new Func<Task>(ShowCreateLabelWizard), (Func<bool>)null, Key.F6, ModifierKeys.Control, true), () => EnableButtons, 151, false)
                });
            }
            // Approve, reject and proceed are added to group 55 in that order on every call, with
            // no flag or opening-context check.
            buttonGroupsCollection.AddToSpecificGroup(55, new NorrorelMenuItem[] { GetApproveStepButton() });
            buttonGroupsCollection.AddToSpecificGroup(55, new NorrorelMenuItem[] { GetRejectStepButton() });
            buttonGroupsCollection.AddToSpecificGroup(55, new NorrorelMenuItem[] { GetProceedButton() });
            if (!IsOpenedFromOtherEntity)
            {
                // Both buttons are built whenever the recipe was not opened from another entity.
                // Each is added to group 60 only if its own function flag holds, so either, both
                // or neither may appear.
                NorrorelMenuButton pushButton = new NorrorelMenuButton(BestmixToken.Button_Push, BestmixImage.PushRecipe, CommandBuilder.CreateAsync(new Func<Task>(ShowPushFrameworkWizard), (Func<bool>)null, Key.None, ModifierKeys.None, true), () => EnableButtons, 190, false);
                NorrorelMenuButton pullButton = new NorrorelMenuButton(BestmixToken.Button_Pull, BestmixImage.PullRecipe, CommandBuilder.CreateAsync(new Func<Task>(ShowPullFrameworkWizard), (Func<bool>)null, Key.None, ModifierKeys.None, true), () => EnableButtons, 200, false);
                if (HasFunctionPushFrameworkValues)
                {
                    buttonGroupsCollection.AddToSpecificGroup(60, new NorrorelMenuItem[1] { pushButton });
                }
                if (HasFunctionPullFrameworkValues)
                {
                    buttonGroupsCollection.AddToSpecificGroup(60, new NorrorelMenuItem[1] { pullButton });
                }
            }
            // Compare and deviation report depend only on their Show flags, so they also appear
            // when the recipe was opened from another entity.
            if (ShowCompareRecipe)
            {
                buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.Button_CompareRecipe, BestmixImage.CompareReport, CommandBuilder.CreateAsync(new Func<Task>(ShowCompareRecipeDialog), (Func<bool>)null, Key.None, ModifierKeys.None, true), () => EnableButtons, 224, false)
                });
            }
            if (ShowDeviationReport)
            {
                buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.UILabel_DeviationReportRecipe, BestmixImage.DeviationReport, CommandBuilder.CreateAsync(new Func<Task>(ShowDeviationReportDialog), (Func<bool>)null, Key.None, ModifierKeys.None, true), () => EnableButtons, 225, false)
                });
            }
            if (!IsOpenedFromOtherEntity && HasFunctionForecast)
            {
                buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuItem[]
                {
                    new NorrorelMenuButton(BestmixToken.UILabel_Forecast, BestmixImage.ForecastList, CommandBuilder.CreateAsync(new Func<Task>(ShowForecastDialog), (Func<bool>)null, Key.None, ModifierKeys.None, true), () => EnableButtons, 229, false)
                });
            }
            // Production parameters need a function permission and are withheld only in multiblend
            // contexts. A project-opened recipe still gets this button, although it loses save in
            // dimension.
            if (Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_ProductionParameters, false))
            {
                if (FormulaOpenedFrom.IsNoneOf(new FormulaOpenedFrom[]
                {
                    FormulaOpenedFrom.Multiblend_MainRecipe,
                    FormulaOpenedFrom.Multiblend_SubRecipe
                }))
                {
                    ConfigurationButtonCreator configurationButtonCreator = new ConfigurationButtonCreator();
                    // The configuration button uses Recipe as the main type and Site as the detail
                    // type, with the ProductionProperties custom type and an always-true
                    // predicate. Priority is assigned on the next line because this creator call
                    // passes none.
                    NorrorelMenuButton button = configurationButtonCreator.CreateNewButtonForDetailMainTypeWithImmediateProcessing<Recipe>(this, BestmixDomainType.Recipe, BestmixImage.ProductionParameters, BestmixDomainType.Site, null, BestmixConfigurationCustomType.ProductionProperties, () => true, null, null);
                    button.Priority = 230;
                    buttonGroupsCollection.AddToSpecificGroup(100, new NorrorelMenuItem[1] { button });
                }
            }
            // The version dropdown requires three things: no other-entity origin,
            // UseRecipeVersions enabled in the application settings, and
            // ShowCopyToNewVersionButton.
            if (!IsOpenedFromOtherEntity && _applicationSettings.UseRecipeVersions && ShowCopyToNewVersionButton)
            {
                // The parent has a null command and acts only as a dropdown container. Its entries
                // supply the actions, and HasAccessCreate gates both the parent and each entry.
                NorrorelMenuButton versionButtonGroup = new NorrorelMenuButton(BestmixToken.UILabel_CopyToNewVersion, BestmixImage.RecipeVersion, (ICommand)null, () => HasAccessCreate, 30, false);
                versionButtonGroup.Type = NorrorelMenuButton.ButtonType.Dropdown;
                if (HasFunctionCopyRecipeToNewVersion)
                {
                    // Copies only this recipe (withSubRecipes false) to a new version, executable
                    // while CanVersionExecute holds.
                    versionButtonGroup.Add(new NorrorelMenuItem[1]
                    {
                        new NorrorelMenuButton(BestmixDomainType.Recipe.TranslateToken, NorrorelImage.None, CommandBuilder.CreateAsync(() => RecipeVersionsSwitchState.CopyRecipeToNewVersion(Entity, withSubRecipes: false), () => CanVersionExecute, Key.None, ModifierKeys.None, true), () => HasAccessCreate, false)
                    });
                }
                if (HasFunctionCopyRecipeAndSubRecipeToNewVersion)
                {
                    // Same action with withSubRecipes true, so sub recipes are copied along with
                    // the recipe.
                    versionButtonGroup.Add(new NorrorelMenuItem[1]
                    {
                        new NorrorelMenuButton(BestmixToken.UiLabel_RecipeAndSubRecipes, NorrorelImage.None, CommandBuilder.CreateAsync(() => RecipeVersionsSwitchState.CopyRecipeToNewVersion(Entity, withSubRecipes: true), () => CanVersionExecute, Key.None, ModifierKeys.None, true), () => HasAccessCreate, false)
                    });
                }
                buttonGroupsCollection.AddToSpecificGroup(10, new NorrorelMenuItem[1] { versionButtonGroup });
            }
            // Runs last and receives the same collection, so it sees every button added above.
            ButtonCalveTixLivestock(buttonGroupsCollection);
        }
    }
}
