/*
 * Loads the user-settings dialog's values from UserSettingsService.Data into properties, grids and
 * forms, and writes them back. Create and Get methods read stored strings, apply defaults for
 * missing keys, and build grid or form contexts bound to this instance. Apply methods then write
 * whatever the properties hold, as hex colours, JSON values or plain names, each with false as the
 * third argument. The hidden-message rows and the constraint-type name properties are the state
 * shared between loading and applying, so the Create methods must run before the matching Apply
 * methods if the stored values are to be carried over.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;

namespace Bestmix.Frontend.ViewModels.Common
{
    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        #region Color Settings
        /// <summary>
        /// Colours are stored as hex strings and the per-level list as JSON. The keys come from two
        /// enumerations, the application's UserSettingKey and the framework's
        /// NorrorelUserSettingKey.
        /// </summary>
        protected void ApplyColorSettingsChanges()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.GridColor_MinConstraintsValueEqual.Name, GridColorMinConstraintsValueEqual.ToHexValue(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.GridColor_MaxConstraintsValueEqual.Name, GridColorMaxConstraintsValueEqual.ToHexValue(), false);
            UserSettingsService.Data.SetValueForKey(NorrorelUserSettingKey.TreeGridColor_ApplyItemsPerLevelColorRows.Name, ItemsPerLevel.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightEvenRow.Name, TreeGridColorLevelHighlightEvenRow.ToHexValue(), false);
            UserSettingsService.Data.SetValueForKey(NorrorelUserSettingKey.TreeGridColor_LevelHighlightAlternateRow.Name, TreeGridColorLevelHighlightAlternateRow.ToHexValue(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.GridColor_HighLightedValue.Name, GridColorHighLightedValue.ToHexValue(), false);
        }
        #endregion
    }

    public partial class EditUserSettingsDialogViewModel
    {
        #region Hidden Messages
        /// <summary>
        /// The checkbox column sends each edit to HiddenMessageChanged. DynamicItems is a delegate,
        /// so the grid reads whatever HiddenMessages holds when it asks, not the collection that
        /// existed when the grid was built. The grid layout is kept in its own user setting.
        /// </summary>
        private void CreateHiddenMessagesGridContext()
        {
            var context = new NorrorelGridContext<HiddenMessageRow>();
            context.AddFieldCheckBox(BestmixToken.Field_Hidden, x => x.Hidden, GeneralHiddenMessagesSettingsVisible, HiddenMessageChanged);
            context.AddFieldLabel(BestmixToken.Field_Location, x => x.Location);
            context.AddFieldLabel(BestmixToken.Field_Message, x => x.Message);
            context.DynamicItems = () => HiddenMessages;
            context.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.EditUserSettings_HiddenMessages_GridLayout);
            HiddenMessagesSettingsGridContext = context;
        }

        private Task HiddenMessageChanged(RowCellValue arg)
        {
            // Rows that are not a HiddenMessageRow, including a null row, are ignored and the task
            // completes at once.
            if (!(arg.CurrentRow is HiddenMessageRow hiddenMessageRow))
            {
                return Task.CompletedTask;
            }
            // An unboxing cast, so a CellValue that is null or not a bool throws here.
            hiddenMessageRow.Hidden = (bool)arg.CellValue;
            // Setting the property to null and then back to the same instance makes it change
            // twice. Any change handling in the HiddenMessages setter therefore runs even though
            // the row was edited in place.
            var tmpHiddenMessages = HiddenMessages;
            HiddenMessages = null;
            HiddenMessages = tmpHiddenMessages;
            return Task.CompletedTask;
        }

        public void ResetHiddenMessagesSettings()
        {
            // Clears the flag on every row, so a later ApplyGeneralSettings stores an empty
            // dictionary.
            HiddenMessages.ForEach(row => row.Hidden = false);
            var tmpHiddenMessages = HiddenMessages;
            HiddenMessages = null;
            HiddenMessages = tmpHiddenMessages;
        }

        private NorrorelObservableCollection<HiddenMessageRow> GetHiddenMessages()
        {
            // A missing key yields null, which the next line turns into an empty dictionary,
            // giving an empty grid.
            var stringHiddenMessages = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsGeneral_HiddenMessages.Name);
            var hiddenMessages = stringHiddenMessages?.FromJson<Dictionary<string, HiddenMessage>>() ?? new Dictionary<string, HiddenMessage>();
            // Only the dictionary values are used; SerializeHiddenMessages rebuilds the keys from
            // each message's DomainKey.
            return new NorrorelObservableCollection<HiddenMessageRow>(hiddenMessages.Values.Select(hiddenMessage => new HiddenMessageRow(hiddenMessage)).ToList());
        }

        private string SerializeHiddenMessages()
        {
            // Keeps only rows still marked hidden, keyed by DomainKey. For example, three rows
            // with two checked serialize to a two-entry dictionary. ToDictionary throws if two
            // hidden rows share a DomainKey.
            return HiddenMessages
                .Where(row => row.Hidden)
                .Select(row => row.HiddenMessage)
                .ToDictionary(hiddenMessage => hiddenMessage.DomainKey, hiddenMessage => hiddenMessage).ToJson();
        }
        #endregion
    }

    public partial class EditUserSettingsDialogViewModel
    {
        #region General Settings

        /// <summary>
        /// Booleans are stored as JSON. Because SerializeHiddenMessages drops unchecked rows,
        /// unhiding a message in the grid removes it from storage.
        /// </summary>
        public void ApplyGeneralSettings()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSetPreviousSolution.Name, AlwaysSetPreviousSolution.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_AlwaysSavePreviousSolution.Name, AlwaysSavePreviousSolution.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_HiddenMessages.Name, SerializeHiddenMessages(), false);
        }
        #endregion
    }

    public partial class EditUserSettingsDialogViewModel
    {
        #region EditUserSettingsDialog_DefaultConstraintTypes

        //General
        public void ApplyDefaultConstraintTypes()
        {
            // The recipe and ration settings write separate keys, so the order of these two calls
            // does not change the result.
            ApplyDefaultConstraintTypesForTheRecipes();
            ApplyDefaultConstraintTypesForTheRations();
        }

        //Recipes
        public string RecipeAbsoluteDefaultConstraintTypeName
        {
            get => _recipeAbsoluteDefaultConstraintTypeName;
            set
            {
                // string.Equals also handles null on either side, so an unchanged value raises no
                // notification.
                if (string.Equals(_recipeAbsoluteDefaultConstraintTypeName, value))
                {
                    return;
                }
                _recipeAbsoluteDefaultConstraintTypeName = value;
                OnPropertyChanged(nameof(RecipeAbsoluteDefaultConstraintTypeName));
            }
        }

        public string RecipePercentualDefaultConstraintTypeName
        {
            get => _recipePercentualDefaultConstraintTypeName;
            set
            {
                if (string.Equals(_recipePercentualDefaultConstraintTypeName, value))
                {
                    return;
                }
                _recipePercentualDefaultConstraintTypeName = value;
                OnPropertyChanged(nameof(RecipePercentualDefaultConstraintTypeName));
            }
        }

        /// <summary>
        /// Reverses the load-time mapping: the form shows AbsoluteIngoing where Absolute is stored.
        /// Choosing AbsoluteIngoing stores Absolute; any other name is stored unchanged.
        /// </summary>
        private void ApplyDefaultConstraintTypesForTheRecipes()
        {
            if (RecipeAbsoluteDefaultConstraintTypeName == DefaultConstraintType.AbsoluteIngoing.Name)
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name, DefaultConstraintType.Absolute.Name, false);
            }
            else
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name, RecipeAbsoluteDefaultConstraintTypeName, false);
            }

            if (RecipePercentualDefaultConstraintTypeName == DefaultConstraintType.AbsoluteIngoing.Name)
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name, DefaultConstraintType.Absolute.Name, false);
            }
            else
            {
                UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name, RecipePercentualDefaultConstraintTypeName, false);
            }
        }

        public void CreateRecipeDefaultConstraintTypeFormContext()
        {
            // A missing key falls back to the Absolute name from
            // BestmixFormulaMaterialConstraintType, which is a different type from
            // DefaultConstraintType.
            RecipeAbsoluteDefaultConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Absolute_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Absolute.Name;
            // Absolute is removed from absoluteOptions below, so a stored Absolute is shown as
            // AbsoluteIngoing to give the lookup a matching entry.
            if (RecipeAbsoluteDefaultConstraintTypeName == DefaultConstraintType.Absolute.Name)
            {
                RecipeAbsoluteDefaultConstraintTypeName = DefaultConstraintType.AbsoluteIngoing.Name;
            }
            // A missing key falls back to the Amount name, again taken from
            // BestmixFormulaMaterialConstraintType.
            RecipePercentualDefaultConstraintTypeName = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_Percentual_DefaultConstraintTypeName.Name) ?? BestmixFormulaMaterialConstraintType.Amount.Name;
            if (RecipePercentualDefaultConstraintTypeName == DefaultConstraintType.Absolute.Name)
            {
                RecipePercentualDefaultConstraintTypeName = DefaultConstraintType.AbsoluteIngoing.Name;
            }

            // Offers every non-concentrate type except Absolute, which the form represents as
            // AbsoluteIngoing.
            var absoluteOptions = DefaultConstraintType.GetAllNonConcentrate().Except(new List<DefaultConstraintType> { DefaultConstraintType.Absolute }).ToList();
            var percentualOptions = DefaultConstraintType.GetPercentualSpecific();

            var formContext = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            formContext.AddFieldTitle(BestmixToken.UiLabel_DefaultConstraintTypeForComposition);
            formContext.AddFieldLabel(BestmixToken.UiLabel_AbsoluteRecipesType);
            // The lookup is bound to the property through the expression and indented 25 under its
            // label. The width is the integer 300 cast to DisplayWidth.
            formContext
                .AddFieldEnumLookup(BestmixToken.Field_Default, x => x.RecipeAbsoluteDefaultConstraintTypeName, absoluteOptions, RecipeAbsoluteDefaultConstraintTypeChanged, displayWidth: (Norrorel.Framework.Enums.DisplayWidth)300)
                .WithIndentation(25);
            formContext.AddFieldLabel(BestmixToken.UiLabel_PercentualRecipesType);
            formContext
                .AddFieldEnumLookup(BestmixToken.Field_Default, x => x.RecipePercentualDefaultConstraintTypeName, percentualOptions, RecipePercentualDefaultConstraintTypeChanged, displayWidth: (Norrorel.Framework.Enums.DisplayWidth)300)
                .WithIndentation(25);
            // Setting Entity to this makes the field expressions read and write this dialog's
            // properties.
            formContext.Entity = this;
            formContext.LabelWidth = 250;
            RecipeDefaultConstraintTypeForm = formContext;
        }

        public bool RecipeAutomaticRunEvaluationEquation
        {
            get => _recipeAutomaticRunEvaluationEquation;
            set
            {
                if (_recipeAutomaticRunEvaluationEquation == value)
                {
                    return;
                }
                _recipeAutomaticRunEvaluationEquation = value;
                OnPropertyChanged(nameof(RecipeAutomaticRunEvaluationEquation));
            }
        }

        public bool RecipeAutomaticRunFinancialEquation
        {
            get => _recipeAutomaticRunFinancialEquation;
            set
            {
                if (_recipeAutomaticRunFinancialEquation == value)
                {
                    return;
                }
                _recipeAutomaticRunFinancialEquation = value;
                OnPropertyChanged(nameof(RecipeAutomaticRunFinancialEquation));
            }
        }

        public void CreateRecipeEquationsContext()
        {
            // The stored JSON is read as a nullable bool and defaults to true, so a missing
            // setting shows as switched on.
            RecipeAutomaticRunEvaluationEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticEvaluationEquation.Name).FromJson<bool?>().GetValueOrDefault(true);
            RecipeAutomaticRunFinancialEquation = UserSettingsService.Data.GetValueForKey(UserSettingKey.UserSettingsRecipe_AutomaticFinancialEquation.Name).FromJson<bool?>().GetValueOrDefault(true);
            var formContext = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            formContext.AddFieldTitle(BestmixToken.UiLabel_Equations);
            // Each checkbox callback writes the property and reports success with true.
            formContext.AddFieldCheckBox(BestmixToken.Field_AutomaticRunEvaluationEquation, x => x.RecipeAutomaticRunEvaluationEquation, arg =>
            {
                RecipeAutomaticRunEvaluationEquation = arg;
                return Task.FromResult(true);
            });
            formContext.AddFieldCheckBox(BestmixToken.Field_AutomaticRunFinancialEquation, x => x.RecipeAutomaticRunFinancialEquation, arg =>
            {
                RecipeAutomaticRunFinancialEquation = arg;
                return Task.FromResult(true);
            });
            formContext.Entity = this;
            formContext.LabelWidth = 250;
            RecipeEquationsForm = formContext;
        }

        #endregion
    }

    public partial class EditUserSettingsDialogViewModel
    {
        #region EditUserSettingsDialog_SubRecipesSettings
        /// <summary>
        /// Like the other flags below, the setter raises a change notification only when the value
        /// really changes.
        /// </summary>
        public bool RecipeShowChangedSubRecipes
        {
            get => _recipeShowChangedSubRecipes;
            set
            {
                if (_recipeShowChangedSubRecipes == value)
                {
                    return;
                }
                _recipeShowChangedSubRecipes = value;
                OnPropertyChanged(nameof(RecipeShowChangedSubRecipes));
            }
        }

        /// <summary>
        /// Written back by ApplySubRecipesSettings under the AllowSaveSubRecipesManual key.
        /// </summary>
        public bool AllowSaveSubRecipesManual
        {
            get => _allowSaveSubRecipesManual;
            set
            {
                if (_allowSaveSubRecipesManual == value)
                {
                    return;
                }
                _allowSaveSubRecipesManual = value;
                OnPropertyChanged(nameof(AllowSaveSubRecipesManual));
            }
        }

        /// <summary>
        /// Written back by ApplySubRecipesSettings under the AllowSaveSubRecipesFixed key.
        /// </summary>
        public bool AllowSaveSubRecipesFixed
        {
            get => _allowSaveSubRecipesFixed;
            set
            {
                if (_allowSaveSubRecipesFixed == value)
                {
                    return;
                }
                _allowSaveSubRecipesFixed = value;
                OnPropertyChanged(nameof(AllowSaveSubRecipesFixed));
            }
        }
        #endregion
    }

    public partial class EditUserSettingsDialogViewModel
    {
        #region EditUserSettingsDialog_RecipeCompositionView
        /// <summary>
        /// Only updates the property; nothing is stored until ApplyChangeRecipeCompositionView
        /// runs.
        /// </summary>
        public void SwitchRecipeCompositionToggleView(HasCompositionToggleView view)
        {
            RecipeCompositionToggleView = view;
        }

        public void ApplySubRecipesSettings()
        {
            // Besides the three sub-recipe flags, this also stores CloseEntityAfterPP under the
            // general CloseItemAfterPP key.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_ShowChangedSubRecipes.Name, RecipeShowChangedSubRecipes.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_AllowSaveSubRecipesManual.Name, AllowSaveSubRecipesManual.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_AllowSaveSubRecipesFixed.Name, AllowSaveSubRecipesFixed.ToJson(), false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsGeneral_CloseItemAfterPP.Name, CloseEntityAfterPP.ToJson(), false);
        }

        public void ApplyChangeRecipeCompositionView()
        {
            // The view is stored as its integer value in JSON, so renumbering the enum members
            // would change how existing stored values are read.
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRecipe_CompositionToggleView.Name, ((int)RecipeCompositionToggleView).ToJson(), false);
        }

        /// <summary>
        /// The form holds only a title and no fields.
        /// </summary>
        public void CreateDefaultCompositionToggleContext()
        {
            var formContext = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
            formContext.AddFieldTitle(BestmixToken.UiLabel_DefaultCompositionToggleView);
            formContext.Entity = this;
            DefaultCompositionToggleContext = formContext;
        }
        #endregion

        /// <summary>
        /// These icon flags follow the same pattern and raise notifications only on a real change.
        /// </summary>
        public bool RecipeShowLocalValueIcons
        {
            get => _recipeShowLocalValueIcons;
            set
            {
                if (_recipeShowLocalValueIcons == value)
                {
                    return;
                }
                _recipeShowLocalValueIcons = value;
                OnPropertyChanged(nameof(RecipeShowLocalValueIcons));
            }
        }

        /// <summary>
        /// Same change check as the other flags: assigning the current value raises no
        /// notification.
        /// </summary>
        public bool RecipeShowFrameworkValueIcons
        {
            get => _recipeShowFrameworkValueIcons;
            set
            {
                if (_recipeShowFrameworkValueIcons == value)
                {
                    return;
                }
                _recipeShowFrameworkValueIcons = value;
                OnPropertyChanged(nameof(RecipeShowFrameworkValueIcons));
            }
        }

        /// <summary>
        /// Same change check: a notification is raised only when the value differs from the stored
        /// field.
        /// </summary>
        public bool RecipeShowFrameworkOverwrittenIcons
        {
            get => _recipeShowFrameworkOverwrittenIcons;
            set
            {
                if (_recipeShowFrameworkOverwrittenIcons == value)
                {
                    return;
                }
                _recipeShowFrameworkOverwrittenIcons = value;
                OnPropertyChanged(nameof(RecipeShowFrameworkOverwrittenIcons));
            }
        }
    }

    public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
    {
        /// <summary>
        /// The ration names are stored exactly as held, with no AbsoluteIngoing-to-Absolute mapping
        /// as the recipe settings have.
        /// </summary>
        private void ApplyDefaultConstraintTypesForTheRations()
        {
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name, RationAbsoluteDefaultConstraintTypeBasisName, false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name, RationAbsoluteDefaultConstraintTypeConcentrateName, false);
            UserSettingsService.Data.SetValueForKey(UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name, RationPercentualDefaultConstraintTypeName, false);
        }
    }
}
