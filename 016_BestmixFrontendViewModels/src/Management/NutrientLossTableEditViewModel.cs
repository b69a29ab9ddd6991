/*
 * Edit view for a nutrient loss table, with a General tab holding the header form and a second tab
 * holding a grid of per-nutrient loss percentages. OnInitialized picks the start tab, builds a
 * plus button whose flyout adds the chosen nutrients through a shared function, and builds the
 * grid. The grid takes its rows from a delegate over Entity.NutrientLossValues rather than from a
 * fixed collection. Rows are removed through a context-menu command that asks for confirmation
 * first. For tab validation, header form fields are reported only for the General tab.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Bestmix.Domain.NorrorelEnums;

namespace Bestmix.Frontend.ViewModels.Management
{
    /// <summary>
    /// ViewModel for editing nutrientLoss table entities.
    /// </summary>
    public class NutrientLossTableEditViewModel : EditViewModelBase<NutrientLossTable>, IHasTabIndexValidation
    {
        /// <summary>
        /// Tab positions used both to choose the start tab and to map fields to tabs during
        /// validation.
        /// </summary>
        const int TabIndexGeneral = 0;          // index base
        const int TabIndexLossPercentages = 1;  // = 0 + 1

        private NorrorelMenuItemCollection _lossPercentagesButtons;

        private INorrorelGridContext _lossPercentagesGridContext;

        /// <summary>
        /// Gets the buttons for the loss percentages section.
        /// </summary>
        public NorrorelMenuItemCollection LossPercentagesButtons
        {
            get => _lossPercentagesButtons;
            private set
            {
                if (Equals(_lossPercentagesButtons, value))
                    return;

                _lossPercentagesButtons = value;
                OnPropertyChanged(nameof(LossPercentagesButtons));
            }
        }

        /// <summary>
        /// Gets the grid context for the loss percentages grid.
        /// </summary>
        public INorrorelGridContext LossPercentagesGridContext
        {
            get => _lossPercentagesGridContext;
            private set
            {
                if (Equals(_lossPercentagesGridContext, value))
                    return;

                _lossPercentagesGridContext = value;
                OnPropertyChanged(nameof(LossPercentagesGridContext));
            }
        }

        private int _selectedTabIndex;

        /// <summary>
        /// Gets or sets the selected tab index.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value)
                    return;

                _selectedTabIndex = value;

                OnPropertyChanged(nameof(SelectedTabIndex));
            }
        }

        /// <inheritdoc />
        public override async Task OnInitialized()
        {
            await base.OnInitialized();

            // A new entity opens on General (0); an existing one opens on the loss percentages tab
            // (1).
            SelectedTabIndex = IsNewlyCreatedEntity ? TabIndexGeneral : TabIndexLossPercentages;

            LossPercentagesButtons = new NorrorelMenuItemCollection {
                CreatePlusButton()
            };

            LossPercentagesGridContext = BuildLossPercentagesGridContext();
        }
        
        /// <summary>
        /// Creates the button for adding nutrients to the nutrient loss table.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            NorrorelTranslateToken translateToken = BestmixToken.UiLabel_AddNutrient;

            var selectNutrientsFlyout = SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListNutrient>();
            // The ids of the nutrients picked in the flyout are passed as an int list to the
            // shared function that adds loss values to Entity.
            selectNutrientsFlyout.EntitiesSelected += (_, args) =>
            {
                ExecuteSharedFunction(SharedFunction.AddNutrientLossValues, Entity, new FunctionArgument().WithIntList(args.Entities.Select(x => x.Id)));
            };

            return NorrorelPlusButtonBuilder.Create(translateToken, selectNutrientsFlyout);
        }

        /// <summary>
        /// Builds and configures the grid context for the nutrient loss percentages grid.
        /// </summary>
        private NorrorelGridContext<NutrientLossValue> BuildLossPercentagesGridContext()
        {
            var ctx = new NorrorelGridContext<NutrientLossValue>();

            // Code and descriptions come from each value's Nutrient, so every row needs its
            // Nutrient present.
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Code, x => x.Nutrient.Code);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_Description, x => x.Nutrient.Description);
            ctx.AddFieldLabel(NorrorelTranslateToken.Field_ExtendedDescription, x => x.Nutrient.ExtendedDescription).WithIsVisible(false);
            // The percentage column is bound to VisualValue.
            ctx.AddFieldNumeric(BestmixToken.Field_Percentage, x => x.VisualValue, true, 2);

            // The delegate is evaluated against the current Entity, so rows follow whatever list
            // the entity holds at that moment.
            ctx.DynamicItems = () => Entity.NutrientLossValues;

            ctx.ContextMenuItems = new NorrorelMenuItemCollection(
                new NorrorelMenuButton(
                    BestmixToken.Button_RemoveNutrients,
                    NorrorelImage.Delete,
                    CommandBuilder.CreateAsync(() => RemoveNutrients(ctx.SelectedItems), null, Key.Delete, ModifierKeys.None, true),
                    () => HasAccessRead)
            );

            ctx.UserSettings = UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.NutrientLossTable_Edit_NutrientLossPercentagesGrid);

            return ctx;
        }

        /// <summary>
        /// Removes nutrients from the nutrient loss table.
        /// </summary>
        private async Task RemoveNutrients(IEnumerable<NutrientLossValue> selectedItems)
        {
            var res = DialogProvider.ShowMessageBox(this, BestmixToken.MsgBox_RemoveSelectedNutrients, BestmixToken.MsgBox_RemoveSelectedNutrientsTitle, MsgBoxButton.OKCancel, MsgBoxImage.Warning);
            // GetValueOrDefault turns a missing result into false, so only an explicit OK removes
            // anything; values are matched by NutrientId.
            if (res.GetValueOrDefault())
                await ExecuteSharedFunction(SharedFunction.RemoveNutrientLossValues, Entity, new FunctionArgument().WithIntList(selectedItems.Select(x => x.NutrientId)));        //remove selected ones
        }
        
        #region validation

        /// <summary>
        /// Gets the list of fields on the specified tab.
        /// </summary>
        public List<string> GetFieldsOnTab(int tabIndex)
        {
            // Only the General tab maps to header form fields; every other index, including the
            // percentages tab, yields an empty list.
            if (tabIndex == TabIndexGeneral)
                return TabValidator.GetBoundFields(HeaderFormContext);
            
            return new List<string>();
        }
        
        /// <summary>
        /// A fixed array of ten flags, indexed by tab position.
        /// </summary>
        public bool[] TabErrors { get; } = new bool[10];

        #endregion validation
    }
}
