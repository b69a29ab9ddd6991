/*
 * Builds two spreadsheet sheets from one calculated production order project report: one with a
 * row per lot allocation, one with a row per nutrient quality value. CreateDataSheets runs a
 * shared function on the project, using the configured nutrient selection table and animal type.
 * It deserializes the JSON result into row lists and passes each list to a sheet builder. Each
 * builder creates a typed DataTable, fills it by position from the rows and pairs it with a
 * caption list in the same order. Both tables begin with the same 23 production order columns, so
 * the column, value and caption lists must change together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Frontend.ViewModels.Base;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments.ProductionOrderProjects;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Frontend.ViewModels.Wizard.ListReports;

namespace Bestmix.Frontend.ViewModels.Helpers;

public sealed class ProductionOrderProjectPreviewHelper
{
	/// <summary>
	/// Used only to run the shared function in CreateDataSheets.
	/// </summary>
	private readonly ViewModelBase _viewModelBase;
	/// <summary>
	/// Supplies the configuration settings, the production order project the shared function works
	/// on, and the object sent along as PassThroughObject.
	/// </summary>
	private readonly ISharedPOProjectComposition _sharedState;
	/// <summary>
	/// Language id passed to every GetText call. It is read once here, so a later change to the
	/// report language setting does not reach an existing helper.
	/// </summary>
	private readonly int _selectedDataLanguageId;

	public ProductionOrderProjectPreviewHelper(ViewModelBase viewModelBase, ISharedPOProjectComposition sharedState)
	{
		_viewModelBase = viewModelBase;
		_sharedState = sharedState;
		// ReportLanguageId is nullable and the ! only silences the compiler. When no report
		// language is configured, .Value throws InvalidOperationException, so construction fails
		// before any sheet is built.
		_selectedDataLanguageId = sharedState.Configuration.Settings.ReportLanguageId!.Value;
	}

	/// <summary>
	/// Returns exactly two sheets, lot allocation first and PO quality second. The shared function
	/// is awaited once per call.
	/// </summary>
	public async Task<List<NorrorelSpreadsheetSheet>> CreateDataSheets()
	{
		ConfigurationSettings configurationSettings = _sharedState.Configuration.Settings;

		// The nutrient selection table and animal type from the settings are the only inputs
		// besides the project; they are serialized to JSON for the call below.
		ProductionOrderProjectCalculateReportRowsArg args =
			new ProductionOrderProjectCalculateReportRowsArg(
				configurationSettings.NutrientSelectionTableForProductionOrderProjectId,
				configurationSettings.AnimalTypeId);

		// The shared function gets the project as its subject, the argument as JSON and the shared
		// state as PassThroughObject. The Json of its result is deserialized into the two row
		// lists; the ! only suppresses the nullable warning.
		ReportProductionOrderProjectRowsResult result = (await _viewModelBase.ExecuteSharedFunction(
				SharedFunction.ProductionOrderProjectCalculateReportRows, _sharedState.ProductionOrderProject,
				new()
				{
					Json = args.ToJson(),
					PassThroughObject = _sharedState.SharedState,
				})).Result.Json!.FromJson<ReportProductionOrderProjectRowsResult>();

		// Both sheets come from the same deserialized result, so they show the same calculation.
		NorrorelSpreadsheetSheet poProjectReportLotAllocationSheet = CreatePOProjectReportSheetLotAllocation(result);
		NorrorelSpreadsheetSheet poProjectReportPOQualitySheet = CreatePOProjectReportSheetPOQuality(result);

		return new() { poProjectReportLotAllocationSheet, poProjectReportPOQualitySheet };
	}

	/// <summary>
	/// Table, values and captions come from three separate methods and line up only because all
	/// three keep the same column order.
	/// </summary>
	private NorrorelSpreadsheetSheet CreatePOProjectReportSheetLotAllocation(ReportProductionOrderProjectRowsResult rows)
	{
		DataTable reportTable = CreateLotAllocationColumns();
		FillDataTableWithLotAllocationData(reportTable, rows.LotAllocationRows);
		List<string> columnTitles = CreateLotAllocationColumnTitles();

		return new()
		{
			SourceTable = reportTable, ColumnCaptions = columnTitles, Title = "Lot allocation"
		};
	}

	/// <summary>
	/// Mirrors the lot allocation builder, using the nutrient quality rows and the "PO quality"
	/// title.
	/// </summary>
	private NorrorelSpreadsheetSheet CreatePOProjectReportSheetPOQuality(ReportProductionOrderProjectRowsResult rows)
	{
		DataTable reportTable = CreatePOQualityColumns();
		FillDataTableWithPOQualityData(reportTable, rows.POQualityRows);
		List<string> columnTitles = CreatePOQualityColumnTitles();

		return new()
		{
			SourceTable = reportTable, ColumnCaptions = columnTitles, Title = "PO quality"
		};
	}

	/// <summary>
	/// This column order is the contract for FillDataTableWithLotAllocationData and
	/// CreateLotAllocationColumnTitles: 23 production order columns, then 34 lot columns, 57 in
	/// all.
	/// </summary>
	private static DataTable CreateLotAllocationColumns()
	{
		DataTable reportTable = new("LotAllocation");

		AddProductionOrderColumns(reportTable);
		reportTable.Columns.Add("LotCode", typeof(string));
		reportTable.Columns.Add("LotDescription", typeof(string));
		reportTable.Columns.Add("LotExtendedDescription", typeof(string));
		reportTable.Columns.Add("LotInternalReference", typeof(string));
		reportTable.Columns.Add("LotSite", typeof(string));
		reportTable.Columns.Add("LotStorageBin", typeof(string));
		reportTable.Columns.Add("LotStorageLocation", typeof(string));
		reportTable.Columns.Add("LotPackaging", typeof(string));
		reportTable.Columns.Add("LotAveragePackagingSize", typeof(string));
		reportTable.Columns.Add("LotStatus", typeof(string));
		reportTable.Columns.Add("LotMinimum", typeof(double));
		reportTable.Columns.Add("LotMaximum", typeof(double));
		reportTable.Columns.Add("LotMinimumQuantity", typeof(double));
		reportTable.Columns.Add("LotMaximumQuantity", typeof(double));
		reportTable.Columns.Add("LotMinimumBatch", typeof(double));
		reportTable.Columns.Add("LotMaximumBatch", typeof(double));
		reportTable.Columns.Add("LotPercentage", typeof(double));
		// Paired with the next column. A lot whose HasUnlimitedQuantity is true gets true here and
		// an empty available quantity cell.
		reportTable.Columns.Add("LotUnlimitedQuantity", typeof(bool));
		reportTable.Columns.Add("LotAvailableQuantity", typeof(double));
		reportTable.Columns.Add("LotAllocatedQuantity", typeof(double));
		reportTable.Columns.Add("LotQuantityPerBatch", typeof(double));
		reportTable.Columns.Add("LotAllocated", typeof(bool));
		// The three lot date columns are declared as string, so whatever date value the row
		// supplies is converted to text when the row is added.
		reportTable.Columns.Add("LotIntakeDate", typeof(string));
		reportTable.Columns.Add("LotAvailableDate", typeof(string));
		reportTable.Columns.Add("LotShelfLifeDate", typeof(string));
		reportTable.Columns.Add("LotPrice", typeof(double));
		reportTable.Columns.Add("LotIgnoreCompletePackaging", typeof(bool));
		reportTable.Columns.Add("LotMaterialCode", typeof(string));
		reportTable.Columns.Add("LotMaterialDescription", typeof(string));
		reportTable.Columns.Add("LotMaterialExtendedDescription", typeof(string));
		reportTable.Columns.Add("LotMaterialSite", typeof(string));
		// Integer column; the linked material version from the row is converted to int on insert.
		reportTable.Columns.Add("LotMaterialVersion", typeof(int));
		reportTable.Columns.Add("LotHashPackagings", typeof(double));
		reportTable.Columns.Add("LotHashPackagingsPerBatch", typeof(double));

		return reportTable;
	}

	/// <summary>
	/// Each report row becomes one DataRow. An empty list gives a sheet with captions and no data
	/// rows.
	/// </summary>
	private void FillDataTableWithLotAllocationData(DataTable tableToBeFilled, List<ReportPOProjectLotAllocationRow> rows)
	{
		foreach (ReportPOProjectLotAllocationRow row in rows)
		{
			// The ?. navigations on site, production line, storage bin, packaging, status and
			// linked material yield null when the entity is absent. A null entry leaves that cell
			// at the column default, which is empty, instead of failing.
			List<object?> columns =
			[
				row.ProductionOrderProject.Code,
				row.ProductionOrderProject.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Code,
				row.ProductionOrder.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ProductCode,
				row.ProductionOrder.Product.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Product.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Product.Site?.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ProductVersion,
				row.ProductionOrder.ProductionDateLocal,
				row.ProductionOrder.ProductionLine?.Description.GetText(_selectedDataLanguageId),
				row.POPrice,
				row.PONetQuantity,
				row.POIngoingQuantity,
				row.POAllocatedQuantity,
				row.ProductionOrder.ProductionOrderTemplate.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.InternalReference,
				row.ProductionOrder.PONumber,
				row.POPriceListDescription,
				row.POVisualBatchWeight,
				row.PONumberOfBatches,
				row.ProductionOrder.Sequence,
				row.Lot.Code,
				row.Lot.Description.GetText(_selectedDataLanguageId),
				row.Lot.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.Lot.InternalReference,
				row.Lot.Site?.Description.GetText(_selectedDataLanguageId),
				row.Lot.StorageBinEntity?.Code,
				row.Lot.StorageLocation,
				row.Lot.LotPackaging?.Description.GetText(_selectedDataLanguageId),
				row.LotAveragePackagingSize,
				row.Lot.Status?.Description.GetText(_selectedDataLanguageId),
				row.LotMinimum,
				row.LotMaximum,
				row.LotMinimumQuantity,
				row.LotMaximumQuantity,
				row.LotMinimumBatch,
				row.LotMaximumBatch,
				row.LotPercentage,
				row.Lot.HasUnlimitedQuantity,
				row.Lot.HasUnlimitedQuantity ? null : row.Lot.VisualAvailableQuantity,
				row.LotAllocatedQuantity,
				row.LotQuantityPerBatch,
				row.LotAllocated,
				row.Lot.IntakeDate,
				row.Lot.AvailableDateLocal,
				row.Lot.ShelflifeDateLocal,
				row.LotPrice,
				row.LotIgnoreCompletePackaging,
				row.Lot.LinkedMaterial?.Code,
				row.Lot.LinkedMaterial?.Description.GetText(_selectedDataLanguageId),
				row.Lot.LinkedMaterial?.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.MaterialSite?.Description.GetText(_selectedDataLanguageId),
				row.LotLinkedMaterialVersion,
				row.NumberOfPackagings,
				row.NumberOfPackagingsPerBatch,
			];

			// Rows.Add assigns values by position, so the nth entry lands in the nth column. It
			// converts each value to the column's declared type and throws if a value cannot be
			// converted or if the array is longer than the column list.
			tableToBeFilled.Rows.Add(columns.ToArray());
		}
	}

	/// <summary>
	/// Captions match columns only by position: 23 from AddProductionOrderTitles plus the 34 below
	/// give 57, one per column of CreateLotAllocationColumns.
	/// </summary>
	private static List<string> CreateLotAllocationColumnTitles()
	{
		List<string> columnTitles = [];
		AddProductionOrderTitles(columnTitles);

		columnTitles.Add("Lot code");
		columnTitles.Add("Lot description");
		columnTitles.Add("Lot extended description");
		columnTitles.Add("Lot internal reference");
		columnTitles.Add("Lot site");
		columnTitles.Add("Lot storage bin");
		columnTitles.Add("Lot storage location");
		columnTitles.Add("Lot packaging");
		columnTitles.Add("Lot average packaging size");
		columnTitles.Add("Lot status");
		columnTitles.Add("Lot minimum");
		columnTitles.Add("Lot maximum");
		columnTitles.Add("Lot minimum quantity");
		columnTitles.Add("Lot maximum quantity");
		columnTitles.Add("Lot minimum batch");
		columnTitles.Add("Lot maximum batch");
		columnTitles.Add("Lot %");
		columnTitles.Add("Lot unlimited quantity");
		columnTitles.Add("Lot available quantity");
		columnTitles.Add("Lot allocated quantity");
		columnTitles.Add("Lot quantity per batch");
		columnTitles.Add("Lot allocated");
		columnTitles.Add("Lot intake date");
		columnTitles.Add("Lot available date");
		columnTitles.Add("Lot shelf life date");
		columnTitles.Add("Lot price");
		columnTitles.Add("Lot ignore complete packaging");
		columnTitles.Add("Lot material code");
		columnTitles.Add("Lot material description");
		columnTitles.Add("Lot material extended description");
		columnTitles.Add("Lot material site");
		columnTitles.Add("Lot material version");
		columnTitles.Add("Lot # packagings");
		columnTitles.Add("Lot # packagings per batch");

		return columnTitles;
	}

	/// <summary>
	/// 23 production order columns, then 8 nutrient columns, 31 in all.
	/// FillDataTableWithPOQualityData and CreatePOQualityColumnTitles follow the same order.
	/// </summary>
	private static DataTable CreatePOQualityColumns()
	{
		DataTable reportTable = new("POQuality");

		AddProductionOrderColumns(reportTable);
		reportTable.Columns.Add("NutrientCode", typeof(string));
		reportTable.Columns.Add("NutrientDescription", typeof(string));
		reportTable.Columns.Add("Unit", typeof(string));
		reportTable.Columns.Add("OnProduct", typeof(double));
		reportTable.Columns.Add("Minimum", typeof(double));
		reportTable.Columns.Add("Maximum", typeof(double));
		reportTable.Columns.Add("Target", typeof(double));
		reportTable.Columns.Add("Sequence", typeof(int));

		return reportTable;
	}

	/// <summary>
	/// Uses the same positional mapping as the lot allocation fill, with one DataRow per quality
	/// row.
	/// </summary>
	private void FillDataTableWithPOQualityData(DataTable tableToBeFilled, List<ReportPOProjectPOQualityRow> rows)
	{
		foreach (ReportPOProjectPOQualityRow row in rows)
		{
			// The PO price list cell here comes from the row's PriceList entity, and is empty when
			// there is none. The lot allocation sheet fills the same column from
			// POPriceListDescription instead.
			List<object?> columns =
			[
				row.ProductionOrderProject.Code,
				row.ProductionOrderProject.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Code,
				row.ProductionOrder.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ProductCode,
				row.ProductionOrder.Product.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Product.ExtendedDescription.GetText(_selectedDataLanguageId),
				row.ProductionOrder.Product.Site?.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.ProductVersion,
				row.ProductionOrder.ProductionDateLocal,
				row.ProductionOrder.ProductionLine?.Description.GetText(_selectedDataLanguageId),
				row.POPrice,
				row.PONetQuantity,
				row.POIngoingQuantity,
				row.POAllocatedQuantity,
				row.ProductionOrder.ProductionOrderTemplate.Description.GetText(_selectedDataLanguageId),
				row.ProductionOrder.InternalReference,
				row.ProductionOrder.PONumber,
				row.PriceList?.Description.GetText(_selectedDataLanguageId),
				row.POVisualBatchWeight,
				row.PONumberOfBatches,
				row.ProductionOrder.Sequence,
				row.Nutrient.Code,
				row.Nutrient.Description.GetText(_selectedDataLanguageId),
				row.NutrientUnit?.Description.GetText(_selectedDataLanguageId),
				row.NutrientOnProductValue,
				row.NutrientVisualMinimum,
				row.NutrientVisualMaximum,
				row.NutrientVisualTarget,
				row.Sequence,
			];

			tableToBeFilled.Rows.Add(columns.ToArray());
		}
	}

	/// <summary>
	/// The 8 captions after the shared prefix match the 8 nutrient columns of
	/// CreatePOQualityColumns in order.
	/// </summary>
	private static List<string> CreatePOQualityColumnTitles()
	{
		List<string> columnTitles = [];
		AddProductionOrderTitles(columnTitles);

		columnTitles.Add("Nutrient code");
		columnTitles.Add("Nutrient description");
		columnTitles.Add("Unit");
		columnTitles.Add("On product");
		columnTitles.Add("Minimum");
		columnTitles.Add("Maximum");
		columnTitles.Add("Target");
		columnTitles.Add("Sequence");

		return columnTitles;
	}

	/// <summary>
	/// Shared prefix for both tables. Adding, removing or moving a column here needs the same
	/// change in AddProductionOrderTitles and in the first 23 entries of both fill lists.
	/// </summary>
	private static void AddProductionOrderColumns(DataTable sourceTable)
	{
		sourceTable.Columns.Add("POProjectCode", typeof(string));
		sourceTable.Columns.Add("POProjectDescription", typeof(string));
		sourceTable.Columns.Add("POCode", typeof(string));
		sourceTable.Columns.Add("PODescription", typeof(string));
		sourceTable.Columns.Add("POExtendedDescription", typeof(string));
		sourceTable.Columns.Add("POProductCode", typeof(string));
		sourceTable.Columns.Add("POProductDescription", typeof(string));
		sourceTable.Columns.Add("POProductExtendedDescription", typeof(string));
		sourceTable.Columns.Add("POProductSite", typeof(string));
		// Version and production date are declared as string, so the row values are converted to
		// text when added.
		sourceTable.Columns.Add("POProductVersion", typeof(string));
		sourceTable.Columns.Add("POProductionDate", typeof(string));
		sourceTable.Columns.Add("POProductionLine", typeof(string));
		sourceTable.Columns.Add("POPrice", typeof(double));
		sourceTable.Columns.Add("PONetQuantity", typeof(double));
		sourceTable.Columns.Add("POIngoingQuantity", typeof(double));
		sourceTable.Columns.Add("POAllocatedQuantity", typeof(double));
		sourceTable.Columns.Add("POTemplate", typeof(string));
		sourceTable.Columns.Add("POInternalReference", typeof(string));
		sourceTable.Columns.Add("PONumber", typeof(string));
		sourceTable.Columns.Add("POPriceList", typeof(string));
		sourceTable.Columns.Add("POBatchWeight", typeof(double));
		// Batch count and sequence are int columns, so the row values must convert to int or
		// Rows.Add throws.
		sourceTable.Columns.Add("PONumberOfBatches", typeof(int));
		sourceTable.Columns.Add("POSequence", typeof(int));
	}

	/// <summary>
	/// Takes ICollection so either title method can append to its own list. Its order must match
	/// AddProductionOrderColumns exactly.
	/// </summary>
	private static void AddProductionOrderTitles(ICollection<string> columnTitles)
	{
		columnTitles.Add("PO project code");
		columnTitles.Add("PO project description");
		columnTitles.Add("PO code");
		columnTitles.Add("PO description");
		columnTitles.Add("PO extended description");
		columnTitles.Add("PO product code");
		columnTitles.Add("PO product description");
		columnTitles.Add("PO product extended description");
		columnTitles.Add("PO product site");
		columnTitles.Add("PO product version");
		columnTitles.Add("PO production date");
		columnTitles.Add("PO production line");
		columnTitles.Add("PO price");
		columnTitles.Add("PO net quantity");
		columnTitles.Add("PO ingoing quantity");
		columnTitles.Add("PO allocated quantity");
		columnTitles.Add("PO template");
		columnTitles.Add("PO internal reference");
		columnTitles.Add("PO number");
		columnTitles.Add("PO price list");
		columnTitles.Add("PO batch weight");
		columnTitles.Add("PO number of batches");
		columnTitles.Add("PO sequence");
	}
}
