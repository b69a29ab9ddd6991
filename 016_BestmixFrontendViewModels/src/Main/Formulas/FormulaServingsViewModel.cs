/*
 * Shows a recipe's servings in a read-only grid and offers removal and editing actions for them.
 * The grid context is built once on initialization and pulls its rows lazily from the entity's
 * serving values. Rows are re-read when the view is activated, when the entity is refreshed, and
 * after servings are removed. Removal runs a shared function on the entity with the selected ids.
 * Editing goes to an overridable hook that does nothing here.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.UserSettings;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using System.Windows.Input;

namespace Bestmix.Frontend.ViewModels.Main.Formulas
{
    public class FormulaServingsViewModel<TRecipeBase> : FormulaEditViewModelPartBase<TRecipeBase> where TRecipeBase : RecipeBase
    {
        public override NorrorelTranslateToken DisplayToken => BestmixToken.Navigation_Servings;

        private NorrorelMenuItemCollection _servingsButtons;

        public NorrorelMenuItemCollection ServingsButtons
        {
            get => _servingsButtons;
            protected set
            {
                if (Equals(_servingsButtons, value)) return;
                _servingsButtons = value;
                OnPropertyChanged(nameof(ServingsButtons));
            }
        }

        private INorrorelGridContext _servingsGridContext;

        public INorrorelGridContext ServingsGridContext
        {
            get => _servingsGridContext;
            protected set
            {
                if (Equals(_servingsGridContext, value)) return;
                _servingsGridContext = value;
                OnPropertyChanged(nameof(ServingsGridContext));
            }
        }

        /// <summary>
        /// Subclasses returning false get a grid with no double-click handler and no context menu,
        /// because this is checked when the grid context is built.
        /// </summary>
        public virtual bool IsFromRecipe => true;

        /// <summary>
        /// Unlike ServingsActionsEnabled, this ignores IsFromRecipe and needs only update access
        /// outside view mode.
        /// </summary>
        public bool CreateServingButtonEnabled => HasAccessUpdate && !IsViewMode;

        public bool ServingsActionsEnabled => IsFromRecipe && HasAccessUpdate && !IsViewMode;

        /// <summary>
        /// Reads the composition-decimals user setting as a JSON int and falls back to 4 when the
        /// key has no value. It is read on every access, but the weight column receives it only
        /// once, when the grid is built.
        /// </summary>
        int _numberOfDecimals => UserSettingsService.Data.GetValueForKey(Bestmix.Domain.NorrorelEnums.UserSettingKey.UserSettingsRecipe_CompositionDecimals.Name)?.FromJson<int>() ??
                                 4;

        /// <summary>
        /// The grid context must exist before any refresh, since RefreshServingsRows does nothing
        /// while it is null.
        /// </summary>
        public override Task OnInitialized()
        {
            CreateServingsGridContext();
            return base.OnInitialized();
        }

        public override Task OnActivated()
        {
            RefreshServingsRows();
            return base.OnActivated();
        }

        protected override Task OnAfterEntityRefresh()
        {
            RefreshServingsRows();
            return base.OnAfterEntityRefresh();
        }

        public void CreateServingsGridContext()
        {
            var ctx = new NorrorelGridContext<ListServing>();
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Code).WithIsEditable(false);
            ctx.AddFieldLabel(BestmixToken.Field_Portion, x => x.Portion.DescriptionOrNoDescription).WithIsEditable(false);
            ctx.AddFieldLabel(BestmixToken.Field_DilutorType, x => x.DilutorType).WithIsEditable(false);
            ctx.AddFieldLabel(BestmixToken.Field_Dilutor, x => ((Norrorel.Framework.DomainObjectInterfaces.IHasDescription)x.Dilutor).DescriptionOrNoDescription).WithIsEditable(false);
            ctx.AddFieldNumeric(BestmixToken.Field_WeightDilutor, x => x.WeightDilutor, false, _numberOfDecimals);
            ctx.AddFieldLabel(BestmixToken.Field_UnitDilutor, x => x.Unit.DescriptionOrNoDescription).WithIsEditable(false);
            ctx.AddFieldLabel(BestmixToken.Field_NutrientReferenceTable, x => x.NutrientReferenceTable.DescriptionOrNoDescription).WithIsEditable(false);
            ctx.AddFieldNumericInt(BestmixToken.Field_ServingsDay, x => x.ServingsPerDay, false);

            // This is a delegate, so each refresh re-reads Entity.Servings at that moment and
            // picks up a reloaded entity.
            ctx.DynamicItems = () => Entity.Servings.ServingsValues.ListObjects.Cast<ListServing>();

            if (IsFromRecipe)
            {
                // Double-clicking a row and the Edit menu button both end in RowDoubleClicked.
                ctx.RowDoubleClicked += RowDoubleClicked;

                ctx.ContextMenuItems = new()
                {
                    new NorrorelMenuButton(BestmixToken.Button_RemoveServings, NorrorelImage.IgnoreValue,
                        CommandBuilder.CreateAsync(async () =>
                        {
                            // Every selected row is removed, although the command only requires
                            // SelectedItem to be set. It is also bound to the Delete key.
                            await RemoveServings(ctx.SelectedItems);
                        }, () => ctx.SelectedItem != null, Key.Delete), () => ServingsActionsEnabled, noHintInTooltip: false),
                    new NorrorelMenuButton(BestmixToken.Button_Edit_WithParams.WithParams(NorrorelDomainType.GetByType<Serving>().TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization()), NorrorelImage.Edit,
                        CommandBuilder.CreateAsync(async () =>
                        {
                            // Enabled only for a single selection: SelectedItem is set and fewer
                            // than two items are selected.
                            await RowDoubleClicked(ctx.SelectedItem);
                        }, () => ctx.SelectedItem != null && ctx.SelectedItems.Count < 2), () => ServingsActionsEnabled, noHintInTooltip: false)
                    {
                        AutomationTokenParams = new() { NorrorelDomainType.GetByType<Serving>().TranslateToken }
                    }
                };
            }

            // Ties the grid's saved column settings to the servings-grid user setting key.
            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(Bestmix.Domain.NorrorelEnums.UserSettingKey.Serving_RecipeTab_ServingGrid);
            ServingsGridContext = ctx;
        }

        private async Task RemoveServings(IEnumerable<ListServing> selectedItems)
        {
            // The ids are copied into a list before the call, so the removal uses the selection as
            // it was when the command started.
            var ids = selectedItems.Select(x => x.Id).ToList();

            await ExecuteSharedFunction<TRecipeBase>(SharedFunction.RemoveServingsFromRecipe, Entity, new FunctionArgument().WithIntList(ids));
            // Reloads the rows from the entity after removal, so the removed servings disappear
            // from the grid.
            RefreshServingsRows();
        }

        /// <summary>
        /// The base implementation ignores the row. Subclasses override it to open an editor.
        /// </summary>
        protected virtual Task RowDoubleClicked(ListServing serving)
        {
            return Task.CompletedTask;
        }

        public void RefreshServingsRows()
        {
            // Does nothing if CreateServingsGridContext has not run yet.
            ServingsGridContext?.RefreshData();
        }
    }
}
