/*
 * Registers the application's custom report controls with the DevExpress WPF report designer and
 * tells callers which of those control types belong in each kind of report. Each control type is
 * held in a public static Type field, and the list methods build their arrays from those fields.
 * The labeling list is also trimmed at call time using application settings and the current
 * permission set. RegisterAllCustomReportControls pairs each control with a diagram-item factory,
 * a toolbox image and a default-size callback. For controls with a ValueObjects property, it also
 * registers an expression-binding description tied to BeforePrint.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DynamicQueries;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.Interfaces.Other;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.Frontend.WpfControls.Controls.Reporting.ReportLabel;
using Norrorel.Framework.Frontend.WpfControls.Helpers;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.Reporting.Helpers;
using Bestmix.Frontend.Reporting.Reporting.Chart;
using Bestmix.Frontend.Reporting.Reporting.GeneralConstraints;
using Bestmix.Frontend.Reporting.Reporting.LoadingSheet;
using Bestmix.Frontend.Reporting.Reporting.Parametrics;
using Bestmix.Frontend.Reporting.Reporting.ReportLabel;
using Bestmix.Frontend.Reporting.Reporting.ReportProperty;
using Bestmix.Frontend.Reporting.Reporting.ReportTable;
using Bestmix.Frontend.Reporting.Reporting.TableParameter;
using Bestmix.Frontend.ViewModels.Helpers;
using Bestmix.Frontend.Views;
using Bestmix.Frontend.Views.ReportControls;
using Bestmix.Frontend.Views.ReportControls.GeneralConstraints;
using Bestmix.Frontend.Views.ReportControls.Labeling;
using Bestmix.Frontend.Views.ReportControls.Library;
using Bestmix.Frontend.Views.ReportControls.TableParameter;
using Bestmix.Reporting.Common;
using Bestmix.Reporting.Reports.ReportProperty;
using Bestmix.Reporting.Reports.Table;
using DevExpress.Utils.Extensions;
using DevExpress.Xpf.Reports.UserDesigner;
using DevExpress.XtraReports.Expressions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
namespace Bestmix.Frontend.Reporting
{
    /// <summary>
    /// Stateless apart from the public static Type fields. Every member is static, so the
    /// registrations and lists are shared process-wide.
    /// </summary>
    public static class ReportControlRegistrar
    {
        #region Report controls
        /// <summary>
        /// These fields are public and not readonly. Reassigning one changes what every Get method
        /// returns, including the reflection-based GetAllBestmixCustomControls.
        /// RegisterAllCustomReportControls is not affected, because it names the control classes
        /// directly as generic arguments.
        /// </summary>
        public static Type NorrorelReportLabelControlType = typeof(NorrorelReportLabelControl);
        public static Type ReportLibraryControlType = typeof(ReportLibraryControl);
        public static Type ReportParameterControlType = typeof(ReportParameterControl);
        public static Type ReportNutrientControlType = typeof(ReportNutrientControl);
        public static Type ReportRecipeNutrientControlType = typeof(ReportRecipeNutrientControl);
        public static Type ReportRationNutrientControlType = typeof(ReportRationNutrientControl);
        public static Type ReportProductNutrientControlType = typeof(ReportProductNutrientControl);
        public static Type ReportProductionOrderNutrientControlType = typeof(ReportProductionOrderNutrientControl);
        public static Type ReportLoadingSheetControlType = typeof(ReportLoadingSheetControl);
        public static Type ReportLoadingSheetTransposedControlType = typeof(ReportLoadingSheetTransposedControl);
        public static Type ReportMoistureSheetControlType = typeof(ReportMoistureSheetControl);
        public static Type ReportParametricsControlType = typeof(ReportParametricsControl);
        public static Type ReportTableControlType = typeof(ReportTableControl);
        public static Type ReportGeneralConstraintControlType = typeof(ReportGeneralConstraintControl);
        public static Type ReportTableParameterControlType = typeof(ReportTableParameterControl);
        public static Type ReportTableParameterGraphControlType = typeof(ReportTableParameterGraphControl);
        public static Type ReportRationInterpolationControlType = typeof(ReportRationInterpolationControl);
        public static Type ReportChartGaugeControlType = typeof(ReportChartGaugeControl);
        public static Type ReportChartPieControlType = typeof(ReportChartPieControl);
        #endregion
        #region Labeling controls
        /// <summary>
        /// Controls for labeling reports. Each is returned by GetReportingControlsForLabeling,
        /// though some are dropped there by settings or features. None of them is returned by
        /// GetReportingControls.
        /// </summary>
        public static Type ReportLabelingProductFieldControlType = typeof(ReportLabelingProductFieldControl);
        public static Type ReportAnalysisLayoutControlType = typeof(ReportAnalysisLayoutControl);
        public static Type ReportCompositionLayoutControlType = typeof(ReportCompositionLayoutControl);
        public static Type ReportCombinationLayoutControlType = typeof(ReportCombinationLayoutControl);
        public static Type ReportConditionalTextLayoutControlType = typeof(ReportConditionalTextLayoutControl);
        public static Type ReportTextLayoutControlType = typeof(ReportTextLayoutControl);
        public static Type ReportGhsLayoutControlType = typeof(ReportGhsLayoutControl);
        public static Type ReportAllergenLayoutControlType = typeof(ReportAllergenLayoutControl);
        public static Type ReportClaimLayoutControlType = typeof(ReportClaimLayoutControl);
        public static Type ReportServingLayoutControlType = typeof(ReportServingLayoutControl);
        public static Type ReportGhsPictogramControlType = typeof(ReportGhsPictogramControl);
        public static Type ReportCompendiumLayoutControlType = typeof(ReportCompendiumLayoutControl);
        public static Type ReportParameterBarcodeControlType = typeof(ReportParameterBarcodeControl);
        public static Type ReportLabelingNutrientControlType = typeof(ReportLabelingNutrientControl);
        public static Type ReportLabelingServingControlType = typeof(ReportLabelingServingControl);
        public static Type ReportLabelingParameterControlType = typeof(ReportLabelingParameterControl);
        public static Type ReportLabelingTableParameterControlType = typeof(ReportLabelingTableParameterControl);
        public static Type ReportLibraryMultilineTextControlType = typeof(ReportLibraryMultilineTextControl);
        public static Type ReportLibraryFormattedTextControlType = typeof(ReportLibraryFormattedTextControl);
        public static Type ReportLibraryImageControlType = typeof(ReportLibraryImageControl);
        public static Type ReportPackagingLayoutControlType = typeof(ReportPackagingLayoutControl);
        #endregion
        #region ItemReport controls
        /// <summary>
        /// These item-report library controls sit alongside the ReportLibrary multiline, formatted
        /// and image controls in the labeling region. They are what GetReportingControls and the
        /// FlashReport and Formula report types offer.
        /// </summary>
        public static Type ItemReportLibraryFormattedTextControlType = typeof(ItemReportLibraryFormattedTextControl);
        public static Type ItemReportLibraryMultilineTextControlType = typeof(ItemReportLibraryMultilineTextControl);
        public static Type ItemReportLibraryImageControlType = typeof(ItemReportLibraryImageControl);
        #endregion

        /// <summary>
        /// Returns the full set of general reporting controls, with no labeling-specific types.
        /// Unlike the labeling list, it does not depend on settings or permissions.
        /// </summary>
        public static Type[] GetReportingControls()
        {
            // A new array is built on every call, so a caller may change its copy without
            // affecting later calls.
            return new[]
                       {
                           NorrorelReportLabelControlType, 
                           ReportLibraryControlType,
                           ReportParameterControlType,
                           ReportNutrientControlType,
                           ReportRecipeNutrientControlType,
                           ReportRationNutrientControlType,
                           ReportProductNutrientControlType,
                           ReportLoadingSheetControlType,
                           ReportLoadingSheetTransposedControlType,
                           ReportMoistureSheetControlType,
                           ReportParametricsControlType,
                           ReportTableControlType,
                           ReportGeneralConstraintControlType,
                           ReportTableParameterControlType,
                           ReportTableParameterGraphControlType,
                           ReportRationInterpolationControlType,
                           ReportProductionOrderNutrientControlType,
                           ReportChartGaugeControlType,
                           ReportChartPieControlType,
                           ItemReportLibraryMultilineTextControlType,
                           ItemReportLibraryFormattedTextControlType,
                           ItemReportLibraryImageControlType
                       };
        }
        /// <summary>
        /// Builds the labeling toolbox list from all labeling candidates, then removes types that
        /// the current settings or licensed features rule out. The result depends on the shared
        /// ApplicationServices client context and PermissionSet.Current, so it can differ between
        /// sessions.
        /// </summary>
        public static Type[] GetReportingControlsForLabeling()
        {
            // Starts with 22 candidate types. The checks below only ever remove entries and never
            // add any.
            var list = new List<Type>
                       {
                           ReportLabelingProductFieldControlType,
                           ReportLibraryControlType,
                           ReportLabelingTableParameterControlType,
                           ReportLabelingParameterControlType,
                           ReportLabelingNutrientControlType,
                           ReportLabelingServingControlType,
                           ReportAnalysisLayoutControlType,
                           ReportAllergenLayoutControlType, 
                           ReportClaimLayoutControlType,
                           ReportCompositionLayoutControlType,
                           ReportCombinationLayoutControlType,
                           ReportConditionalTextLayoutControlType,                           
                           ReportServingLayoutControlType,
                           ReportTextLayoutControlType,
                           ReportParameterBarcodeControlType,
                           ReportGhsLayoutControlType,
                           ReportGhsPictogramControlType,
                           ReportCompendiumLayoutControlType,
                           ReportLibraryMultilineTextControlType,
                           ReportLibraryFormattedTextControlType,
                           ReportLibraryImageControlType,
                           ReportPackagingLayoutControlType
                       };

            // The setting is kept only when its value casts to true. A missing setting, a null
            // value or false all compare unequal to true, so in each case the compendium layout
            // control is removed.
            if ((bool?)ViewModelBase.ApplicationServices.ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.UseCompendiumRules.Name)?.Value != true)
                list.Remove(x => x == ReportCompendiumLayoutControlType);

            // Packaging follows the same rule as compendium: the packaging layout control stays
            // only when EnablePackaging is explicitly true.
            if ((bool?)ViewModelBase.ApplicationServices.ClientContext.ApplicationSettings.GetValueForKey(BestmixApplicationSettingKey.EnablePackaging.Name)?.Value != true)
                list.Remove(x => x == ReportPackagingLayoutControlType);

            // Without the GHS feature, both GHS-related controls go: the layout control and the
            // pictogram control.
            if (!PermissionSet.Current.HasFeature(BestmixFeature.GHS))
            {
                list.Remove(ReportGhsLayoutControlType);
                list.Remove(ReportGhsPictogramControlType);
            }

            // Without the FoodOrPetFood feature, both serving controls are removed: the layout one
            // and the labeling one.
            if (!PermissionSet.Current.HasFeature(BestmixFeature.FoodOrPetFood))
            {
                list.Remove(ReportServingLayoutControlType);
                list.Remove(ReportLabelingServingControlType);
            }

            // Take this case: UseCompendiumRules is true, EnablePackaging is missing, GHS is
            // licensed and FoodOrPetFood is not. Packaging and the two serving controls are
            // removed, so 22 − 3 = 19 types are returned.
            return list.ToArray();
        }
        /// <summary>
        /// Offers only the report library control. GetReportingControlsForReportType(FlashReport)
        /// gives a wider list, so callers get different results depending on which method they use.
        /// </summary>
        public static Type[] GetReportingControlsForFlashReports()
        {
            return new[]
                       {
                           ReportLibraryControlType
                       };
        }
        /// <summary>
        /// Collects the current value of every public static field whose declared type is Type. A
        /// new Type field added to this class is therefore picked up without further changes.
        /// Reflection does not guarantee field order, so callers should not rely on the order of
        /// this array.
        /// </summary>
        public static Type[] GetAllBestmixCustomControls() => typeof(ReportControlRegistrar).GetFields(BindingFlags.Static | BindingFlags.Public).Where(x => x.FieldType == typeof(Type)).Select(y => y.GetValue(null) as Type).ToArray();

        /// <summary>
        /// Chooses the toolbox controls for one report type. Every branch returns a freshly
        /// allocated array. An enum value with no case falls through to the default branch and
        /// throws.
        /// </summary>
        public static Type[] GetReportingControlsForReportType(ReportTypeLabel type)
        {
            switch (type)
            {
                // Analysis and Comparison share one list. It uses the general nutrient control,
                // not the recipe, ration, product or production-order variants.
                case ReportTypeLabel.Analysis:
                case ReportTypeLabel.Comparison:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportNutrientControlType,
                        ReportTableParameterControlType,
                        ReportTableParameterGraphControlType
                    };
                // FlashReport uses the product nutrient control and adds the three item-report
                // library controls.
                case ReportTypeLabel.FlashReport:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportProductNutrientControlType,
                        ReportTableParameterControlType,
                        ReportTableParameterGraphControlType,
                        ItemReportLibraryMultilineTextControlType,
                        ItemReportLibraryFormattedTextControlType,
                        ItemReportLibraryImageControlType
                    };
                // Formula adds the loading, moisture and parametrics sheets and the item-report
                // library controls to the common base. That base is label, library, parameter and
                // table.
                case ReportTypeLabel.Formula:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportRecipeNutrientControlType,
                        ReportLoadingSheetControlType,
                        ReportLoadingSheetTransposedControlType,
                        ReportMoistureSheetControlType,
                        ReportParametricsControlType,
                        ReportTableParameterControlType,
                        ReportTableParameterGraphControlType,
                        ItemReportLibraryMultilineTextControlType,
                        ItemReportLibraryFormattedTextControlType,
                        ItemReportLibraryImageControlType
                    };
                // FormulaSimulation is a five-entry subset of the Formula list. It has no sheets,
                // table parameters or item-report controls.
                case ReportTypeLabel.FormulaSimulation:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportRecipeNutrientControlType,
                    };
                // Ration is the only report type that offers the gauge and pie chart controls. It
                // also has the general constraint and interpolation controls.
                case ReportTypeLabel.Ration:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportRationNutrientControlType,
                        ReportGeneralConstraintControlType,
                        ReportRationInterpolationControlType,
                        ReportLoadingSheetControlType,
                        ReportLoadingSheetTransposedControlType,
                        ReportMoistureSheetControlType,
                        ReportParametricsControlType,
                        ReportTableParameterControlType,
                        ReportTableParameterGraphControlType,
                        ReportChartGaugeControlType,
                        ReportChartPieControlType
                    };
                // RationSimulation keeps the ration nutrient, general constraint and interpolation
                // controls but drops the sheets, table parameters and charts.
                case ReportTypeLabel.RationSimulation:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportRationNutrientControlType,
                        ReportGeneralConstraintControlType,
                        ReportRationInterpolationControlType
                    };
                // StandardRecipe and StandardProduct share a list with parametrics and table
                // parameters but no nutrient control.
                case ReportTypeLabel.StandardRecipe:
                case ReportTypeLabel.StandardProduct:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportParametricsControlType,
                        ReportTableParameterControlType,
                        ReportTableParameterGraphControlType
                    };
                // ProductionOrderReport adds only the production-order nutrient control to the
                // common four.
                case ReportTypeLabel.ProductionOrderReport:
                    return new[]
                    {
                        NorrorelReportLabelControlType,
                        ReportLibraryControlType,
                        ReportParameterControlType,
                        ReportTableControlType,
                        ReportProductionOrderNutrientControlType
                    };
                // BestmixReport deliberately gets an empty array rather than an exception, so
                // callers receive no custom controls for it.
                case ReportTypeLabel.BestmixReport:
                    return new Type[0];
                // Any ReportTypeLabel without a case, including values added to the enum later,
                // throws at runtime. A new report type needs its own case here.
                default:
                    throw new NotImplementedException($"Not yet implemented for {type}");
            }
        }

        /// <summary>
        /// Registers every custom control with ReportDesigner. The builders and appServices
        /// arguments are captured by the factory lambdas, which run later, each time the designer
        /// creates a diagram item. The Get methods only return types, so a control they list can
        /// only be handled by the designer once it has been registered here.
        /// </summary>
        public static void RegisterAllCustomReportControls(IBuilderServices builders, IApplicationServices appServices)
        {
            // The label control's diagram item takes no services. It uses the Language image and
            // its own default size.
            ReportDesigner.RegisterControl<NorrorelReportLabelControl>(() => new NorrorelReportLabelDiagramItem(), NorrorelImage.Language.ToImageSource(), NorrorelReportLabelDiagramItem.GetDefaultSize);
            // The labeling product-field control is registered next to the reporting label. Its
            // diagram item receives only builders, not appServices.
            ReportDesigner.RegisterControl<ReportLabelingProductFieldControl>(() => new ReportLabelingProductFieldDiagramItem(builders), NorrorelImage.Language.ToImageSource(), ReportLabelingProductFieldDiagramItem.GetDefaultSize);
            // The library property control restricts its selectable references to libraries whose
            // DomainSubTypeName equals the ReportLabelMultiLingual type name.
            RegisterReportPropertyControl<ReportLibraryControl, Library, ListLibrary>(builders, appServices, new NorrorelFilter<ListLibrary>(x => x.DomainSubTypeName, NorrorelFilterOperator.Equals, BestmixLibraryType.ReportLabelMultiLingual.Name));
            // The parameter property control uses the filter returned by
            // ParameterFilterHelper.ParameterFilterNoTable for its reference picker.
            RegisterReportPropertyControl<ReportParameterControl, ParameterValue, ListParameter>(builders, appServices, ParameterFilterHelper.ParameterFilterNoTable());
            // The nutrient property controls pass no filter, so referenceFilter stays null and no
            // restriction is given to the diagram item. They differ only in the value type they
            // carry.
            RegisterReportPropertyControl<ReportNutrientControl, AnalysisValue, ListNutrient>(builders, appServices);
            RegisterReportPropertyControl<ReportRecipeNutrientControl, ReportFormulaAnalysisValue, ListNutrient>(builders, appServices);
            RegisterReportPropertyControl<ReportRationNutrientControl, ReportRationAnalysisValue, ListNutrient>(builders, appServices);
            RegisterReportPropertyControl<ReportProductNutrientControl, ReportFormulaAnalysisValue, ListNutrient>(builders, appServices);
            RegisterReportPropertyControl<ReportProductionOrderNutrientControl, ReportProductionOrderAnalysisValue, ListNutrient>(builders, appServices);
            // The loading sheet, transposed loading sheet, moisture sheet and interpolation
            // controls all use the LoadingSheet image. Each passes its own translate token to its
            // diagram item.
            ReportDesigner.RegisterControl<ReportLoadingSheetControl>(() => new ReportLoadingSheetDiagramItem(builders, appServices, BestmixImage.LoadingSheet, BestmixToken.Report_LoadingSheetControl), BestmixImage.LoadingSheet.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportLoadingSheetTransposedControl>(() => new ReportLoadingSheetTransposedDiagramItem(builders, appServices, BestmixImage.LoadingSheet, BestmixToken.Report_LoadingSheetTransposedControl), BestmixImage.LoadingSheet.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportMoistureSheetControl>(() => new ReportMoistureSheetDiagramItem(builders, appServices, BestmixImage.LoadingSheet, BestmixToken.Report_MoistureSheetControl), BestmixImage.LoadingSheet.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportRationInterpolationControl>(() => new ReportRationInterpolationDiagramItem(builders, appServices, BestmixImage.LoadingSheet, BestmixToken.Report_RationInterpolationControl), BestmixImage.LoadingSheet.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportParametricsControl>(() => new ReportParametricsDiagramItem(builders, appServices, BestmixImage.EvaluationParametrics, BestmixToken.Report_ParametricsControl), BestmixImage.EvaluationParametrics.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            // The report table control uses ListLibrary as its text reference type through the
            // generic table registration helper.
            RegisterReportTableControl<ReportTableControl, ListLibrary>(builders, appServices);
            // Makes ValueObjects bindable through expressions evaluated in the BeforePrint event,
            // so the value is available while the report is printed.
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportGeneralConstraintControl), nameof(ReportGeneralConstraintControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            // The size callback creates a new ReportGeneralConstraintControl each time the
            // designer asks for a default size and converts that control's DefaultSize to a WPF
            // size.
            ReportDesigner.RegisterControl<ReportGeneralConstraintControl>(() => new ReportGeneralConstraintDiagramItem(builders, appServices), BestmixImage.GeneralConstraints.ToImageSource(), ctrl => new ReportGeneralConstraintControl().DefaultSize.ToWpfSize());
            ReportDesigner.RegisterControl<ReportTableParameterControl>(() => new ReportTableParameterDiagramItem(builders, appServices, NorrorelImage.LookupTable, BestmixToken.Report_TableParameterControl), NorrorelImage.LookupTable.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);
            // The table parameter graph uses its own GetDefaultSize rather than the shared
            // ReportDiagramItemBase one.
            ReportDesigner.RegisterControl<ReportTableParameterGraphControl>(() => new ReportTableParameterGraphDiagramItem(builders, appServices, BestmixImage.LineChart, BestmixToken.Report_TableParameterGraph), BestmixImage.LineChart.ToImageSource(), ReportTableParameterGraphDiagramItem.GetDefaultSize);
            // The gauge and pie chart controls both receive the same ValueObjects BeforePrint
            // binding description before they are registered.
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportChartGaugeControl), nameof(ReportChartGaugeControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            ReportDesigner.RegisterControl<ReportChartGaugeControl>(() => new ReportChartGaugeDiagramItem(builders, appServices, BestmixImage.Gauge, BestmixToken.Report_ChartGaugeControl), BestmixImage.Gauge.ToImageSource(), ReportChartDiagramItemBase.GetDefaultSize);
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportChartPieControl), nameof(ReportChartPieControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            ReportDesigner.RegisterControl<ReportChartPieControl>(() => new ReportChartPieDiagramItem(builders, appServices, BestmixImage.PieChart, BestmixToken.Report_ChartPieControl), BestmixImage.PieChart.ToImageSource(), ReportChartPieDiagramItem.GetDefaultSize);
            // The item-report library controls reuse the same toolbox images as the labeling
            // library controls registered further down. They have their own diagram items and
            // default sizes.
            ReportDesigner.RegisterControl<ItemReportLibraryMultilineTextControl>(() => new ItemReportLibraryMultilineTextDiagramItem(builders, appServices), BestmixImage.Library_MultilineText.ToImageSource(), ItemReportLibraryMultilineTextDiagramItem.GetDefaultSize);
            ReportDesigner.RegisterControl<ItemReportLibraryFormattedTextControl>(() => new ItemReportLibraryFormattedTextDiagramItem(builders, appServices), BestmixImage.Library_MultilineText_Formatted.ToImageSource(), ItemReportLibraryFormattedTextDiagramItem.GetDefaultSize);
            ReportDesigner.RegisterControl<ItemReportLibraryImageControl>(() => new ItemReportLibraryImageDiagramItem(builders, appServices), BestmixImage.Library_Image.ToImageSource(), ItemReportLibraryImageDiagramItem.GetDefaultSize);

            #region Labeling Reports

            // Each labeling property control below registers its ValueObjects binding description
            // and then the control itself.
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportLabelingParameterControl), nameof(ReportLabelingParameterControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            // The toolbox image comes from a throwaway control instance created once at
            // registration. The size callback creates another instance on each call.
            ReportDesigner.RegisterControl<ReportLabelingParameterControl>(() => new ReportLabelingParameterPropertyDiagramItem(builders, appServices), new ReportLabelingParameterControl().Image.ToImageSource(), ctrl => new ReportLabelingParameterControl().DefaultSize.ToWpfSize());

            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportLabelingNutrientControl), nameof(ReportLabelingNutrientControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            ReportDesigner.RegisterControl<ReportLabelingNutrientControl>(() => new ReportLabelingNutrientPropertyDiagramItem(builders, appServices), new ReportLabelingNutrientControl().Image.ToImageSource(), ctrl => new ReportLabelingNutrientControl().DefaultSize.ToWpfSize());

            ExpressionBindingDescriptor.SetPropertyDescription(typeof(ReportLabelingServingControl), nameof(ReportLabelingServingControl.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            ReportDesigner.RegisterControl<ReportLabelingServingControl>(() => new ReportLabelingServingPropertyDiagramItem(builders, appServices), new ReportLabelingServingControl().Image.ToImageSource(), ctrl => new ReportLabelingServingControl().DefaultSize.ToWpfSize());

            // The labeling table parameter control reuses the LookupTable image and the
            // table-parameter token of the reporting variant, but with its own diagram item.
            ReportDesigner.RegisterControl<ReportLabelingTableParameterControl>(() => new ReportLabelingTableParameterDiagramItem(builders, appServices, NorrorelImage.LookupTable, BestmixToken.Report_TableParameterControl), NorrorelImage.LookupTable.ToImageSource(), ReportDiagramItemBase.GetDefaultSize);

            // The labeling layout controls all share
            // ReportLayoutControlDiagramItemBase.GetDefaultSize and each has a dedicated image.
            ReportDesigner.RegisterControl<ReportAnalysisLayoutControl>(() => new ReportAnalysisLayoutDiagramItem(builders, appServices), BestmixImage.AnalysisLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportCompositionLayoutControl>(() => new ReportCompositionLayoutDiagramItem(builders, appServices), BestmixImage.CompositionLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportCombinationLayoutControl>(() => new ReportCombinationLayoutDiagramItem(builders, appServices), BestmixImage.CombinationLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportConditionalTextLayoutControl>(() => new ReportConditionalTextLayoutDiagramItem(builders, appServices), BestmixImage.ConditionalTextLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportTextLayoutControl>(() => new ReportTextLayoutDiagramItem(builders, appServices), BestmixImage.TextLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportGhsLayoutControl>(() => new ReportGhsLayoutDiagramItem(builders, appServices), BestmixImage.GhsLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportAllergenLayoutControl>(() => new ReportAllergensLayoutDiagramItem(builders, appServices), BestmixImage.AllergenLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportClaimLayoutControl>(() => new ReportClaimLayoutDiagramItem(builders, appServices), BestmixImage.ClaimLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportServingLayoutControl>(() => new ReportServingLayoutDiagramItem(builders, appServices), BestmixImage.ServingLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportPackagingLayoutControl>(() => new ReportPackagingLayoutDiagramItem(builders, appServices), BestmixImage.PackagingLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);

            // The GHS pictogram diagram item takes no services, like the report label item.
            ReportDesigner.RegisterControl<ReportGhsPictogramControl>(() => new ReportGhsPictogramDiagramItem(), BestmixImage.GhsPictogram.ToImageSource(), ReportGhsPictogramDiagramItem.GetDefaultSize);
            // Compendium and packaging controls are always registered here, even though
            // GetReportingControlsForLabeling may hide them from the toolbox.
            ReportDesigner.RegisterControl<ReportCompendiumLayoutControl>(() => new ReportCompendiumLayoutDiagramItem(builders, appServices), BestmixImage.CompendiumLayoutControl.ToImageSource(), ReportLayoutControlDiagramItemBase.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportParameterBarcodeControl>(() => new ReportParameterBarcodeDiagramItem(builders, appServices), BestmixImage.BarcodeProduct.ToImageSource(), ReportParameterBarcodeDiagramItem.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportLibraryMultilineTextControl>(() => new ReportLibraryMultilineTextDiagramItem(builders, appServices), BestmixImage.Library_MultilineText.ToImageSource(), ReportLibraryMultilineTextDiagramItem.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportLibraryFormattedTextControl>(() => new ReportLibraryFormattedTextDiagramItem(builders, appServices), BestmixImage.Library_MultilineText_Formatted.ToImageSource(), ReportLibraryFormattedTextDiagramItem.GetDefaultSize);
            ReportDesigner.RegisterControl<ReportLibraryImageControl>(() => new ReportLibraryImageDiagramItem(builders, appServices), BestmixImage.Library_Image.ToImageSource(), ReportLibraryImageDiagramItem.GetDefaultSize);

            // These static factories on NorrorelFieldListNodeTool set which control it creates: a
            // NorrorelReportLabelControl in the reporting context and a
            // ReportLabelingProductFieldControl in the labeling context. Assigning them again
            // elsewhere would replace these factories.
            NorrorelFieldListNodeTool.CreateReportingControl = () => new NorrorelReportLabelControl();
            NorrorelFieldListNodeTool.CreateLabelingControl = () => new ReportLabelingProductFieldControl();

            #endregion
        }
        /// <summary>
        /// Generic helper for property controls. T is the control, TVal its value type and TRef the
        /// list object used for references, optionally narrowed by referenceFilter. T needs a
        /// parameterless constructor because the toolbox image and default size are read from fresh
        /// instances.
        /// </summary>
        public static void RegisterReportPropertyControl<T, TVal, TRef>(IBuilderServices builderServices, IApplicationServices appServices, NorrorelFilter<TRef> referenceFilter = null)
            where T : NorrorelReportPropertyControl<TVal, TRef>, IReportPropertyControl, new()
            where TRef : class, IListObject
        {
            // The property name is taken through nameof on the generic base, so it stays correct
            // for every T that derives from NorrorelReportPropertyControl.
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(T), nameof(NorrorelReportPropertyControl<TVal, TRef>.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            // Every T shares the generic NorrorelReportPropertyDiagramItem. The filter passed in
            // is captured and handed to each diagram item the designer creates. A new T is built
            // once for the image and again on each size request.
            ReportDesigner.RegisterControl<T>(() => new NorrorelReportPropertyDiagramItem<TVal, TRef>(builderServices, appServices, referenceFilter), new T().Image.ToImageSource(), ctrl => new T().DefaultSize.ToWpfSize());
        }
        /// <summary>
        /// Generic helper for table controls. T is the table control and TText a list object with
        /// code and description that supplies its text references.
        /// </summary>
        public static void RegisterReportTableControl<T, TText>(IBuilderServices builderServices, IApplicationServices appServices)
            where T : NorrorelReportTableControl<TText>, new()
            where TText : class, IListObjectWithCodeDesc
        {
            // Registers the same ValueObjects BeforePrint binding description as the property
            // controls, but on the table control base type.
            ExpressionBindingDescriptor.SetPropertyDescription(typeof(T), nameof(NorrorelReportTableControl<TText>.ValueObjects), new ExpressionBindingDescription(new[] { "BeforePrint" }, -1, new string[0], null));
            // The diagram item receives the ReportTableControl image and the fixed caption "Report
            // table control". Default sizing comes from the generic table diagram item.
            ReportDesigner.RegisterControl<T>(() => new NorrorelReportTableDiagramItem<TText>(builderServices, appServices, NorrorelImage.ReportTableControl, "Report table control"), NorrorelImage.ReportTableControl.ToImageSource(), NorrorelReportTableDiagramItem<TText>.GetDefaultSize);
        }
    }
}
