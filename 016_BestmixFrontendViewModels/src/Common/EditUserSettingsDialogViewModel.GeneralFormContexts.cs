/*
 * Builds the form contexts the user settings dialog shows: general options, two sections that
 * carry only a title, interface language, data language and colors. Each Create method fills a new
 * form context with fields bound by lambda to properties, sets the context's Entity and stores the
 * context in a property of this view model. All but the data language form bind to this view
 * model, while that one binds to WdsEdit. The general and color builders first load stored flags
 * from UserSettingsService.Data, and edit callbacks write the user's choices back into properties,
 * with the language callbacks also copying the choice onto WdsEdit.
 */
using System;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;

namespace Bestmix.Frontend.ViewModels.Common;

public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    /// <summary>
    /// Loads six stored flags, then builds the general section. Each flag is stored as JSON, parsed
    /// to a nullable bool, and replaced by a default through ?? when the parsed value is null. The
    /// three sub-recipe flags default to true; previous-solution and close-after-post-processing
    /// default to false. The properties must be set before the fields are added because the
    /// checkboxes read them through the bound lambdas.
    /// </summary>
    private void CreateGeneralFormContext()
    {
        RecipeShowChangedSubRecipes = UserSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsRecipe_ShowChangedSubRecipes.Name).FromJson<bool?>() ?? true;
        AllowSaveSubRecipesManual = UserSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsRecipe_AllowSaveSubRecipesManual.Name).FromJson<bool?>() ?? true;
        AllowSaveSubRecipesFixed = UserSettingsService.Data.GetValueForKey(UserSettingKey
            .UserSettingsRecipe_AllowSaveSubRecipesFixed.Name).FromJson<bool?>() ?? true;
        AlwaysSetPreviousSolution = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSetPreviousSolution.Name).FromJson<bool?>() ??
                                    false;
        AlwaysSavePreviousSolution = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSavePreviousSolution.Name).FromJson<bool?>() ??
                                     false;
        CloseEntityAfterPP = UserSettingsService.Data
            .GetValueForKey(UserSettingKey.UserSettingsGeneral_CloseItemAfterPP.Name).FromJson<bool?>() ??
                             false;
        HiddenMessages = GetHiddenMessages();
        var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

        context.AddFieldTitle(BestmixToken.Navigation_GeneralSettings);
        // The label for the same CloseEntityAfterPP flag depends on the feature check: one token
        // when the feature is present, another otherwise.
        var translateTokenCloseRecipe = Permissions.HasFeature(BestmixFeature.FoodOrPetFood)
            ? BestmixToken.Field_CloseRecipeProductAfterPostProcessing
            : BestmixToken.Field_CloseRecipeRationProductAfterPostProcessing;

        context.AddFieldCheckBox(translateTokenCloseRecipe, x => x.CloseEntityAfterPP);
        context.AddFieldLabel(BestmixToken.Field_WhenSavingTheMainItem);
        // The callback copies the new value into both sub-options, so the parent acts as a master
        // switch. Unchecking it sets all three flags to false, and checking it sets all three to
        // true, overriding any earlier individual choice.
        context.AddFieldCheckBox(BestmixToken.Field_ShowChangedSubRecipes, x => x.RecipeShowChangedSubRecipes, q =>
            {
                RecipeShowChangedSubRecipes = q;
                AllowSaveSubRecipesManual = q;
                AllowSaveSubRecipesFixed = q;
                return Task.FromResult(true);
            })
            .WithIndentation(25);
        // Reused as the tooltip parameter for both sub-recipe checkboxes below; reassigned later
        // for the previous-solution fields.
        var translatedHelp = BestmixToken.ErrMsg_ChangedSubRecipesTitle;
        var translateUsedWithFixedComposition = BestmixToken.Field_UsedWithFixedCompositionManualChangesNotPossible;
        // The fixed sub-option is enabled only while RecipeShowChangedSubRecipes is true and is
        // read-only while AreDetailsScreenOpen is true. Hiding the clear button and refusing null
        // input keep it strictly true or false.
        context.AddFieldCheckBox(BestmixToken.Field_AllowSavingSubRecipesFixed, x => x.AllowSaveSubRecipesFixed)
            .WithIndentation(50).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(translatedHelp),
                    translateUsedWithFixedComposition, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen)
            .WithHideClear()
            .WithAllowNullInput(false)
            .WithDynamicIsEnabled(() => RecipeShowChangedSubRecipes);
        var translateUsedWithManualComposition = BestmixToken.Field_UsedWithManualCompositionManualChangesPossible;
        // Mirrors the fixed sub-option with its own description; the same enabled and read-only
        // rules apply.
        context.AddFieldCheckBox(BestmixToken.Field_AllowSavingSubRecipesManual, x => x.AllowSaveSubRecipesManual)
            .WithIndentation(50).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(translatedHelp),
                    translateUsedWithManualComposition, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen)
            .WithHideClear()
            .WithAllowNullInput(false)
            .WithDynamicIsEnabled(() => RecipeShowChangedSubRecipes);
        context.AddFieldLabel(BestmixToken.UILabel_PreviousSolution);
        translatedHelp = BestmixToken.UILabel_PreviousSolution;
        var translatedDescription = BestmixToken.UILabel_SetPreviousSolutionDescription;
        // This checkbox takes its read-only state from AlwaysSetPreviousSolutionReadonly rather
        // than from AreDetailsScreenOpen like its neighbours. Its callback only stores the value.
        context.AddFieldCheckBox(BestmixToken.Field_SetPreviousSolution, x => x.AlwaysSetPreviousSolution,
                q =>
                {
                    AlwaysSetPreviousSolution = q;
                    return Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                BestmixToken.Tooltip_FieldInformation.WithParams(translatedHelp), translatedDescription, this))
            .WithDynamicIsReadOnly(() => AlwaysSetPreviousSolutionReadonly).WithHideClear().WithAllowNullInput(false)
            .WithIndentation(25);


        translatedHelp = BestmixToken.UILabel_PreviousSolution;
        translatedDescription = BestmixToken.UILabel_SavePreviousSolutionDescription;
        // Saving the previous solution implies setting it, so the callback couples the two flags.
        context.AddFieldCheckBox(BestmixToken.Field_SavePreviousSolution, x => x.AlwaysSavePreviousSolution, q =>
            {
                AlwaysSavePreviousSolution = q;
                // Only a check forces AlwaysSetPreviousSolution on. Example: checking save yields
                // save=true, set=true. Unchecking save yields save=false and leaves set at
                // whatever it was.
                if (q)
                {
                    AlwaysSetPreviousSolution = true;
                }

                return Task.FromResult(true);
            })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                BestmixToken.Tooltip_FieldInformation.WithParams(translatedHelp), translatedDescription, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithHideClear().WithAllowNullInput(false)
            .WithIndentation(25);

        // The field lambdas such as x => x.CloseEntityAfterPP are resolved against Entity, so it
        // must be this view model.
        context.Entity = this;

        GeneralFormContext = context;
    }

    /// <summary>
    /// Produces a section that holds only its title and no fields.
    /// </summary>
    private void CreateOptionsForIngredientPriceListsFormContext()
    {
        var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        context.AddFieldTitle(BestmixToken.Navigation_SavingOptionsForIngredientPrices);
        context.Entity = this;
        OptionsForIngredientPriceListsContext = context;
    }
    
    /// <summary>
    /// Like the ingredient price section, this context carries a title alone.
    /// </summary>
    private void CreateOptionsForConstraintsContext()
    {
        var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        context.AddFieldTitle(BestmixToken.Navigation_SavingOptionsForConstraints);
        context.Entity = this;
        OptionsForConstraintsContext = context;
    }

    /// <summary>
    /// Builds the interface language picker as a lookup over AllLanguages, shown as a grid with
    /// Code and Description columns and no auto-filter row. The lookup text comes from the
    /// DisplayValue member.
    /// </summary>
    private void CreateUiLanguageFormContext()
    {
        var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        context.AddFieldTitle(NorrorelTranslateToken.Field_Language);
        var gridContext = new NorrorelGridContext<UiLanguage>();
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code);
        gridContext.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Description);
        gridContext.Items = AllLanguages;
        gridContext.LookupDisplayMember = "DisplayValue";
        gridContext.LookupValueMember = null;
        gridContext.ShowColumnHeaders = true;
        gridContext.ShowAutoFilterRow = false;
        gridContext.AlternateRowColor = NorrorelColor.Grid_AlternateRow;
        // The edit callback stores the chosen UiLanguage and copies its Code onto WdsEdit. The ?.
        // yields a null code if the selection is null, although the field itself refuses null
        // input.
        context.AddFieldLookupedit(BestmixToken.Field_InterfaceLanguage, x => x.CurrentUiLanguage, gridContext, DisplayWidth.Medium,
                onFieldUserEdited: async o =>
                {
                    // Awaiting an already completed task lets the lambda stay async while the rest
                    // of its body runs synchronously.
                    await Task.CompletedTask;
                    CurrentUiLanguage = o;
                    WdsEdit.InterfaceLanguageCode = CurrentUiLanguage?.Code;
                })
            .WithIsRequired()
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_InterfaceLanguage),
                BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithHideClear().WithAllowNullInput(false);
        context.Entity = this;
        context.LabelWidth = 200;
        UiLanguageFormContext = context;
    }

    /// <summary>
    /// Async because the lookup's grid context for ListDataLanguage is created asynchronously, so
    /// callers must await this before LanguageFormContext is set.
    /// </summary>
    private async Task CreateDataLanguageFormContext()
    {
        var context = new NorrorelFormContext<WorkingDataSet>();
        context.AddFieldLookupedit(BestmixToken.Field_DataLanguage, x => x.DataLanguage,
                await CommonGridContexts.CreateGridContextForLookupEdit<ListDataLanguage>(), DisplayWidth.Medium, DataLanguageWasEdited)
            .WithIsRequired()
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_DataLanguage),
                BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithHideClear().WithAllowNullInput(false);
        // Unlike the other forms, this one binds to WdsEdit, so x => x.DataLanguage reads
        // WorkingDataSet.DataLanguage rather than a view model property.
        context.Entity = WdsEdit;
        context.LabelWidth = 200;
        LanguageFormContext = context;
    }

    /// <summary>
    /// Keeps the view model's CurrentDataLanguage and the working data set's DataLanguageId in
    /// step. A null selection clears the id to null.
    /// </summary>
    private Task DataLanguageWasEdited(ListDataLanguage dataLanguage)
    {
        CurrentDataLanguage = dataLanguage;
        WdsEdit.DataLanguageId = dataLanguage?.Id;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Loads the stored per-level coloring flag, defaulting to true through ?? when the parsed
    /// value is null, then builds the color section. This flag uses the framework's
    /// NorrorelUserSettingKey, not the domain's UserSettingKey.
    /// </summary>
    private void CreateColorSettingsFormContext()
    {
        ItemsPerLevel = UserSettingsService.Data
            .GetValueForKey(NorrorelUserSettingKey.TreeGridColor_ApplyItemsPerLevelColorRows.Name).FromJson<bool?>() ??
                        true;
        var context = new NorrorelFormContext<EditUserSettingsDialogViewModel>();

        context.AddFieldTitle(BestmixToken.UiLabel_ColorSettings);
        context.AddFieldColorEdit(BestmixToken.Field_MinimumConstraintsValueEqual,
                x => x.GridColorMinConstraintsValueEqual, DisplayWidth.Medium).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken
                        .Field_MinimumConstraintsValueEqual),
                    BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen);
        context.AddFieldColorEdit(BestmixToken.Field_MaximumConstraintsValueEqual,
                x => x.GridColorMaxConstraintsValueEqual, DisplayWidth.Medium).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken
                        .Field_MaximumConstraintsValueEqual),
                    BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen);
        context.AddFieldLabel(BestmixToken.UiLabel_Composition);
        var translatedHelp = BestmixToken.UILabel_ItemsPerLevelInformation;
        // Toggling this checkbox stores ItemsPerLevel, which drives the visibility of the two row
        // color fields below.
        context.AddFieldCheckBox(BestmixToken.Field_MultilevelSelectLevelColor, x => x.ItemsPerLevel,
                q =>
                {
                    ItemsPerLevel = q;
                    return Task.FromResult(true);
                })
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_MultilevelSelectLevelColor),
                translatedHelp, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithIndentation(25);
        // The even-row color is shown only while ItemsPerLevel is true. It is indented deeper than
        // the checkbox so it reads as a child option.
        context
            .AddFieldColorEdit(BestmixToken.Field_EvenRowsColor, x => x.TreeGridColorLevelHighlightEvenRow, DisplayWidth.Medium)
            .WithIndentation(50).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_EvenRowsColor),
                    BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithDynamicIsVisible(() => ItemsPerLevel);
        // The alternate-row color follows the same visibility rule as the even-row color.
        context.AddFieldColorEdit(BestmixToken.Field_AlternateRowsColor,
                x => x.TreeGridColorLevelHighlightAlternateRow, DisplayWidth.Medium).WithIndentation(50)
            .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(
                NorrorelImage.General, BestmixToken.Tooltip_FieldInformation.WithParams(
                    BestmixToken.Field_AlternateRowsColor),
                BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen).WithDynamicIsVisible(() => ItemsPerLevel);
        context
            .AddFieldColorEdit(BestmixToken.Field_HighLightedValue, x => x.GridColorHighLightedValue, DisplayWidth.Medium)
            .WithIndentation(25).WithInformationTokenDialogCommand(
                FieldInformationDialogViewModel.CreateDialogCommand(NorrorelImage.General,
                    BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_HighLightedValue),
                    BestmixToken.UiLabel_SelectionChangeNotPossible, this))
            .WithDynamicIsReadOnly(() => AreDetailsScreenOpen);
        context.Entity = this;
        context.LabelWidth = 250;
        ColorSettingsFormContext = context;
    }

    /// <summary>
    /// Restores every color property to a fixed value and turns per-level coloring back on. The
    /// general, minimum and maximum constraint colors all receive the same value. Only the
    /// properties change here; nothing in this method writes to UserSettingsService.
    /// </summary>
    public void ResetColorSettings()
    {
        TreeGridColorLevelHighlightEvenRow = NorrorelColor.FromHexValueOrName("#5499CCFF");
        TreeGridColorLevelHighlightAlternateRow = NorrorelColor.FromHexValueOrName("#2799CCFF");
        GridColorConstraintsValueEqual = NorrorelColor.FromHexValueOrName("#4DFFE100");
        GridColorMinConstraintsValueEqual = NorrorelColor.FromHexValueOrName("#4DFFE100");
        GridColorMaxConstraintsValueEqual = NorrorelColor.FromHexValueOrName("#4DFFE100");
        GridColorHighLightedValue = NorrorelColor.FromHexValueOrName("#53D2F7D2");
        ItemsPerLevel = true;
    }
}
