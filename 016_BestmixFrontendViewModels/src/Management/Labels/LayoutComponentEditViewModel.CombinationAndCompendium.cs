/*
 * Drives the combination and compendium parts of the layout component editor. For combinations, it
 * builds a button bar whose plus flyout offers other readable layout components; chosen ids go to
 * a server function, and the rows are then reloaded. It also removes selected rows after
 * confirmation and edits each row's parameter ids through a selection dialog. A preview settings
 * form binds to PreviewSettingsCombination, where picking a declaration set refills the
 * alternative sets offered. For compendiums, property setters raise change notifications for the
 * derived flags that control tab visibility and format-specific fields.
 */
using Autofac;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Classes.Menu;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonControls;
using Norrorel.Framework.Frontend.ViewModels.CommonControls.SelectEntity;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Norrorel.Framework.Frontend.Interfaces.Dialog;
using System.Collections;
using System.Windows.Threading;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : EditViewModelBase<LayoutComponent>, IHasTabIndexValidation, IHasVersionLinkedToProduct, IHasIncludedProductionOrders
    {
        /// <summary>
        /// Backing field for IsCompendiumLayoutComponent; setting it through the property also
        /// refreshes both compendium tab visibility flags.
        /// </summary>
        private bool _isCompendiumLayoutComponent;
        private LayoutSettingsCompendium _layoutSettingsCompendium;
        private PreviewSettingsCompendium _previewSettingsCompendium;
        private INorrorelFormContext _compendiumParametersFormContext;
        private INorrorelFormContext _compendiumFontFormContext;
        private INorrorelFormContext _compendiumPreviewSettingsFormContext;

        /// <summary>
        /// Builds a new three-button collection on each call and assigns it to
        /// CombinationButtonBar, replacing any earlier bar: the plus flyout, then move up and move
        /// down bound to MoveCombinationUp and MoveCombinationDown.
        /// </summary>
        private void CreateCombinationButtonBar(NorrorelGridContext<LayoutSettingCombinationValue> ctx)
        {
            NorrorelMenuItemCollection buttonBar = new NorrorelMenuItemCollection();

            NorrorelMenuFlyoutButton plusButton = CreatePlusButton();
            var moveUpButton = new NorrorelMenuButton(
                BestmixToken.Button_MoveUp, 
                BestmixImage.Up, 
                CommandBuilder.Create(MoveCombinationUp, null, Key.None, ModifierKeys.None, true));
            var moveDownButton = new NorrorelMenuButton(
                BestmixToken.Button_MoveDown,
                BestmixImage.Down,
                CommandBuilder.Create(MoveCombinationDown, null, Key.None, ModifierKeys.None, true));

            buttonBar.Add(plusButton, moveUpButton, moveDownButton);
            CombinationButtonBar = buttonBar;
        }

        /// <summary>
        /// The flyout lists ListLayoutComponent rows matching both conditions joined with And: the
        /// user has read permission, and the Id differs from Entity.Id. This keeps a component from
        /// being added to its own combination. Entity.Id is read once, when the filter is built.
        /// </summary>
        private NorrorelMenuFlyoutButton CreatePlusButton()
        {
            NorrorelTranslateToken flyoutTitle = BestmixToken.UiLabel_AddLayoutComponent;
            ISelectModelsFromSearchableFlyoutViewModel flyout = Bestmix.Frontend.ViewModels.Builders.SelectModelsFromSearchableFlyoutViewModelBuilder.Create<ListLayoutComponent>();
            NorrorelFilter<ListLayoutComponent> hasReadPermissionFilter = new NorrorelFilter<ListLayoutComponent>(x => x.HasReadPermission, NorrorelFilterOperator.EqualTo, true);
            NorrorelFilter<ListLayoutComponent> selfRefFilter = new NorrorelFilter<ListLayoutComponent>(x => x.Id, NorrorelFilterOperator.NotEqualTo, Entity.Id);
            INorrorelFilter filter = new NorrorelFilter<ListLayoutComponent>(NorrorelBooleanOperator.And, hasReadPermissionFilter, selfRefFilter);
            flyout.Filter = filter;
            // The handler is an async lambda, so the flyout does not wait for the server call or
            // the repopulation to finish.
            flyout.EntitiesSelected += async (sender, args) => await PlusButtonEntitiesSelected(args);
            return Bestmix.Frontend.ViewModels.Builders.NorrorelPlusButtonBuilder.Create(flyoutTitle, flyout);
        }

        /// <summary>
        /// Sends every selected id as one int list to AddSelectedLayoutComponentToCombination. The
        /// rows are repopulated only after that call completes, so the grid shows the combination
        /// as the server left it.
        /// </summary>
        private async Task PlusButtonEntitiesSelected(EntitiesSelectedEventArgs args)
        {
            await ExecuteFunction(ApiFunction.AddSelectedLayoutComponentToCombination, Entity, new FunctionArgument()
                .WithIntList(args.Entities.Select(x => x.Id)));

            PopulateLayoutSettingCombinationValues();
        }
        /// <summary>
        /// Does nothing for a null or empty selection. Rows are removed only when the message box
        /// returns true (Yes). Unlike adding, removal changes the local LayoutComponents collection
        /// and makes no server call before the rows are repopulated.
        /// </summary>
        private Task RemoveLayoutComponent(IList<LayoutSettingCombinationValue> selectedItems)
        {
            if (selectedItems.IsNullOrEmpty())
            {
                return Task.CompletedTask;
            }

            if (DialogProvider.ShowMessageBox(
                this,
                BestmixToken.MsgBox_RemoveLayoutComponentsConfirmation,
                BestmixToken.MsgBox_RemoveLayoutComponentsTitle,
                MsgBoxButton.YesNo,
                MsgBoxImage.Question) == true)
            {
                LayoutSettingsCombination.LayoutComponents.RemoveRange(selectedItems);
                PopulateLayoutSettingCombinationValues();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Rows that are not a LayoutSettingCombinationValue are ignored. The two Or-joined filter
        /// fields limit the dialog to parameters whose DomainSubTypeName is either the text field
        /// type or the multi-language text field type. The row's current ids are preselected.
        /// </summary>
        private async Task SelectParameters(object row)
        {
            if (row is LayoutSettingCombinationValue combinationValue)
            {
                NorrorelFilter<ListParameter> filter = new NorrorelFilter<ListParameter>();
                filter.AddFilterField(
                    NorrorelBooleanOperator.Or,
                    x => x.DomainSubTypeName,
                    NorrorelFilterOperator.EqualTo,
                    BestmixParameterType.TextFieldListParameter);
                filter.AddFilterField(
                    NorrorelBooleanOperator.Or,
                    x => x.DomainSubTypeName,
                    NorrorelFilterOperator.EqualTo,
                    BestmixParameterType.MultiLanguageTextFieldListParameter);

                SelectFromListDialogViewModel<ListParameter> dlg = new SelectFromListDialogViewModel<ListParameter>(
                    true,
                    filter,
                    preselectedIds: combinationValue.ParameterIds.EntityIds);

                // The dialog is shown from a callback queued on the current thread's dispatcher.
                // The parameters change only when the dialog returns true, so Cancel or a null
                // result leaves the row untouched.
                await Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                {
                    bool? isOk = await DialogProvider.ShowDialog(dlg, this);
                    if (isOk == true)
                    {
                        SetParameters(combinationValue, dlg.SelectedItems.Select(x => x.Id));
                    }
                });
            }
        }

        /// <summary>
        /// Passing an empty sequence makes SetParameters treat every current id as removed, which
        /// leaves the row with no parameters.
        /// </summary>
        private Task ClearParameters(object row)
        {
            if (row is LayoutSettingCombinationValue combinationValue)
            {
                SetParameters(combinationValue, Enumerable.Empty<int>());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Updates the row's id list in place rather than replacing it. Example: current ids
        /// [1,2,3] and chosen [2,4] give added [4] and removed [1,3], so the list ends as [2,4].
        /// Kept ids stay in their order and new ids go to the end. Both difference lists are built
        /// with ToList before EntityIds is changed, so the list is never modified while it is being
        /// enumerated.
        /// </summary>
        private void SetParameters(LayoutSettingCombinationValue layoutSettingCombinationValue, IEnumerable<int> parameterIds)
        {
            var updatedParameterIds = parameterIds.Where(x => !layoutSettingCombinationValue.ParameterIds.EntityIds.Contains(x)).ToList();
            var removedParameterIds = layoutSettingCombinationValue.ParameterIds.EntityIds.Where(x => !parameterIds.Contains(x)).ToList();
            layoutSettingCombinationValue.ParameterIds.EntityIds.AddRange(updatedParameterIds);
            layoutSettingCombinationValue.ParameterIds.EntityIds.RemoveRange(removedParameterIds);
            // Because the list is changed in place, ParametersDisplayValue must be announced by
            // hand or the grid cell keeps showing the old text.
            layoutSettingCombinationValue.NotifyOfPropertyChange(nameof(layoutSettingCombinationValue.ParametersDisplayValue));
        }

        /// <summary>
        /// Every field binds to PreviewSettingsCombination. Picking a declaration set changes which
        /// alternative sets the second lookup offers. The product and version handlers receive
        /// PreviewSettingsCombination as their target, and the first field returned by the product
        /// selection helper is widened to 600.
        /// </summary>
        private async Task<INorrorelFormContext> BuildCombinationPreviewSettingsFormContext()
        {
            NorrorelFormContext2<LayoutComponentEditViewModel> ctx = new NorrorelFormContext2<LayoutComponentEditViewModel>(this);
            NorrorelGridContext<ListDeclarationSet> declarationSetCtx = GridContextBuilder.CreateLookupEditContext<ListDeclarationSet>(() => AllDeclarationSets);
            // The chained assignment sets all three hiding flags to true.
            declarationSetCtx.HideLookupEditValueWhenNoPermission = declarationSetCtx.HideSystemEntities = declarationSetCtx.HideEntitiesBlockedBySecurity = true;
            ctx.AddFieldLookupedit<ListDeclarationSet>(BestmixToken.Field_DeclarationSet, x => x.Entity.PreviewSettingsCombination.DeclarationSet, declarationSetCtx, DisplayWidth.Width300, onFieldUserEdited: CombinationDeclarationSetSelected);

            NorrorelGridContext<ListAlternativeSet> altSetContext = GridContextBuilder.CreateLookupEditContext<ListAlternativeSet>(() => AvailableAlternativeSets);
            altSetContext.HideLookupEditValueWhenNoPermission = altSetContext.HideSystemEntities = altSetContext.HideEntitiesBlockedBySecurity = true;
            ctx.AddFieldLookupedit<ListAlternativeSet>(BestmixToken.Field_AlternativeSet, x => x.Entity.PreviewSettingsCombination.AlternativeSet, altSetContext, DisplayWidth.Width300, onFieldUserEdited: CombinationAlternativeSetSelected);

            (await ctx.AddGenericProductSelectionFields<LayoutComponentEditViewModel, LayoutComponent>(this, x => x.Entity.PreviewSettingsCombination.ProductMaster, x => ProductMasterSelected(x, PreviewSettingsCombination), x => VersionSelected(x, PreviewSettingsCombination))).Item1
                .DisplayWidth = DisplayWidth.Width600;

            // The serving field exists only when the FoodOrPetFood feature is enabled; otherwise
            // the form has no serving input.
            if (Permissions.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_Serving, x => x.PreviewSettingsCombination.Servings, DisplayWidth.Width600, () => AllServings, x => ServingsSelected(x, PreviewSettingsCombination))
                    .WithDisplayMember("Code");
            }

            NorrorelGridContext<ListDataLanguage> langContext = GridContextBuilder.CreateLookupEditContext<ListDataLanguage>(() => AllDataLanguages);
            ctx.AddFieldLookupedit<ListDataLanguage>(BestmixToken.Field_MainLanguage, x => x.Entity.PreviewSettingsCombination.Language1, langContext, DisplayWidth.Width300, true, onFieldUserEdited: x => Language1Selected(x, PreviewSettingsCombination));
            ctx.AddFieldTokenCheckedComboBox(BestmixToken.Field_ExtraLanguages, x => x.Entity.PreviewSettingsCombination.ExtraLanguages, DisplayWidth.Width600, () => AllDataLanguages, x => ExtraLanguagesSelected(x, PreviewSettingsCombination))
                .WithDisplayMember("DescriptionOrNoDescription");
            ctx.AddFieldText(BestmixToken.Field_LanguageSeparator, x => x.Entity.PreviewSettingsCombination.LanguageSeparator);
            ctx.AddFieldCheckBox(BestmixToken.Field_MarkMissingTranslations, x => x.Entity.PreviewSettingsCombination.MarkMissingTranslations);
            ctx.AddFieldCheckBox(BestmixToken.Field_UseNewXmlFormat, x => x.PreviewSettingsCombination.UseNewXmlFormat);

            return ctx;
               
        }

        /// <summary>
        /// Clearing the lookup gives a null argument, which is stored as id 0.
        /// FillCombinationAlternativeSets treats 0 as no declaration set and empties the
        /// alternative set list.
        /// </summary>
        private async Task CombinationDeclarationSetSelected(ListDeclarationSet arg)
        {
            PreviewSettingsCombination.DeclarationSetId = arg?.Id ?? 0;
            await FillCombinationAlternativeSets();
        }
        /// <summary>
        /// With a declaration set chosen, this fetches that set and the full alternative set list,
        /// then keeps only the entries whose ids appear in the set's AvailableAlternativeSets. A
        /// HashSet makes each lookup constant time. Example: allowed ids {5,7} and list entries 5,
        /// 6 and 7 leave 5 and 7.
        /// </summary>
        private async Task FillCombinationAlternativeSets()
        {
            IList<ListAlternativeSet> lst;
            if (PreviewSettingsCombination.DeclarationSetId == 0)
            {
                AvailableAlternativeSets = new List<ListAlternativeSet>();
            }
            else
            {                                
                DeclarationSet declSet = await ApiClient.Get<DeclarationSet>(PreviewSettingsCombination.DeclarationSetId);  
                lst = await ApiClient.GetListObjects<ListAlternativeSet>();
                HashSet<int> altSetIds = new HashSet<int>(declSet.AvailableAlternativeSets.EntityIds);
                AvailableAlternativeSets = lst.Where(x => altSetIds.Contains(x.Id)).ToList();
            }
        }

        /// <summary>
        /// A cleared lookup is stored as AlternativeSetId 0.
        /// </summary>
        private Task CombinationAlternativeSetSelected(ListAlternativeSet arg)
        {
            PreviewSettingsCombination.AlternativeSetId = arg?.Id ?? 0;
            return Task.CompletedTask;
        }
        /// <summary>
        /// The two tab flags are computed from this value, so the setter raises their notifications
        /// along with its own. Assigning the current value raises nothing.
        /// </summary>
        public bool IsCompendiumLayoutComponent
        {
            get => _isCompendiumLayoutComponent;
            set
            {
                if (_isCompendiumLayoutComponent == value) return;
                _isCompendiumLayoutComponent = value;
                OnPropertyChanged(nameof(IsCompendiumParametersTabVisible));
                OnPropertyChanged(nameof(IsCompendiumFontTabVisible));
                OnPropertyChanged(nameof(IsCompendiumLayoutComponent));
            }
        }

        /// <summary>
        /// True only for a compendium component when the user also holds the parameters tab
        /// permission; the permission is checked on every read.
        /// </summary>
        public bool IsCompendiumParametersTabVisible
        {
            get => IsCompendiumLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Parameters);
        }

        public bool IsCompendiumFontTabVisible
        {
            get => IsCompendiumLayoutComponent && Permissions.HasFunctionPermission(BestmixFunctionPermission.LayoutComponent_Tab_Font);
        }

        /// <summary>
        /// Compares the stored Format string with the format's Name. When the settings are null,
        /// the comparison gives false.
        /// </summary>
        public bool IsCompendiumContinuousFormat
        {
            get => LayoutSettingsCompendium?.Format == LayoutComponentFormat.Continuous.Name;
        }

        public bool IsCompendiumColumnsFormat
        {
            get => LayoutSettingsCompendium?.Format == LayoutComponentFormat.Columns.Name;
        }

        /// <summary>
        /// Extra column fields need the Columns format and SeparateLanguageColumns; null settings
        /// count as false.
        /// </summary>
        public bool ShowExtraColumnFields
        {
            get => IsCompendiumColumnsFormat && (LayoutSettingsCompendium?.SeparateLanguageColumns ?? false);
        }

        /// <summary>
        /// The derived format flags refresh only when a different settings object is assigned here.
        /// A change to Format on the same instance does not pass through this setter.
        /// </summary>
        public LayoutSettingsCompendium LayoutSettingsCompendium
        {
            get => _layoutSettingsCompendium;
            set
            {
                if (Equals(_layoutSettingsCompendium, value)) return;
                _layoutSettingsCompendium = value;
                OnPropertyChanged(nameof(IsCompendiumContinuousFormat));
                OnPropertyChanged(nameof(IsCompendiumColumnsFormat));
                OnPropertyChanged(nameof(ShowExtraColumnFields));
                OnPropertyChanged(nameof(LayoutSettingsCompendium));
            }
        }

        /// <summary>
        /// Assigning an object that Equals the current one returns early, so no notification is
        /// raised.
        /// </summary>
        public PreviewSettingsCompendium PreviewSettingsCompendium
        {
            get => _previewSettingsCompendium;
            set
            {
                if (Equals(_previewSettingsCompendium, value)) return;
                _previewSettingsCompendium = value;
                OnPropertyChanged(nameof(PreviewSettingsCompendium));
            }
        }

        /// <summary>
        /// The setter is private, so only this class can replace the form context. The notification
        /// lets a bound view pick up the new form.
        /// </summary>
        public INorrorelFormContext CompendiumParametersFormContext
        {
            get => _compendiumParametersFormContext;
            private set
            {
                if (Equals(_compendiumParametersFormContext, value)) return;
                _compendiumParametersFormContext = value;
                OnPropertyChanged(nameof(CompendiumParametersFormContext));
            }
        }

        /// <summary>
        /// Same pattern as the parameters context, here for the compendium font form.
        /// </summary>
        public INorrorelFormContext CompendiumFontFormContext
        {
            get => _compendiumFontFormContext;
            private set
            {
                if (Equals(_compendiumFontFormContext, value)) return;
                _compendiumFontFormContext = value;
                OnPropertyChanged(nameof(CompendiumFontFormContext));
            }
        }

        /// <summary>
        /// Same pattern again, here for the compendium preview settings form.
        /// </summary>
        public INorrorelFormContext CompendiumPreviewSettingsFormContext
        {
            get => _compendiumPreviewSettingsFormContext;
            private set
            {
                if (Equals(_compendiumPreviewSettingsFormContext, value)) return;
                _compendiumPreviewSettingsFormContext = value;
                OnPropertyChanged(nameof(CompendiumPreviewSettingsFormContext));
            }
        }
    }
}
