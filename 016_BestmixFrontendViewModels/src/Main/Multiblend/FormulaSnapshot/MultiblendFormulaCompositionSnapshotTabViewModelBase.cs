using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Main.Multiblend.Business;
using DomainObjectFunctionPermissions = Bestmix.Domain.DomainObjectFunctionPermissions;

namespace Bestmix.Frontend.ViewModels.Main.Multiblend.FormulaSnapshot
{
    public abstract class MultiblendFormulaCompositionSnapshotTabViewModelBase :
        MultiblendFormulaSnapshotTabViewModelBase,
        IMultiblendFormulaCompositionSnapshotTabViewModel
    {
        #region Fields

        /// <summary>
        /// The snapshot controller passed to this tab.
        /// </summary>
        private protected readonly MultiblendFormulaSnapshotController _snapshotController;

        /// <summary>
        /// User-setting key under which the grid persists its layout.
        /// </summary>
        private protected readonly NorrorelUserSettingKey _gridUserSettingKey;

        /// <summary>
        /// The composition unit description shown next to the numeric fields.
        /// Captured once in the base constructor from
        /// <see cref="WorkingDataSet.UnitSystem"/>.
        /// </summary>
        private protected readonly string _unitDescription;

        /// <summary>
        /// Number of decimal places for the composition values, read from the
        /// <see cref="UserSettingKey.UserSettingsRecipe_CompositionDecimals"/> user setting;
        /// 4 when the setting is missing. Captured once in the base constructor.
        /// </summary>
        private protected readonly int _compositionDecimals;

        private int _recipeId;
        private string _compositionValueTypeName;

        #endregion

        #region Constructor

        public MultiblendFormulaCompositionSnapshotTabViewModelBase(
            MultiblendFormulaSnapshotController snapshotController,
            NorrorelUserSettingKey gridUserSettingKey)
            : base(snapshotController)
        {
            _snapshotController = snapshotController;
            _gridUserSettingKey = gridUserSettingKey;

            WorkingDataSet workingData = new WorkingDataSet(ClientContext);
            // A missing unit system or composition unit leaves the description empty, so the
            // Absolute label gets an empty unit.
            _unitDescription = workingData.UnitSystem?.CompositionUnit?.DescriptionOrNoDescription ?? string.Empty;

            string decimalsSetting = UserSettingsService.Data.GetValueForKey(
                UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name);

            // A missing setting falls back to 4 decimals; a stored value is read as JSON, so a
            // stored "2" gives 2.
            _compositionDecimals = decimalsSetting == null
                ? 4
                : decimalsSetting.FromJson<int>();

            // The grid opens on the Amount value type.
            CompositionValueTypeName = BestmixFormulaMaterialConstraintType.Amount.Name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The currently selected recipe id, set in
        /// <see cref="OnAfterRecipeSelected(int, NorrorelTypedId, int?)"/>.
        /// </summary>
        public int RecipeId
        {
            get { return _recipeId; }
            private set
            {
                // Equal ids return early, so reselecting the same recipe raises no property
                // change.
                if (_recipeId == value)
                {
                    return;
                }

                _recipeId = value;
                OnPropertyChanged(nameof(RecipeId));
            }
        }

        /// <summary>
        /// The selected composition value type name. Defaults to
        /// <see cref="BestmixFormulaMaterialConstraintType.Amount"/> in the constructor and is
        /// changed via <see cref="CompositionValueTypeChanged"/>.
        /// </summary>
        public string CompositionValueTypeName
        {
            get { return _compositionValueTypeName; }
            private set
            {
                // The ordinal comparison means names that differ only in case count as different
                // values.
                if (string.Equals(_compositionValueTypeName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _compositionValueTypeName = value;
                OnPropertyChanged(nameof(CompositionValueTypeName));
            }
        }

        /// <summary>
        /// Whether the current user is permitted to see ingredient prices. Forwards
        /// <see cref="DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ShowPrices"/>
        /// to the permissions' HasFunctionPermission check.
        /// </summary>
        public bool HasFunctionShowPrices
        {
            get
            {
                // The false argument is handed on to HasFunctionPermission with the
                // RecipeFunction_ShowPrices permission.
                return Permissions.HasFunctionPermission(
                    DomainObjectFunctionPermissions.BestmixFunctionPermission.RecipeFunction_ShowPrices, false);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called when a recipe is selected. Stores the recipe id, the typed formula id
        /// and the optional site id, then refreshes the rows.
        /// </summary>
        public virtual async Task OnAfterRecipeSelected(int recipeId, NorrorelTypedId formulaTypedId, int? siteId = null)
        {
            // The formula id, recipe id and site id are all assigned before the refresh, because
            // the reload depends on the new selection.
            SelectedFormulaTypedId = formulaTypedId;
            RecipeId = recipeId;

            // When no site id is passed, no site filter applies: the global site -1 is used
            // rather than the previous recipe's site.
            FormulaSiteId = siteId ?? -1;

            await RefreshRowsInstantlyOrDelayed();
        }

        /// <summary>
        /// Raised when the user picks a different composition value type.
        /// </summary>
        public event EventHandler<SnapshotCompositionValueTypedChangedEventArgs> OnCompositionValueTypeChanged;

        /// <summary>
        /// Switches the composition value type and reloads the rows. No-op when the incoming
        /// value already matches. Raises <see cref="OnCompositionValueTypeChanged"/> afterwards.
        /// </summary>
        public virtual async Task CompositionValueTypeChanged(string compositionValueTypeName)
        {
            // The comparison against the current value makes a repeated pick of the same type a
            // no-op, so no reload happens and no event is raised.
            if (CompositionValueTypeName != compositionValueTypeName)
            {
                CompositionValueTypeName = compositionValueTypeName;
                // The rows are reloaded before the event is raised, so any listener reacting to
                // the switch runs after the refresh has finished or been scheduled.
                await RefreshRowsInstantlyOrDelayed();
                SnapshotCompositionValueTypedChangedEventArgs args = new SnapshotCompositionValueTypedChangedEventArgs(compositionValueTypeName);
                OnCompositionValueTypeChanged?.Invoke(this, args);
            }
        }
        #endregion

        /// <summary>
        /// Builds a form context with an enum selector that edits
        /// <see cref="CompositionValueTypeName"/>. The options are non-static clones of
        /// <see cref="BestmixFormulaMaterialConstraintType.Amount"/> (labelled as percentage) and
        /// <see cref="BestmixFormulaMaterialConstraintType.Absolute"/> (labelled with the
        /// composition unit); a change is handled by <see cref="CompositionValueTypeChanged"/>.
        /// </summary>
        /// <typeparam name="TViewModel">
        /// ViewModel type. Must extend
        /// <see cref="MultiblendFormulaCompositionSnapshotTabViewModelBase"/>.
        /// </typeparam>
        /// <returns>The form context.</returns>
        private protected NorrorelFormContext2<TViewModel> CreateDisplayTypeContext<TViewModel>()
        where TViewModel : MultiblendFormulaCompositionSnapshotTabViewModelBase
        {
            // The "as" cast yields null if this instance is not a TViewModel, and the form context
            // is then built on a null view model.
            NorrorelFormContext2<TViewModel> formContext = new NorrorelFormContext2<TViewModel>(this as TViewModel);
            // Clones are used because the translate tokens are reassigned below; setting them on
            // the shared static instances would change their labels everywhere they are used.
            BestmixFormulaMaterialConstraintType nonStatic_Amount = BestmixFormulaMaterialConstraintType.Amount.ToNonStaticCloneForTranslation();
            BestmixFormulaMaterialConstraintType nonStatic_Absolute = BestmixFormulaMaterialConstraintType.Absolute.ToNonStaticCloneForTranslation();
            var options = new System.Collections.Generic.List<BestmixFormulaMaterialConstraintType>
            {
                nonStatic_Amount,
                nonStatic_Absolute
            };
            // The Amount option is shown as a percentage, while Absolute is labelled as ingoing
            // weight in the composition unit, for example "kg" when the unit system supplies that
            // description.
            nonStatic_Amount.TranslateToken = BestmixToken.Field_Percentage;
            nonStatic_Absolute.TranslateToken = BestmixToken.Field_IngoingWeight_Unit.WithParams(_unitDescription);
            formContext
            .AddFieldEnumLookup(
                NorrorelTranslateToken.Empty,
                x => x.CompositionValueTypeName,
                options,
                CompositionValueTypeChanged,
                displayWidth: DisplayWidth.ExtraSmall
            ).ShowLabel = false;
            return formContext;
        }
    }
}
