/*
 * Builds the editing screens for a layout component that prints serving data. InitForServingLayout
 * loads lookup lists, builds the parameter form, the column-order grid, the value, font and
 * preview forms, and then fills the grid. Parameters, column flags and the grid rows all share the
 * LayoutSettingsServing object. Choosing whether guaranteed analysis prints in two columns changes
 * both which header fields are shown and which rows the column grid lists. The grid context has to
 * exist before PopulateColumnOrdersServing runs, because that method passes it to
 * ApplyNewColumnOrderSequencers.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Frontend.Classes;
using Norrorel.Framework.Frontend.Classes.Form;
using Norrorel.Framework.Frontend.Classes.Grid;
using Norrorel.Framework.Frontend.Enums;
using Norrorel.Framework.Frontend.Interfaces.ViewModels;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.ViewModels.CommonDialogs;
using Norrorel.Framework.UserSettings.Controls;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Builders;
using Bestmix.Frontend.ViewModels.Procision.ProductionOrders;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Frontend.ViewModels.Management.Labels
{
    public partial class LayoutComponentEditViewModel : Norrorel.Framework.Frontend.ViewModels.Base.EditViewModelBase<LayoutComponent>,
        IHasVersionLinkedToProduct,
        IHasIncludedProductionOrders,
        IHasTabIndexValidation
    {
        /// <summary>
        /// Call order matters here: the lookup lists are loaded before the forms are built, and the
        /// grid context is created before PopulateColumnOrdersServing and CreateColumnOrderButtons
        /// use it.
        /// </summary>
        private async Task InitForServingLayout()
        {
            IsServingLayoutComponent = true;

            // Both settings objects are read from Entity, so the forms and the grid edit the
            // objects held by the entity.
            LayoutSettingsServing = Entity.LayoutSettingsServing;
            PreviewSettingsServing = Entity.PreviewSettingsServing;
            // A new entity, or one whose serving parameters tab is hidden, opens on tab 0;
            // otherwise the editor opens on the tab at index 19.
            SelectedTabIndex = (Entity.IsNew || !IsServingParametersTabVisible) ? 0 : 19;

            // Units are loaded before SetServingFilteredUnits runs further down.
            _availableUnits = await ApiClient.GetListObjects<ListUnit>();

            AllNutrientSets = await ApiClient.GetListObjects<ListNutrientSet>();
            AllServings = await ApiClient.GetListObjects<ListServing>();

            ServingParametersFormContext = BuildServingParametersFormContext();
            ServingColumnOrderGridContext = BuildServingColumnOrderGridContext();
            ServingValueSettingsFormContext = BuildServingValueSettingsFormContext();

            ServingFontFormContext = BuildFontFormContext(LayoutSettingsServing);

            SetServingFilteredUnits();

            // Current-culture properties are loaded only for a component created in this session,
            // not for one that was loaded.
            if (IsNewlyCreatedEntity)
            {
                await LoadCurrentCultureProperties();
            }

            var dataLanguages = await ApiClient.GetListObjects<ListDataLanguage>();
            // Languages are sorted by description and stored before the preview form context is
            // built.
            AllDataLanguages = dataLanguages.OrderBy(x => x.DescriptionOrNoDescription).ToList();
            ServingPreviewSettingsFormContext = await BuildServingPreviewSettingsFormContext();

            // The grid rows are filled only after ServingColumnOrderGridContext is assigned,
            // because the sequencing step and the buttons take that context.
            PopulateColumnOrdersServing();
            CreateColumnOrderButtons(ServingColumnOrderGridContext);
            await FillVersionsLookup(PreviewSettingsServing);

        }
        /// <summary>
        /// Every field binds through LayoutSettingsServing on the entity, and DynamicEntity makes
        /// the form resolve Entity each time it is used, so a later change of Entity is picked up.
        /// </summary>
        private INorrorelFormContext BuildServingParametersFormContext()
        {
            NorrorelFormContext<LayoutComponent> formContext = new NorrorelFormContext<LayoutComponent>();

            formContext.AddFieldEnumLookup(BestmixToken.Field_NutrientDescription, p => p.LayoutSettingsServing.NutrientDescription, NorrorelEnum.GetAll<LayoutComponentNutrientDescription>(), null, displayWidth: DisplayWidth.Width_300)
                .WithIsOneWayBinding(false);
            // Unlike the other lookups, this one has a change callback, so the one-column and
            // two-column field visibility and the grid rows follow the chosen value.
            formContext.AddFieldEnumLookup(BestmixToken.Field_PrintGuaranteedAnalysis, p => p.LayoutSettingsServing.PrintGuaranteedAnalysis, NorrorelEnum.GetAll<LayoutComponentPrintGuaranteedAnalysis>(), OnServingPrintGuaranteedAnalysisChanged, displayWidth: DisplayWidth.Width_300);
            // The min/max extra texts show only in one-column mode. The min/max headers further
            // down show only in two-column mode, so only one of the two pairs is visible at a
            // time.
            formContext.AddFieldMultiLanguage(BestmixToken.Field_MinGuaranteedExtraText, p => p.LayoutSettingsServing.MinGuaranteedExtraText).WithIndentation(25).WithDynamicIsVisible(() => ShowServingGuaranteedAnalysisOneColumn);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_MaxGuaranteedExtraText, p => p.LayoutSettingsServing.MaxGuaranteedExtraText).WithIndentation(25).WithDynamicIsVisible(() => ShowServingGuaranteedAnalysisOneColumn);
            // These are plain captions. The indentation of 25 and 50 on the fields that follow
            // nests main headers under text headers and the single headers under main headers.
            formContext.AddFieldLabel(BestmixToken.Field_TextHeaders);
            formContext.AddFieldLabel(BestmixToken.Field_MainHeaders).WithIndentation(25);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_OnProduct, p => p.LayoutSettingsServing.OnProductHeader).WithIndentation(50);
            formContext.AddFieldMultiLanguage(BestmixToken.Navigation_ServingOnProduct, p => p.LayoutSettingsServing.ServingOnProductHeader).WithIndentation(50);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_PerServingWithDilutor, p => p.LayoutSettingsServing.PerServingHeader).WithIndentation(50);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_PerServingWithoutDilutor, p => p.LayoutSettingsServing.PerServingWithoutDilutorHeader).WithIndentation(50);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_PerDayWithDilutor, p => p.LayoutSettingsServing.PerDayHeader).WithIndentation(50);

            formContext.AddFieldEnumLookup(BestmixToken.Field_SubHeader, p => p.LayoutSettingsServing.ServingHeader, NorrorelEnum.GetAll<LayoutComponentServingHeader>(), null, DisplayWidth.Auto)
                .WithIndentation(25)
                .WithIsOneWayBinding(false)
                .WithInformationTokenDialogCommand(FieldInformationDialogViewModel.CreateDialogCommand(BestmixImage.LayoutComponent, BestmixToken.Tooltip_FieldInformation.WithParams(BestmixToken.Field_SubHeader), BestmixToken.Field_SubHeaderInfo, this));
            formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Description, p => p.LayoutSettingsServing.DescriptionHeader).WithIndentation(25);
            formContext.AddFieldMultiLanguage(NorrorelTranslateToken.Field_Value, p => p.LayoutSettingsServing.ValueHeader).WithIndentation(25);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_MinGuaranteed, p => p.LayoutSettingsServing.MinGuaranteedHeader).WithIndentation(25).WithDynamicIsVisible(() => ShowServingGuaranteedAnalysisTwoColumns);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_MaxGuaranteed, p => p.LayoutSettingsServing.MaxGuaranteedHeader).WithIndentation(25).WithDynamicIsVisible(() => ShowServingGuaranteedAnalysisTwoColumns);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_Unit, p => p.LayoutSettingsServing.UnitHeader).WithIndentation(25);
            formContext.AddFieldMultiLanguage(BestmixToken.Field_Ri, p => p.LayoutSettingsServing.RiHeader).WithIndentation(25);

            // A function is assigned rather than the current Entity value, so the form always
            // reads the current entity.
            formContext.DynamicEntity = () => Entity;

            return formContext;
        }
        /// <summary>
        /// Stores the new value, raises change notifications for both visibility properties so
        /// their dynamic IsVisible checks re-run, and then rebuilds the grid rows. For example,
        /// switching to two columns adds the guaranteed minimum and maximum rows.
        /// </summary>
        private Task OnServingPrintGuaranteedAnalysisChanged(string printGuaranteedAnalysis)
        {
            Entity.LayoutSettingsServing.PrintGuaranteedAnalysis = printGuaranteedAnalysis;
            NotifyOfPropertyChange(() => ShowServingGuaranteedAnalysisOneColumn);
            NotifyOfPropertyChange(() => ShowServingGuaranteedAnalysisTwoColumns);
            PopulateColumnOrdersServing();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Grid columns cannot be sorted or moved, so rows stay in the Sequence order set by
        /// PopulateColumnOrdersServing. Row order changes only through the drag handlers.
        /// </summary>
        private NorrorelGridContext<LayoutComponentColumnOrder> BuildServingColumnOrderGridContext()
        {
            NorrorelGridContext<LayoutComponentColumnOrder> gridContext = new NorrorelGridContext<LayoutComponentColumnOrder>();

            gridContext.AddFieldLabel(BestmixToken.Field_Field, p => p.FieldName).WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldCheckBox(NorrorelTranslateToken.Field_Show, p => p.Show, true, null, true, ServingColumnOrderShowCheckBoxChanged).WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldEnumLookup(BestmixToken.Field_Alignment, p => p.AlignmentEnum, NorrorelAlignment.GetGridFieldAlignments()).WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldNumericInt(BestmixToken.Field_WidthInPixels, p => p.Width, true).WithIsSortable(false).WithAllowMoving(false);
            gridContext.AddFieldCheckBox(BestmixToken.Field_Fixed, p => p.Fixed, true, null, true, ServingColumnOrderFixedCheckBoxChanged).WithIsSortable(false).WithAllowMoving(false)
                .WithDynamicIsReadonly<LayoutComponentColumnOrder>(n => n.IsFixedReadOnly);

            gridContext.DragDropMode = NorrorelGridDragDropMode.DisableBothRowAndColumnMove;
            gridContext.DragDropRelocationHandledByGridControl = true;
            gridContext.ImmediateUpdateRowPosition = true;
            // A lambda is used because the property is read when a drag starts. At construction
            // time ServingColumnOrderGridContext is not yet assigned.
            gridContext.ItemsStartDrag = () => ColumnOrderStartDrag(ServingColumnOrderGridContext);
            gridContext.ItemsDropping = ColumnOrderDropping;
            gridContext.ItemsAfterDropped = ColumnOrderAfterDropped;
            // The grid is given the ColumnOrders collection itself, and
            // PopulateColumnOrdersServing clears and refills that same collection.
            gridContext.Items = ColumnOrders;
            gridContext.ShowAutoFilterRow = false;
            gridContext.ShowFooter = false;
            gridContext.EnableColumnMenu = false;
            gridContext.AllowColumnFiltering = false;
            // Grid layout preferences are kept under a key specific to this serving grid.
            gridContext.UserSettings = (IControlUserSetting)UserSettingsService.Controls.GetOrCreateUserSetting(UserSettingKey.LayoutComponent_Edit_ServingColumnOrderGrid);

            return gridContext;
        }
        /// <summary>
        /// Rebuilds the grid rows from the serving settings. It first assigns each row its
        /// translated field name, then lists five rows, or seven when guaranteed analysis prints in
        /// two columns. The rows are sorted by Sequence, and OrderBy keeps insertion order for
        /// equal values.
        /// </summary>
        private void PopulateColumnOrdersServing()
        {
            List<LayoutComponentColumnOrder> newColumnOrderList = new();

            // Names are set on every column object, including the two guaranteed columns when they
            // are not listed, so their names are ready when two-column mode adds them.
            LayoutSettingsServing.DescriptionColumnOrder.FieldName = NorrorelTranslateToken.Field_Description.TokenTranslatedValue;
            LayoutSettingsServing.ValueColumnOrder.FieldName = NorrorelTranslateToken.Field_Value.TokenTranslatedValue;
            LayoutSettingsServing.GuaranteedMinimumColumnOrder.FieldName = BestmixToken.Field_GuaranteedMinimum.TokenTranslatedValue;
            LayoutSettingsServing.GuaranteedMaximumColumnOrder.FieldName = BestmixToken.Field_GuaranteedMaximum.TokenTranslatedValue;
            LayoutSettingsServing.UnitColumnOrder.FieldName = BestmixToken.Field_Unit.TokenTranslatedValue;
            LayoutSettingsServing.RiColumnOrder.FieldName = BestmixToken.Field_Ri.TokenTranslatedValue;
            LayoutSettingsServing.SpacerWidthColumnOrder.FieldName = NorrorelTranslateToken.Report_ColumnSpacerWidth.TokenTranslatedValue;

            newColumnOrderList.Add(LayoutSettingsServing.DescriptionColumnOrder);
            newColumnOrderList.Add(LayoutSettingsServing.ValueColumnOrder);

            // Guaranteed minimum and maximum rows exist only in two-column mode. In one-column
            // mode they are left out of the list but stay on the settings object.
            if (LayoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
            {
                newColumnOrderList.Add(LayoutSettingsServing.GuaranteedMinimumColumnOrder);
                newColumnOrderList.Add(LayoutSettingsServing.GuaranteedMaximumColumnOrder);
            }

            newColumnOrderList.Add(LayoutSettingsServing.UnitColumnOrder);
            newColumnOrderList.Add(LayoutSettingsServing.RiColumnOrder);
            newColumnOrderList.Add(LayoutSettingsServing.SpacerWidthColumnOrder);

            // The collection is cleared and refilled in place, so the reference held by the grid's
            // Items is kept.
            ColumnOrders.Clear();
            ColumnOrders.AddRange(newColumnOrderList.OrderBy(x => x.Sequence));

            // After sorting, the grid context is renumbered through the shared sequencing helper.
            ApplyNewColumnOrderSequencers(ServingColumnOrderGridContext);
        }
        /// <summary>
        /// The checkbox value is copied to every listed column.
        /// </summary>
        private void ServingColumnOrderShowCheckBoxChanged(bool show)
        {
            LayoutSettingsServing.DescriptionColumnOrder.Show = show;
            LayoutSettingsServing.ValueColumnOrder.Show = show;
            // The guaranteed columns change only in two-column mode, matching the rows
            // PopulateColumnOrdersServing lists. In one-column mode they keep their earlier Show
            // value.
            if (LayoutSettingsServing.PrintGuaranteedAnalysis == LayoutComponentPrintGuaranteedAnalysis.InTwoColumns.Name)
            {
                LayoutSettingsServing.GuaranteedMinimumColumnOrder.Show = show;
                LayoutSettingsServing.GuaranteedMaximumColumnOrder.Show = show;
            }
            LayoutSettingsServing.UnitColumnOrder.Show = show;
            LayoutSettingsServing.RiColumnOrder.Show = show;
            LayoutSettingsServing.SpacerWidthColumnOrder.Show = show;
        }
        /// <summary>
        /// Only the description and unit columns take the Fixed value. The other columns keep their
        /// own Fixed setting.
        /// </summary>
        private void ServingColumnOrderFixedCheckBoxChanged(bool value)
        {
            LayoutSettingsServing.DescriptionColumnOrder.Fixed = value;
            LayoutSettingsServing.UnitColumnOrder.Fixed = value;
        }
    }
}
