/*
 * Drives the edit screen for an external constraint whose subtype is Sum, Ratio or Comb. When the
 * entity opens, it picks a starting tab and then builds the buttons and grids for that subtype
 * only. Each grid reads the entity's numerator or denominator constraint list. Each plus button
 * opens a searchable ingredient picker, and the picked ids are sent to an add API function for the
 * current entity. A grid's context menu asks for confirmation and then sends the selected rows'
 * domain keys to a remove API function. Tab visibility combines the entity's subtype name with a
 * function permission.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.Frontend.Classes.Form;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Helpers;

namespace Bestmix.Frontend.ViewModels.Main
{
    /// <summary>
    /// Only the controls for the opened entity's subtype get built, so the button and grid
    /// properties for the other subtypes stay null.
    /// </summary>
    public class ExternalConstraintEditViewModel : EditViewModelBase<ExternalConstraint>, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab positions used by SelectedTabIndex and GetFieldsOnTab; General is always 0 and is
        /// the fallback tab.
        /// </summary>
        private const int TabIndexGeneral = 0;
        private const int TabIndexSum = 1;
        private const int TabIndexRatio = 2;
        private const int TabIndexComb = 3;

        #region Serializable Properties

        private int _selectedTabIndex;

        /// <summary>
        /// Bound to the view's tab control; the setter raises a notification only when the index
        /// really changes.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <summary>
        /// True only when the entity's subtype name matches Sum and the user also holds the Sum tab
        /// permission; either check failing hides the tab.
        /// </summary>
        public bool SumVisible
        {
            get => Entity?.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name && Permissions.HasFunctionPermission(BestmixFunctionPermission.ExternalConstraintEdit_Tab_Sum);
        }

        /// <summary>
        /// Same rule as SumVisible, applied to the Ratio subtype and its own tab permission.
        /// </summary>
        public bool RatioVisible
        {
            get => Entity?.DomainSubTypeName == BestmixExternalMaterialConstraintType.Ratio.Name && Permissions.HasFunctionPermission(BestmixFunctionPermission.ExternalConstraintEdit_Tab_Ratio);
        }

        /// <summary>
        /// Same rule as SumVisible, applied to the Comb subtype and its own tab permission.
        /// </summary>
        public bool CombVisible
        {
            get => Entity?.DomainSubTypeName == BestmixExternalMaterialConstraintType.Comb.Name && Permissions.HasFunctionPermission(BestmixFunctionPermission.ExternalConstraintEdit_Tab_Comb);
        }

        /// <summary>
        /// Holds the plus button for adding ingredients; filled only for Sum entities.
        /// </summary>
        private NorrorelMenuItemCollection _sumButtons;

        public NorrorelMenuItemCollection SumButtons
        {
            get => _sumButtons;
            set
            {
                if (Equals(_sumButtons, value)) return;
                _sumButtons = value;
                OnPropertyChanged(nameof(SumButtons));
            }
        }

        /// <summary>
        /// Grid over the entity's numerator constraints, built only for Sum entities.
        /// </summary>
        private NorrorelGridContext<ExtraConstraintValue> _sumGridContext;

        public NorrorelGridContext<ExtraConstraintValue> SumGridContext
        {
            get => _sumGridContext;
            set
            {
                if (Equals(_sumGridContext, value)) return;
                _sumGridContext = value;
                OnPropertyChanged(nameof(SumGridContext));
            }
        }

        /// <summary>
        /// Ratio only: the plus button that adds ingredients to the numerator list.
        /// </summary>
        private NorrorelMenuItemCollection _numeratorButtons;

        public NorrorelMenuItemCollection NumeratorButtons
        {
            get => _numeratorButtons;
            set
            {
                if (Equals(_numeratorButtons, value)) return;
                _numeratorButtons = value;
                OnPropertyChanged(nameof(NumeratorButtons));
            }
        }

        /// <summary>
        /// Ratio only: grid over the numerator constraints, with its own removal function and
        /// user-setting key.
        /// </summary>
        private NorrorelGridContext<ExtraConstraintValue> _numeratorGridContext;

        public NorrorelGridContext<ExtraConstraintValue> NumeratorGridContext
        {
            get => _numeratorGridContext;
            set
            {
                if (Equals(_numeratorGridContext, value)) return;
                _numeratorGridContext = value;
                OnPropertyChanged(nameof(NumeratorGridContext));
            }
        }

        /// <summary>
        /// Ratio only: the plus button that adds ingredients to the denominator list.
        /// </summary>
        private NorrorelMenuItemCollection _denominatorButtons;

        public NorrorelMenuItemCollection DenominatorButtons
        {
            get => _denominatorButtons;
            set
            {
                if (Equals(_denominatorButtons, value)) return;
                _denominatorButtons = value;
                OnPropertyChanged(nameof(DenominatorButtons));
            }
        }

        /// <summary>
        /// Ratio only: grid over the denominator constraints; its removal goes through the
        /// denominator API function.
        /// </summary>
        private NorrorelGridContext<ExtraConstraintValue> _denominatorGridContext;

        public NorrorelGridContext<ExtraConstraintValue> DenominatorGridContext
        {
            get => _denominatorGridContext;
            set
            {
                if (Equals(_denominatorGridContext, value)) return;
                _denominatorGridContext = value;
                OnPropertyChanged(nameof(DenominatorGridContext));
            }
        }

        /// <summary>
        /// Comb only: shares the Sum plus button logic, so additions also land in the numerator
        /// list.
        /// </summary>
        private NorrorelMenuItemCollection _combButtons;

        public NorrorelMenuItemCollection CombButtons
        {
            get => _combButtons;
            set
            {
                if (Equals(_combButtons, value)) return;
                _combButtons = value;
                OnPropertyChanged(nameof(CombButtons));
            }
        }

        /// <summary>
        /// Comb only: grid over the numerator constraints, without a Factor column.
        /// </summary>
        private NorrorelGridContext<ExtraConstraintValue> _combGridContext;

        public NorrorelGridContext<ExtraConstraintValue> CombGridContext
        {
            get => _combGridContext;
            set
            {
                if (Equals(_combGridContext, value)) return;
                _combGridContext = value;
                OnPropertyChanged(nameof(CombGridContext));
            }
        }

        #endregion

        #region Overrides of EditViewModelBase<ExternalConstraint>

        /// <summary>
        /// Runs the base open logic first, so Entity and IsNewlyCreatedEntity are set before the
        /// tab choice and grid setup read them.
        /// </summary>
        public override async Task OnAfterEntityOpened()
        {
            await base.OnAfterEntityOpened();
            // A new entity always starts on General. Otherwise Sum is tried first, then Ratio, and
            // Comb is taken once any tab is visible. Example: an existing Ratio entity with Ratio
            // permission gives SumVisible false and RatioVisible true, so the index is 2. With no
            // permitted tab the index is 0.
            SelectedTabIndex = !IsNewlyCreatedEntity && (SumVisible || RatioVisible || CombVisible)
                ? SumVisible
                    ? TabIndexSum
                    : RatioVisible
                        ? TabIndexRatio
                        : TabIndexComb
                : TabIndexGeneral;
            // Builds controls from ExtraConstraintType, while tab visibility uses
            // DomainSubTypeName; an unsupported type throws here and aborts the open.
            CreateEditPartForType(Entity.ExtraConstraintType);
        }

        #endregion

        #region Overrides of NorrorelEditViewModelBase<ExternalConstraint>

        /// <summary>
        /// Adds a read-only, one-way, 300-wide field showing the subtype's display value, so the
        /// type can be seen but not changed in the header.
        /// </summary>
        public override async Task CustomizeHeaderFormContext(NorrorelFormContext<ExternalConstraint> formContext)
        {
            await base.CustomizeHeaderFormContext(formContext);
            formContext.AddFieldText(NorrorelTranslateToken.Field_Type, e => e.DomainSubType.DisplayValue, DisplayWidth.Width300)
                .WithIsReadOnly(true)
                .WithIsOneWayBinding(true);
        }

        #endregion

        /// <summary>
        /// The cases compare the Name against the literal member names that nameof produces. A type
        /// whose Name differs from its member name falls to default and throws.
        /// </summary>
        private void CreateEditPartForType(BestmixExternalMaterialConstraintType constraintType)
        {
            switch (constraintType.Name)
            {
                // Sum edits only the numerator list, so it uses the numerator add and remove
                // functions.
                case nameof(BestmixExternalMaterialConstraintType.Sum):
                    SumButtons = new NorrorelMenuItemCollection {
                        CreatePlusButtonForSumOrCombination()
                    };
                    SumGridContext = CreateConstraintGridContext();
                    // The lambda reads Entity every time it is evaluated, so the grid follows
                    // whatever constraint list the current entity holds, not a captured copy.
                    SumGridContext.DynamicItems = () => Entity.Constraints.NumeratorConstraints;
                    // The context menu command removes the selected rows, is bound to the Delete
                    // key, and is passed HasAccessRead as its condition.
                    SumGridContext.ContextMenuItems = new NorrorelMenuItemCollection(
                        new NorrorelMenuButton(BestmixToken.Button_RemoveIngredient, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => {
                                await RemoveIngredientFromConstraints(ApiFunction.RemoveIdsFromNumeratorConstraint, SumGridContext);
                            }, null, Key.Delete), () => HasAccessRead, noHintInTooltip: false)
                    );
                    // Each grid has its own user-setting key, so settings saved for the Sum grid
                    // do not affect the Ratio or Comb grids.
                    SumGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ExternalConstraint_Edit_SumGrid);
                    break;
                // Ratio is the only subtype with two lists: numerator and denominator each get a
                // plus button, a grid and a matching remove function.
                case nameof(BestmixExternalMaterialConstraintType.Ratio):
                    NumeratorButtons = new NorrorelMenuItemCollection {
                        CreateNumeratorPlusButton()
                    };
                    DenominatorButtons = new NorrorelMenuItemCollection {
                        CreateDenominatorPlusButton()
                    };
                    NumeratorGridContext = CreateConstraintGridContext();
                    NumeratorGridContext.DynamicItems = () => Entity.Constraints.NumeratorConstraints;
                    NumeratorGridContext.ContextMenuItems = new NorrorelMenuItemCollection(
                        new NorrorelMenuButton(BestmixToken.Button_RemoveIngredient, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => {
                                await RemoveIngredientFromConstraints(ApiFunction.RemoveIdsFromNumeratorConstraint, NumeratorGridContext);
                            }, null, Key.Delete), () => HasAccessRead, noHintInTooltip: false)
                    );
                    NumeratorGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ExternalConstraint_Edit_NumeratorGrid);
                    // The denominator grid differs from the numerator grid only in its item
                    // source, removal function and settings key.
                    DenominatorGridContext = CreateConstraintGridContext();
                    DenominatorGridContext.DynamicItems = () => Entity.Constraints.DenominatorConstraints;
                    DenominatorGridContext.ContextMenuItems = new NorrorelMenuItemCollection(
                        new NorrorelMenuButton(BestmixToken.Button_RemoveIngredient, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => {
                                await RemoveIngredientFromConstraints(ApiFunction.RemoveIdsFromDenominatorConstraint, DenominatorGridContext);
                            }, null, Key.Delete), () => HasAccessRead, noHintInTooltip: false)
                    );
                    DenominatorGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ExternalConstraint_Edit_DenominatorGrid);
                    break;
                // Comb mirrors Sum: one grid over the numerator constraints and the shared plus
                // button.
                case nameof(BestmixExternalMaterialConstraintType.Comb):
                    CombButtons = new NorrorelMenuItemCollection {
                        CreatePlusButtonForSumOrCombination()
                    };
                    CombGridContext = CreateConstraintGridContext();
                    CombGridContext.DynamicItems = () => Entity.Constraints.NumeratorConstraints;
                    CombGridContext.ContextMenuItems = new NorrorelMenuItemCollection(
                        new NorrorelMenuButton(BestmixToken.Button_RemoveIngredient, NorrorelImage.Delete, CommandBuilder.CreateAsync(async _ => {
                                await RemoveIngredientFromConstraints(ApiFunction.RemoveIdsFromNumeratorConstraint, CombGridContext);
                            }, null, Key.Delete), () => HasAccessRead, noHintInTooltip: false)
                    );
                    CombGridContext.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.ExternalConstraint_Edit_CombGrid);
                    break;
                default:
                    // Any subtype name other than the three handled above ends up here.
                    throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Builds an "Add ingredient" flyout whose label puts the translated ingredient name in
        /// lower case. The picker lists ingredients filtered by site, and each selection sends the
        /// picked ingredient ids to the numerator add function for the current entity.
        /// </summary>
        private NorrorelMenuFlyoutButton CreateNumeratorPlusButton()
        {
            var buttonText = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            var selectModelViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            selectModelViewModel.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            selectModelViewModel.ActOnAsyncNotification = true;
            selectModelViewModel.EntitiesSelected += async (sender, args) =>
            {
                // Only the Id of each picked ingredient is sent, as an int list argument.
                await ExecuteFunction(ApiFunction.AddIdsToNumeratorConstraint, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };
            return NorrorelPlusButtonBuilder.Create(buttonText, selectModelViewModel);
        }

        /// <summary>
        /// Identical to CreateNumeratorPlusButton except that picks go to the denominator add
        /// function.
        /// </summary>
        private NorrorelMenuFlyoutButton CreateDenominatorPlusButton()
        {
            var buttonText = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            var selectModelViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            selectModelViewModel.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            selectModelViewModel.ActOnAsyncNotification = true;
            selectModelViewModel.EntitiesSelected += async (sender, args) =>
            {
                await ExecuteFunction(ApiFunction.AddIdsToDenominatorConstraint, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };
            return NorrorelPlusButtonBuilder.Create(buttonText, selectModelViewModel);
        }

        /// <summary>
        /// Used by both Sum and Comb, and behaves like the numerator button, because both subtypes
        /// keep their ingredients in the numerator list.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButtonForSumOrCombination()
        {
            var buttonText = BestmixToken.UILabel_Add.WithParams(BestmixDomainType.Ingredient.TranslateToken.TokenTranslatedValue.ToLowerWithUiLanguageCapitalization());
            var selectModelViewModel = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListIngredient>();
            selectModelViewModel.Filter = FilterHelper.GetIngredientSiteFilters<ListIngredient>();
            selectModelViewModel.ActOnAsyncNotification = true;
            selectModelViewModel.EntitiesSelected += async (sender, args) =>
            {
                await ExecuteFunction(ApiFunction.AddIdsToNumeratorConstraint, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };
            return NorrorelPlusButtonBuilder.Create(buttonText, selectModelViewModel);
        }

        /// <summary>
        /// Every grid gets the ingredient lookup columns. The Factor column is added as an editable
        /// two-decimal number unless the entity is Comb: Sum and Ratio grids show ingredient plus
        /// Factor, Comb grids show the ingredient only. It reads Entity, so it must run after the
        /// entity is opened.
        /// </summary>
        private NorrorelGridContext<ExtraConstraintValue> CreateConstraintGridContext()
        {
            var constraintGridContext = new NorrorelGridContext<ExtraConstraintValue>();
            constraintGridContext.AddSubEntityLookupEditFields(ecValue => ecValue.Ingredient);
            if (Entity.DomainSubTypeName != BestmixExternalMaterialConstraintType.Comb.Name) constraintGridContext.AddFieldNumeric(NorrorelTranslateToken.Field_Factor, x => x.Factor, isEditable: true, numberOfDecimals: 2);
            return constraintGridContext;
        }

        #region Methods

        /// <summary>
        /// The null-conditional Any compared with true returns early both when SelectedItems is
        /// null and when it is empty. The keys are taken from whichever grid is passed in, so for
        /// the denominator grid the list holds denominator rows despite its name. Only a true
        /// result from the Yes/No/Cancel box runs the removal; No and Cancel leave everything as it
        /// was.
        /// </summary>
        private async Task RemoveIngredientFromConstraints(NorrorelApiFunction apiFunction, NorrorelGridContext<ExtraConstraintValue> gridContext)
        {
            if (gridContext.SelectedItems?.Any() != true) return;
            var selectedIdsForNumerator = gridContext.SelectedItems.Select(x => x.DomainKey).ToList();
            if (DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedIngredients, BestmixToken.MsgBox_RemoveSelectedIngredientsTitle, MsgBoxButton.YesNoCancel, MsgBoxImage.Question) == true)
            {
                await ExecuteFunction(apiFunction, Entity, new FunctionArgument().WithDomainKeyList(selectedIdsForNumerator));
                // The selection is cleared only after the API call returns, so a cancelled dialog
                // keeps the user's selection.
                gridContext.SelectedItems.Clear();
            }
        }

        #endregion Methods

        #region Implementation of IHasTabIndexValidation

        /// <summary>
        /// Only the General tab reports fields, namely those bound in the header form; every other
        /// index returns an empty list, so no validation fields map to the subtype tabs.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            return tabIndex switch
            {
                TabIndexGeneral => TabValidator.GetBoundFields(HeaderFormContext),
                _ => new List<string>()
            };
        }

        /// <summary>
        /// Per-tab error flags, fixed at ten entries and indexed by tab position; the four tabs
        /// used here fit within that size.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        #endregion
    }
}
