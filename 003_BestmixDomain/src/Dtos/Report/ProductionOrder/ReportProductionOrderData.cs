/*
 * Builds the report view of one production order from the order entity, side-loaded rows and
 * report settings. Prices are copied from the side-loaded price record, and each price getter
 * hides its value unless the current permission set allows prices. Two analyses are built from the
 * same analysis rows and constraints: one uses the report's nutrient filter and display flags, the
 * other uses the nutrient property label ids with those flags off. Material and lot compositions
 * are sorted by the report's chosen methods. The parameterless constructor leaves every section as
 * an empty collection.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Security;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.Dtos.Report.ProductionOrder {
    public class ReportProductionOrderData : IReportData, IMetaModelObject {
        /// <summary>
        /// Backing fields always hold the assigned price; the permission check happens only when
        /// the property is read.
        /// </summary>
        private double? _productPrice;
        private double? _historicalProductPrice;
        private double? _price;
        private double? _previousPrice;

        /// <summary>
        /// Calls InitializeLists so that an instance created without an entity still has four
        /// non-null, empty sections.
        /// </summary>
        public ReportProductionOrderData() {
            InitializeLists();
        }

        public ReportProductionOrderData(
            Bestmix.Domain.DomainObjects.Procision.ProductionOrder entity,
            ProductionOrderReportSideLoadedData sideLoadedData,
            ConfigurationSettings reportSettings,
            int unitSystemId,
            List<int> filteredNutrientIds,
            List<int> nutrientPropertyLabelNutrientIds
        ) {
            // The null-conditional access means that when ProductionOrderPrices is null, all four
            // prices stay null instead of throwing.
            Price = sideLoadedData.ProductionOrderPrices?.Price;
            PreviousPrice = sideLoadedData.ProductionOrderPrices?.PreviousPrice;
            ProductPrice = sideLoadedData.ProductionOrderPrices?.ProductPrice;
            HistoricalProductPrice = sideLoadedData.ProductionOrderPrices?.HistoricalProductPrice;
            ProductionOrderAnalysis = new ReportProductionOrderAnalysis(
                unitSystemId,
                sideLoadedData.AnalysisRows,
                entity.Analysis,
                entity.ProductionOrderNutrientConstraints,
                filteredNutrientIds,
                reportSettings.AnalysisBaseName,
                reportSettings.ShowNutrientWithValues,
                reportSettings.ShowNutrientWithConstraints,
                false
            );
            // Uses the same analysis inputs as ProductionOrderAnalysis but the label nutrient ids,
            // and passes false where the first analysis takes ShowNutrientWithValues and
            // ShowNutrientWithConstraints.
            NutrientPropertyLabelAnalysis = new ReportProductionOrderAnalysis(
                unitSystemId,
                sideLoadedData.AnalysisRows,
                entity.Analysis,
                entity.ProductionOrderNutrientConstraints,
                nutrientPropertyLabelNutrientIds,
                reportSettings.AnalysisBaseName,
                false,
                false,
                false
            );
            // ReportLanguageId is read with .Value here and for the lot composition, so it must be
            // set or construction throws.
            MaterialComposition = new ReportProductionOrderMaterialComposition(
                sideLoadedData.CompositionMaterialRows,
                reportSettings.MaterialCompositionSortingMethod,
                reportSettings.IsMaterialCompositionSortingAscending,
                reportSettings.ReportLanguageId.Value
            );
            LotComposition = new ReportProductionOrderLotComposition(
                sideLoadedData.CompositionLotRows,
                reportSettings.LotCompositionSortingMethod,
                reportSettings.IsLotCompositionSortingAscending,
                sideLoadedData.LotAnalysis,
                reportSettings.ReportLanguageId.Value
            );
        }

        public void InitializeLists() {
            ProductionOrderAnalysis = new ReportProductionOrderAnalysis();
            NutrientPropertyLabelAnalysis = new ReportProductionOrderAnalysis();
            MaterialComposition = new ReportProductionOrderMaterialComposition();
            LotComposition = new ReportProductionOrderLotComposition();
        }

        public double? ProductPrice {
            // PermissionSet.Current is checked on each read, so the same object can return a price
            // or null depending on who reads it; the setter stores the value regardless.
            get => PermissionSet.Current.ShowPrices ? _productPrice : null;
            set => _productPrice = value;
        }

        public double? HistoricalProductPrice {
            get => PermissionSet.Current.ShowPrices ? _historicalProductPrice : null;
            set => _historicalProductPrice = value;
        }

        public double? Price {
            get => PermissionSet.Current.ShowPrices ? _price : null;
            set => _price = value;
        }

        public double? PreviousPrice {
            get => PermissionSet.Current.ShowPrices ? _previousPrice : null;
            set => _previousPrice = value;
        }

        /// <summary>
        /// Filled by either constructor; the public setters let callers replace a section
        /// afterwards.
        /// </summary>
        public ReportProductionOrderAnalysis ProductionOrderAnalysis { get; set; }
        public ReportProductionOrderAnalysis NutrientPropertyLabelAnalysis { get; set; }
        public ReportProductionOrderMaterialComposition MaterialComposition { get; set; }
        public ReportProductionOrderLotComposition LotComposition { get; set; }
    }
}
