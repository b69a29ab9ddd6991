/*
 * Builds report data for production orders: for each requested ID it chooses where the order and
 * its side-loaded data come from, fills missing parameter visual values, and attaches computed
 * report data to each order the user may read. Orders not in the shared state are bulk loaded in
 * one call before the per-ID loop. The main order can reuse the caller's side-loaded data, and an
 * ID of null or zero becomes a placeholder order with Id -1. GetReportSource then wraps the
 * readable orders with remark, user and report-parameter sources into the list of ReportDataDto
 * returned.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Procision;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Report.ProductionOrder;
using Bestmix.Domain.Enums;
using Bestmix.Domain.FunctionArguments.NutrientSelectionTables;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Bestmix.Domain.ApiFunctions;

namespace Bestmix.Business.Helpers.Reports;

/// <summary>
/// Report-data helper for production orders; it keeps no state between calls except the injected
/// services.
/// </summary>
public sealed class GetReportProductionOrderDataHelper : IGetReportEntityDataHelper
{
    /// <summary>
    /// Supplies the list-object cache, security checks, API function calls and the context used
    /// below.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices;

    public GetReportProductionOrderDataHelper(IBestmixSharedBusinessServices businessServices)
    {
        _businessServices = businessServices;
    }

    /// <summary>
    /// Acts only when currentEntity is a ProductionOrder and ignores entity and formulaReportData.
    /// It always returns null: the result is written onto the order's ReportData instead.
    /// </summary>
    async Task<Parametrics?> IGetReportEntityDataHelper.GetReportEntityData(
        GetReportDataArg getReportDataArg,
        IDomainObject? currentEntity,
        IDomainObject? entity,
        FormulaGetReportDataResult formulaReportData)
    {
        if (currentEntity is ProductionOrder productionOrder)
        {
            await GetReportProductionOrderData(getReportDataArg, productionOrder);
        }

        return null;
    }

    public async Task<List<ReportDataDto>> GetProductionOrderReportData(
        GetProductionOrderReportDataArg getReportDataArgForMainEntity,
        ProductionOrder productionOrder,
        IProcisionSharedState? sharedState)
    {
        // Runs before any entity is handled, even when EntityIds is empty.
        await _businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>();

        List<IDomainObject> reportEntities = new();

        // With null or empty EntityIds no entities are added, and only the non-entity sources from
        // GetReportSource are returned.
        if (getReportDataArgForMainEntity.EntityIds?.Count > 0)
        {
            // if sharedState is not null, check if the production order is in the cache
            List<int> productionOrderIdsToLoad = getReportDataArgForMainEntity
                .EntityIds
                .Where(x => x.HasValue)
                .Select(x => x.Value)
                .Where(x => x != 0) // skip "new" entities. Those are handled separately below
                .Where(x => sharedState?.ProductionOrdersById?.ContainsKey(x) != true)
                .Where(x => productionOrder == null || x != productionOrder.Id || getReportDataArgForMainEntity.SideLoadedData?.ProductionOrderId != productionOrder.Id)
                .ToList();

            // Example: IDs [null, 0, 5, 7] with 7 in the shared state and main order 5 whose
            // side-loaded ProductionOrderId is 5 leaves nothing to load, so the API is not called
            // and the dictionary is empty.
            Dictionary<int, ProductionOrderReportData> reportDataByProductionOrderId = productionOrderIdsToLoad.Count switch
            {
                0 => new Dictionary<int, ProductionOrderReportData>(),
                _ => await ProductionOrderReportDataHelper.GetProductionOrderReportDataById(
                    _businessServices,
                    productionOrderIdsToLoad),
            };

            // Walks the original list, so nulls, zeros and duplicates are each handled and output
            // order follows the request.
            foreach (int? entityId in getReportDataArgForMainEntity.EntityIds)
            {
                // Every branch assigns both variables or throws. Precedence is: placeholder, then
                // the main order (own side-loaded data or bulk loaded), then the shared-state
                // cache, then the bulk-loaded dictionary.
                ProductionOrder productionOrderEntity;
                GetProductionOrderReportDataArg getProductionOrderReportDataArg;

                if (!entityId.HasValue || entityId == 0)
                {
                    // Create report for a new production order
                    productionOrderEntity = new()
                    {
                        Id = -1,
                    };

                    // A null argument is acceptable here because GetReportProductionOrderData
                    // returns on Id -1 before it reads the argument.
                    getProductionOrderReportDataArg = null;
                }
                else if (entityId == productionOrder?.Id
                         && (getReportDataArgForMainEntity.SideLoadedData?.EntityId == productionOrder.Id
                             || reportDataByProductionOrderId.ContainsKey(productionOrder.Id)))
                {
                    // Report for a production order without cached data, pass in parameters directly
                    productionOrderEntity = productionOrder;

                    // When the side-loaded data does not belong to the main order, this relies on
                    // the main order having been bulk loaded above. If it is missing from the
                    // dictionary, the shared-state branch below handles it instead.
                    getProductionOrderReportDataArg = getReportDataArgForMainEntity.SideLoadedData?.EntityId == productionOrder.Id
                        ? getReportDataArgForMainEntity
                        : CreateGetReportDataArgCopyWithSideLoadedData(getReportDataArgForMainEntity, reportDataByProductionOrderId[productionOrder.Id].SideLoadedData);
                }
                else if (sharedState?.ProductionOrdersById?.TryGetValue(entityId.Value, out productionOrderEntity) == true)
                {
                    // Use production order from cache to avoid loading side-loaded data individually from API.
                    // This is needed for event log report showing production orders for a followup
                    ProductionOrderReportSideLoadedData sideLoadedData = getReportDataArgForMainEntity.Project switch
                    {
                        null => await ProductionOrderReportDataHelper.GetReportSideLoadedDataWithoutProject(
                            _businessServices,
                            productionOrderEntity,
                            sharedState),

                        _ => await ProductionOrderReportDataHelper.GetReportSideLoadedData(
                            _businessServices,
                            productionOrderEntity,
                            sharedState,
                            getReportDataArgForMainEntity.Project),
                    };

                    // The side-loaded data is computed from the shared state, using the
                    // project-specific helper only when the argument carries a Project.
                    getProductionOrderReportDataArg = CreateGetReportDataArgCopyWithSideLoadedData(
                        getReportDataArgForMainEntity,
                        sideLoadedData);
                }
                else if (reportDataByProductionOrderId.TryGetValue(entityId.Value, out ProductionOrderReportData? productionOrderData))
                {
                    // existing production order with side loaded data from cache
                    (productionOrderEntity, ProductionOrderReportSideLoadedData? sideLoadedData) = productionOrderData;
                    // Both the order and its side-loaded data come from the single bulk load
                    // above.
                    getProductionOrderReportDataArg = CreateGetReportDataArgCopyWithSideLoadedData(getReportDataArgForMainEntity, sideLoadedData);
                }
                else
                {
                    // Reached when an ID is not the main order, is not in the shared state and was
                    // not returned by the bulk load.
                    throw new NorrorelException(NorrorelExceptionCode.SharedFunction, $"Cannot get Production Order with ID: {entityId}");
                }

                // Runs before the permission check, so visual values are filled even on orders
                // that are later left out.
                await SetParametersVisualValues(productionOrderEntity);
                // Only readable orders receive report data and enter the list.
                await AddReportEntityIfPermitted(reportEntities, productionOrderEntity, getProductionOrderReportDataArg);
            }
        }

        // The main order is passed along so GetReportSource can avoid adding it twice.
        return await GetReportSource(productionOrder, getReportDataArgForMainEntity, reportEntities);
    }

    /// <summary>
    /// Mutates the order's parameter values in place, filling only those whose VisualValue is null.
    /// </summary>
    private async Task SetParametersVisualValues(ProductionOrder currentEntity)
    {
        ParameterValueHelper? parameterValueHelper = null;
        foreach (ParameterValue parameterValue in currentEntity.ParameterValues
                     .Where(x => x.VisualValue == null))
        {
            // The helper is created lazily, so the factory is never called when no value is
            // missing.
            parameterValueHelper ??= await ParameterValueHelperFactory.Create(_businessServices);
            parameterValueHelper.CalculateAndSetVisualValues(parameterValue);
        }
    }

    /// <summary>
    /// Builds a new argument rather than changing the shared one, so side-loaded data set for one
    /// order does not carry over to the next loop iteration. Project is copied as well.
    /// </summary>
    private static GetProductionOrderReportDataArg CreateGetReportDataArgCopyWithSideLoadedData(
        GetProductionOrderReportDataArg getReportDataArgForMainEntity,
        ProductionOrderReportSideLoadedData sideLoadedData)
        => new(
            getReportDataArgForMainEntity.DomainTypeName,
            getReportDataArgForMainEntity.EntityIds,
            getReportDataArgForMainEntity.IsOverviewReport,
            getReportDataArgForMainEntity.UserId,
            getReportDataArgForMainEntity.Settings,
            getReportDataArgForMainEntity.ReportDefinitionIds,
            getReportDataArgForMainEntity.ReportWorkingCopyId,
            getReportDataArgForMainEntity.ExcludedDataSourceCategories)
        {
            SideLoadedData = sideLoadedData,
            Project = getReportDataArgForMainEntity.Project,
        };

    private async Task AddReportEntityIfPermitted(
        List<IDomainObject> reportEntities,
        ProductionOrder reportEntity,
        GetProductionOrderReportDataArg getReportDataArg)
    {
        // Denied orders skip GetReportProductionOrderData entirely, so their nutrient lookups are
        // never made.
        if (await _businessServices.SecurityManager.HasEntityPermission(reportEntity, EntityPermission.Read))
        {
            await GetReportProductionOrderData(getReportDataArg, reportEntity);
            reportEntities.Add(reportEntity);
        }
    }

    private async Task<List<ReportDataDto>> GetReportSource(
        ProductionOrder entity,
        GetProductionOrderReportDataArg getReportDataArg,
        List<IDomainObject> reportEntities)
    {
        List<ReportDataDto> reportDataList = new();

        NorrorelDomainType domainType = NorrorelDomainType.GetByName(getReportDataArg.DomainTypeName);
        // An overview report gets one source holding all entities, named by the domain type's
        // plural token default value.
        if (getReportDataArg.IsOverviewReport)
        {
            // A non-overview report instead gets a single-entity source for the first entity (null
            // when none are permitted). That source is skipped when the main order is already
            // first: main Id 5 with first entity 5 adds nothing, while first entity 7 or no main
            // order adds it.
            reportDataList.Add(new ReportDataDto(domainType.TranslateTokenPlural.TokenDefaultValue, domainType, reportEntities));
        }
        else if (entity == null || entity.Id != reportEntities.FirstOrDefault()?.Id)
        {
            // Avoid creating duplicate "data source" for the main order, since its already added as an entity above
            reportDataList.Add(new ReportDataDto(getReportDataArg.DomainTypeName, domainType.DomainObjectType, reportEntities.FirstOrDefault()));
        }

        // Fetches one user by ID and takes element [0], which assumes the call returns at least
        // one user.
        User user = (await _businessServices.ExecuteFunction(
            ApiFunction.GetUsers,
            new User(),
            new FunctionArgument().WithIntList(new List<int> { getReportDataArg.UserId }))).Result.Json.FromJson<List<User>>()[0];

        // The type is always given as string, whether or not Remark is null.
        reportDataList.Add(new ReportDataDto("Remark", typeof(string), getReportDataArg.Settings.Remark));
        reportDataList.Add(new ReportDataDto("User info", user.GetType(), user));

        // A null ReportParameters is replaced by an empty collection, so this source always exists
        // with a concrete type.
        ParameterValueCollection reportParameters = getReportDataArg.Settings.ReportParameters ?? new ParameterValueCollection();
        reportDataList.Add(new ReportDataDto("Report parameters", reportParameters.GetType(), reportParameters));

        return reportDataList;
    }

    /// <summary>
    /// Called both from the interface method and, per permitted order, from
    /// AddReportEntityIfPermitted.
    /// </summary>
    public async Task GetReportProductionOrderData(GetReportDataArg getReportDataArg, ProductionOrder productionOrder)
    {
        // This check comes before the argument type check, so placeholders work with a null
        // argument.
        if (productionOrder.Id == -1)
        {
            // new production order
            productionOrder.ReportData = new();
            return;
        }

        // A null argument also fails this pattern and produces the exception with an empty type
        // name.
        if (getReportDataArg is not GetProductionOrderReportDataArg arg)
        {
            throw new NorrorelException(NorrorelExceptionCode.DomainException, $"Expected argument of type {nameof(GetProductionOrderReportDataArg)}, but got {getReportDataArg?.GetType()}.");
        }

        ProductionOrderReportSideLoadedData? sideLoadedData = arg.SideLoadedData;

        WorkingDataSet workingDataSet = new(_businessServices.Context);

        // Falls back to 0 when the working data set has no unit system.
        int unitSystemId = workingDataSet.UnitSystemId ?? 0;

        // The product's animal type is read only when the settings give none.
        GetNutrientSelectionArg getNutrientSelectionArg = new(
            arg.Settings.NutrientSelectionTableForProductionOrderId,
            arg.Settings.AnimalTypeId ?? productionOrder.Product.AnimalTypeId);
        // A null deserialization result becomes an empty list, so the report data never receives
        // null ID lists.
        List<int> filteredNutrientIds = (await _businessServices.ExecuteFunction(
            ApiFunction.NutrientSelectionTableGetNutrientSelection,
            new NutrientSelectionTable(),
            new FunctionArgument().WithJsonObject(getNutrientSelectionArg))).Result.Json.FromJson<List<int>>() ?? new();
        List<int> typicalPerformanceNutrientIds = (await _businessServices.ExecuteFunction(
            ApiFunction.ReportDefinitionGetNutrientPropertyLabelNutrientIds,
            new ReportDefinition(),
            new FunctionArgument().WithIntList(arg.ReportDefinitionIds))).Result.Json.FromJson<List<int>>() ?? new();

        // Combines the order, its side-loaded data, the settings and both nutrient ID lists into
        // the data the report renders.
        productionOrder.ReportData = new ReportProductionOrderData(
            productionOrder,
            sideLoadedData,
            arg.Settings,
            unitSystemId,
            filteredNutrientIds,
            typicalPerformanceNutrientIds);

        // Set only for real orders, because the placeholder path returns earlier.
        productionOrder.ReportCustomerId = getReportDataArg.Settings.ReportCustomerId;
    }
}
