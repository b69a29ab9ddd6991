/*
 * Builds the form contexts for several groups of recipe and ration user settings in the
 * edit-user-settings dialog, and writes some of them back to the settings store. Most Create
 * methods first load their values from UserSettingsService.Data, using hard-coded fallbacks when a
 * value is null. Each one then builds a NorrorelFormContext whose fields bind by expression to
 * properties, with change callbacks that write through the same properties, and stores the
 * finished form in a property. The swing form is the exception: it binds to WdsEdit and recomputes
 * its own visibility flags whenever the swing type or basis changes.
 * ApplyRecipePushPullFrameworkSettings and ApplyChangeRationCompositionView serialize current
 * values back under the same keys they are read from.
 */
#region

using System.Linq.Expressions;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Interfaces.ViewModelFunctions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Enums;
using Newtonsoft.Json;
using WorkingDataSet = Bestmix.Domain.Helpers.WorkingDataSet;

#endregion

namespace Bestmix.Frontend.ViewModels.Common;

public partial class EditUserSettingsDialogViewModel : DialogViewModelBase, ICanConfirm, ICanCancel
{
    public void CreateRecipePushPullFrameworkContext()
    {
        // A null result from FromJson<bool?> falls back through ?? to the defaults: local-value
        // icons start off, while framework and overwritten icons start on.
        this.RecipeShowLocalValueIcons =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name).FromJson<bool?>() ?? false;
        this.RecipeShowFrameworkValueIcons =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name).FromJson<bool?>() ?? true;
        this.RecipeShowFrameworkOverwrittenIcons =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name)
                .FromJson<bool?>() ?? true;
        // The form is typed to this view model, so the x => x.Recipe... expressions bind to the
        // three properties loaded above. The values stay only in memory until
        // ApplyRecipePushPullFrameworkSettings persists them.
        var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        form.AddFieldTitle(BestmixToken.UiLabel_PushPullFramework);
        form.AddFieldLabel(BestmixToken.UiLabel_ShowIconsFor);
        // Each callback sets the property and returns a completed true task. WithIndentation(25)
        // places the three checkboxes under the "show icons for" label.
        form.AddFieldCheckBox(BestmixToken.Field_LocalValues, x => x.RecipeShowLocalValueIcons,
            arg =>
            {
                this.RecipeShowLocalValueIcons = arg;
                return Task.FromResult(true);
            }).WithIndentation(25);
        form.AddFieldCheckBox(BestmixToken.Field_FrameworkValues, x => x.RecipeShowFrameworkValueIcons,
            arg =>
            {
                this.RecipeShowFrameworkValueIcons = arg;
                return Task.FromResult(true);
            }).WithIndentation(25);
        form.AddFieldCheckBox(BestmixToken.Field_OverwrittenFrameworkValues, x => x.RecipeShowFrameworkOverwrittenIcons,
            arg =>
            {
                this.RecipeShowFrameworkOverwrittenIcons = arg;
                return Task.FromResult(true);
            }).WithIndentation(25);
        // Entity is the instance the field expressions are evaluated against; here that is this
        // view model itself.
        form.Entity = this;
        this.RecipePushPullFrameworkForm = form;
    }

    /// <summary>
    /// Awaiting Task.CompletedTask lets the method satisfy the async signature while finishing
    /// synchronously. The name is stored as given, unlike the ration handlers below, which pass it
    /// through GetByName first.
    /// </summary>
    private async Task RecipeAbsoluteDefaultConstraintTypeChanged(string arg)
    {
        await Task.CompletedTask;
        this.RecipeAbsoluteDefaultConstraintTypeName = arg;
    }

    private async Task RecipePercentualDefaultConstraintTypeChanged(string arg)
    {
        await Task.CompletedTask;
        this.RecipePercentualDefaultConstraintTypeName = arg;
    }

    /// <summary>
    /// Writes the three booleans as JSON under the same keys CreateRecipePushPullFrameworkContext
    /// reads, so a saved value is what the next dialog opening loads instead of the fallback.
    /// </summary>
    private void ApplyRecipePushPullFrameworkSettings()
    {
        this.UserSettingsService.Data.SetValueForKey(
            UserSettingKey.UserSettingsRecipe_ShowLocalValueIcons.Name,
            this.RecipeShowLocalValueIcons.ToJson());
        this.UserSettingsService.Data.SetValueForKey(
            UserSettingKey.UserSettingsRecipe_ShowFrameworkValueIcons.Name,
            this.RecipeShowFrameworkValueIcons.ToJson());
        this.UserSettingsService.Data.SetValueForKey(
            UserSettingKey.UserSettingsRecipe_ShowFrameworkOverwrittenIcons.Name,
            this.RecipeShowFrameworkOverwrittenIcons.ToJson());
    }


    /// <summary>
    /// Swing settings
    /// </summary>
    public bool RecipeSwingPeriodVisible
    {
        // The setter is private, so only SetRecipeSwingPeriodVisible changes this flag. The
        // equality check skips the notification when recomputation yields the same value.
        get => this._recipeSwingPeriodVisible;
        private set
        {
            if (this._recipeSwingPeriodVisible == value)
            {
                return;
            }

            this._recipeSwingPeriodVisible = value;
            this.OnPropertyChanged(nameof(this.RecipeSwingPeriodVisible));
        }
    }

    public bool RecipeSwingBasedOnVisible
    {
        // Set only by SetRecipeSwingBasedOnVisible; it drives the dynamic visibility of the
        // based-on lookup.
        get => this._recipeSwingBasedOnVisible;
        private set
        {
            if (this._recipeSwingBasedOnVisible == value)
            {
                return;
            }

            this._recipeSwingBasedOnVisible = value;
            this.OnPropertyChanged(nameof(this.RecipeSwingBasedOnVisible));
        }
    }

    /// <summary>
    /// Whenever areDetailsScreenOpen evaluates true, all three swing fields become read-only. The
    /// form's entity is WdsEdit, so swing edits land directly in the working data set rather than
    /// in properties of this view model.
    /// </summary>
    public void CreateRecipeSwingSettingsContext(Expression<Func<bool>> areDetailsScreenOpen)
    {
        var form = new NorrorelFormContext<WorkingDataSet>();
        // Unlike the other forms in this file, this one sets NoValidationRequired to false, and it
        // is also the only one with a dynamically required field.
        form.NoValidationRequired = false;
        form.AddFieldTitle(BestmixToken.Navigation_SwingSettings);
        // A type change writes to WdsEdit and then recomputes both flags. Both helpers read
        // WdsEdit directly, so their order does not matter, but the write must come first. The
        // async lambda has no await and completes synchronously.
        form.AddFieldEnumLookup(NorrorelTranslateToken.Field_Type, x => x.SwingTypeName, BestmixSwingType.GetAll(),
                async arg =>
                {
                    this.WdsEdit.SwingTypeName = arg;
                    this.SetRecipeSwingBasedOnVisible();
                    this.SetRecipeSwingPeriodVisible();
                },
                Norrorel.Framework.Enums.DisplayWidth.Medium)
            .WithDynamicIsReadOnly(areDetailsScreenOpen);
        // This lookup is shown only while a swing type other than NoSwing is selected. Changing
        // the basis can only affect period visibility, so only that flag is recomputed.
        form.AddFieldEnumLookup(BestmixToken.Field_BasedOn, x => x.SwingBasedOnTypeName,
                BestmixSwingBasedOnType.GetAll(),
                async arg =>
                {
                    this.WdsEdit.SwingBasedOnTypeName = arg;
                    this.SetRecipeSwingPeriodVisible();
                },
                Norrorel.Framework.Enums.DisplayWidth.Medium)
            .WithDynamicIsVisible(() => this.RecipeSwingBasedOnVisible)
            .WithDynamicIsReadOnly(areDetailsScreenOpen);
        // Visibility and required-ness share one condition, so a hidden swing period never makes
        // the form require a value the user cannot see.
        form.AddFieldNumericInt(BestmixToken.Field_SwingPeriod, x => x.SwingPeriod)
            .WithDynamicIsVisible(() => this.RecipeSwingPeriodVisible)
            .WithDynamicIsRequired(() => this.RecipeSwingPeriodVisible)
            .WithDynamicIsReadOnly(areDetailsScreenOpen)
            .WithPostfixToken(BestmixToken.UiLabel_Days_Suffix);
        // Both flags are computed from the loaded WdsEdit before the form is published. This makes
        // the first render show the correct fields without waiting for a change event.
        form.Entity = this.WdsEdit;
        this.SetRecipeSwingBasedOnVisible();
        this.SetRecipeSwingPeriodVisible();
        this.RecipeSwingSettingsForm = form;
    }

    /// <summary>
    /// RecipeSwingOptionsVisible is switched together with the based-on flag, so both are true
    /// exactly when the swing type is not NoSwing.
    /// </summary>
    private void SetRecipeSwingBasedOnVisible()
    {
        if (this.WdsEdit.SwingTypeName != BestmixSwingType.NoSwing.Name)
        {
            this.RecipeSwingBasedOnVisible = true;
            this.RecipeSwingOptionsVisible = true;
        }
        else
        {
            this.RecipeSwingBasedOnVisible = false;
            this.RecipeSwingOptionsVisible = false;
        }
    }

    /// <summary>
    /// With type NoSwing the period is hidden regardless of basis. With any other type it is hidden
    /// when the basis is null or ActiveProduct, and shown for every other basis.
    /// </summary>
    private void SetRecipeSwingPeriodVisible()
    {
        if (this.WdsEdit.SwingTypeName != BestmixSwingType.NoSwing.Name &&
            this.WdsEdit.SwingBasedOnTypeName != null &&
            this.WdsEdit.SwingBasedOnTypeName != BestmixSwingBasedOnType.ActiveProduct.Name)
        {
            this.RecipeSwingPeriodVisible = true;
        }
        else
        {
            this.RecipeSwingPeriodVisible = false;
        }
    }

    /// <summary>
    /// Snapshot Settings
    /// </summary>
    public bool RecipeTakeSnapshoptAutomatically
    {
        get => this._recipeTakeSnapshoptAutomatically;
        set
        {
            if (this._recipeTakeSnapshoptAutomatically == value)
            {
                return;
            }

            this._recipeTakeSnapshoptAutomatically = value;
            this.OnPropertyChanged(nameof(this.RecipeTakeSnapshoptAutomatically));
        }
    }

    public void CreateRecipeTakeSnapshotAutomaticallyContext()
    {
        // When the stored value decodes to null, automatic recipe snapshots default to on.
        this.RecipeTakeSnapshoptAutomatically =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRecipe_TakeAutomaticallySnapshot.Name)
                .FromJson<bool?>() ??
            true;
        var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        form.AddFieldTitle(BestmixToken.UiLabel_Snapshot);
        // The async callback contains no await and completes synchronously. LabelWidth 250 widens
        // the label column for the longer checkbox text.
        form.AddFieldCheckBox(BestmixToken.Field_AutomaticallyTakeSnapshot,
            x => x.RecipeTakeSnapshoptAutomatically, async arg => { this.RecipeTakeSnapshoptAutomatically = arg; });
        form.Entity = this;
        form.LabelWidth = 250;
        this.RecipeTakeSnapshotAutomaticallyForm = form;
    }

    /// <summary>
    /// Only the in-memory choice changes here; it reaches the settings store when
    /// ApplyChangeRationCompositionView runs.
    /// </summary>
    public void SwitchRationCompositionToggleView(HasCompositionToggleView view)
    {
        this.RationCompositionToggleView = view;
    }

    public void ApplyChangeRationCompositionView()
    {
        // The enum is cast to int before JSON serialization, so the stored setting is the numeric
        // value of the enum member.
        this.UserSettingsService.Data.SetValueForKey(
            UserSettingKey.UserSettingsRation_CompositionToggleView.Name, ((int)this.RationCompositionToggleView).ToJson());
    }

    public string RationAbsoluteDefaultConstraintTypeBasisName
    {
        get => this._rationAbsoluteDefaultConstraintTypeBasisName;
        set
        {
            // Ordinal comparison; two nulls compare equal, so assigning null twice raises no
            // notification.
            if (string.Equals(this._rationAbsoluteDefaultConstraintTypeBasisName, value, StringComparison.Ordinal))
            {
                return;
            }

            this._rationAbsoluteDefaultConstraintTypeBasisName = value;
            this.OnPropertyChanged(nameof(this.RationAbsoluteDefaultConstraintTypeBasisName));
        }
    }

    public string RationAbsoluteDefaultConstraintTypeConcentrateName
    {
        get => this._rationAbsoluteDefaultConstraintTypeConcentrateName;
        set
        {
            if (string.Equals(this._rationAbsoluteDefaultConstraintTypeConcentrateName, value, StringComparison.Ordinal))
            {
                return;
            }

            this._rationAbsoluteDefaultConstraintTypeConcentrateName = value;
            this.OnPropertyChanged(nameof(this.RationAbsoluteDefaultConstraintTypeConcentrateName));
        }
    }

    public string RationPercentualDefaultConstraintTypeName
    {
        get => this._rationPercentualDefaultConstraintTypeName;
        set
        {
            if (string.Equals(this._rationPercentualDefaultConstraintTypeName, value, StringComparison.Ordinal))
            {
                return;
            }

            this._rationPercentualDefaultConstraintTypeName = value;
            this.OnPropertyChanged(nameof(this.RationPercentualDefaultConstraintTypeName));
        }
    }

    public void CreateRationDefaultConstraintTypeFormContext()
    {
        // These three values are read as raw strings, not decoded with FromJson. When a key has no
        // stored value, they fall back to Absolute, AmountConcentrate and Amount respectively.
        this.RationAbsoluteDefaultConstraintTypeBasisName =
            this.UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRation_DefaultConstraintTypeName.Name) ??
            BestmixFormulaMaterialConstraintType.Absolute.Name;
        this.RationAbsoluteDefaultConstraintTypeConcentrateName =
            this.UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRation_DefaultConstraintTypeConcentrateName.Name) ??
            BestmixFormulaMaterialConstraintType.AmountConcentrate.Name;
        this.RationPercentualDefaultConstraintTypeName =
            this.UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRation_Percentual_DefaultConstraintTypeName.Name) ??
            BestmixFormulaMaterialConstraintType.Amount.Name;
        var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        form.AddFieldTitle(BestmixToken.UiLabel_DefaultConstraintTypeForComposition);
        // Each of the three lookup lists is a separate subset, from non-concentrate, concentrate
        // or percentual-specific types, with AbsoluteIngoing removed from all of them.
        var defaultConstraintTypesListAbsoluteRation =
            DefaultConstraintType.GetAllNonConcentrate().Except([DefaultConstraintType.AbsoluteIngoing]).ToList();
        form.AddFieldLabel(BestmixToken.UiLabel_AbsoluteRationsTypeBasis);
        form.AddFieldEnumLookup(BestmixToken.Field_Default, x => x.RationAbsoluteDefaultConstraintTypeBasisName,
                defaultConstraintTypesListAbsoluteRation, this.RationAbsoluteDefaultConstraintTypeBasisChanged, Norrorel.Framework.Enums.DisplayWidth.Medium)
            .WithIndentation(25);
        // Entity and LabelWidth are assigned again at the end of the method with the same values,
        // so this first assignment has no further effect.
        form.Entity = this;
        form.LabelWidth = 250;
        var defaultConstraintTypesListAbsoluteRationConcentrate =
            DefaultConstraintType.GetAllConcentrate().Except([DefaultConstraintType.AbsoluteIngoing]).ToList();
        form.AddFieldLabel(BestmixToken.UiLabel_AbsoluteRationsTypeConcentrate);
        // The concentrate default uses its own property and handler, so changing it leaves the
        // basis default untouched.
        form.AddFieldEnumLookup(BestmixToken.Field_Default,
                x => x.RationAbsoluteDefaultConstraintTypeConcentrateName,
                defaultConstraintTypesListAbsoluteRationConcentrate,
                this.RationAbsoluteDefaultConstraintTypeConcentrateChanged, Norrorel.Framework.Enums.DisplayWidth.Medium)
            .WithIndentation(25);
        var defaultConstraintTypesListPercentualRation =
            DefaultConstraintType.GetPercentualSpecific().Except([DefaultConstraintType.AbsoluteIngoing]).ToList();
        form.AddFieldLabel(BestmixToken.UiLabel_PercentualRationsType);
        form.AddFieldEnumLookup(BestmixToken.Field_Default, x => x.RationPercentualDefaultConstraintTypeName,
                defaultConstraintTypesListPercentualRation,
                this.RationPercentualDefaultConstraintTypeChanged, Norrorel.Framework.Enums.DisplayWidth.Medium)
            .WithIndentation(25);
        form.Entity = this;
        form.LabelWidth = 250;
        // Only the form is published here; the three names stay in properties of this view model.
        this.RationDefaultConstraintTypeForm = form;
    }


    /// <summary>
    /// Loaded by CreateRationEquationsContext and edited through its checkbox.
    /// </summary>
    public bool RationAutomaticRunEvaluationEquation
    {
        get => this._rationAutomaticRunEvaluationEquation;
        set
        {
            if (this._rationAutomaticRunEvaluationEquation == value)
            {
                return;
            }

            this._rationAutomaticRunEvaluationEquation = value;
            this.OnPropertyChanged(nameof(this.RationAutomaticRunEvaluationEquation));
        }
    }

    public bool RationAutomaticRunFinancialEquation
    {
        get => this._rationAutomaticRunFinancialEquation;
        set
        {
            if (this._rationAutomaticRunFinancialEquation == value)
            {
                return;
            }

            this._rationAutomaticRunFinancialEquation = value;
            this.OnPropertyChanged(nameof(this.RationAutomaticRunFinancialEquation));
        }
    }

    public void CreateRationEquationsContext()
    {
        // Both automatic equation runs default to on when the stored value decodes to null.
        this.RationAutomaticRunEvaluationEquation =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRation_AutomaticEvaluationEquation.Name)
                .FromJson<bool?>() ??
            true;
        this.RationAutomaticRunFinancialEquation =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRation_AutomaticFinancialEquation.Name)
                .FromJson<bool?>() ??
            true;
        var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        form.AddFieldTitle(BestmixToken.UiLabel_Equations);
        // Each checkbox callback sets its property and returns a completed true task, so nothing
        // is persisted at this point.
        form.AddFieldCheckBox(BestmixToken.Field_AutomaticRunEvaluationEquation,
            x => x.RationAutomaticRunEvaluationEquation, arg =>
            {
                this.RationAutomaticRunEvaluationEquation = arg;
                return Task.FromResult(true);
            });
        form.AddFieldCheckBox(BestmixToken.Field_AutomaticRunFinancialEquation,
            x => x.RationAutomaticRunFinancialEquation, arg =>
            {
                this.RationAutomaticRunFinancialEquation = arg;
                return Task.FromResult(true);
            });
        form.Entity = this;
        form.LabelWidth = 250;
        this.RationEquationsForm = form;
    }

    /// <summary>
    /// The selected name is resolved with GetByName and the property takes the resolved type's
    /// Name. If nothing is found, ?. yields null and the property is cleared; for example, an
    /// unknown name "X" results in null.
    /// </summary>
    private async Task RationAbsoluteDefaultConstraintTypeBasisChanged(string arg)
    {
        await Task.CompletedTask;
        this.RationAbsoluteDefaultConstraintTypeBasisName =
            BestmixFormulaMaterialConstraintType.GetByName(arg)?.Name;
    }

    /// <summary>
    /// Same resolution as the basis handler, applied to the concentrate default.
    /// </summary>
    private async Task RationAbsoluteDefaultConstraintTypeConcentrateChanged(string arg)
    {
        await Task.CompletedTask;
        this.RationAbsoluteDefaultConstraintTypeConcentrateName =
            BestmixFormulaMaterialConstraintType.GetByName(arg)?.Name;
    }

    /// <summary>
    /// Same resolution, applied to the percentual default; an unresolved name again leaves the
    /// property null.
    /// </summary>
    private async Task RationPercentualDefaultConstraintTypeChanged(string arg)
    {
        await Task.CompletedTask;
        this.RationPercentualDefaultConstraintTypeName =
            BestmixFormulaMaterialConstraintType.GetByName(arg)?.Name;
    }


    /// <summary>
    /// Loaded by CreateRationTakeSnapshotAutomaticallyContext and bound to its single checkbox.
    /// </summary>
    public bool RationTakeSnapshoptAutomatically
    {
        get => this._rationTakeSnapshoptAutomatically;
        set
        {
            if (this._rationTakeSnapshoptAutomatically == value)
            {
                return;
            }

            this._rationTakeSnapshoptAutomatically = value;
            this.OnPropertyChanged(nameof(this.RationTakeSnapshoptAutomatically));
        }
    }

    public void CreateRationTakeSnapshotAutomaticallyContext()
    {
        // Mirrors the recipe snapshot setting but reads its own ration key, also defaulting to
        // true.
        this.RationTakeSnapshoptAutomatically =
            this.UserSettingsService.Data
                .GetValueForKey(UserSettingKey.UserSettingsRation_TakeAutomaticallySnapshot.Name)
                .FromJson<bool?>() ??
            true;
        var form = new NorrorelFormContext<EditUserSettingsDialogViewModel>();
        form.AddFieldTitle(BestmixToken.UiLabel_Snapshot);
        // Uses the same field token as the recipe snapshot form but binds to the ration property,
        // so the two settings are edited independently.
        form.AddFieldCheckBox(BestmixToken.Field_AutomaticallyTakeSnapshot,
            x => x.RationTakeSnapshoptAutomatically, async arg => { this.RationTakeSnapshoptAutomatically = arg; });
        form.Entity = this;
        form.LabelWidth = 250;
        this.RationTakeSnapshotAutomaticallyForm = form;
    }
}
