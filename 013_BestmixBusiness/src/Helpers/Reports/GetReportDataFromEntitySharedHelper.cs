/*
 * Builds the labeled data lists that reports are rendered from, for formula-type domain objects
 * and for the livestock feeding report. Both public entry points read a GetReportDataArg from the
 * argument JSON, resolve the domain type, and load the requested entities, reusing the passed-in
 * entity when its id and type match. Only entities the security manager lets the caller read are
 * kept, and they are collected into a shared reportEntities list. Later steps read that list to
 * attach parametrics, an optional material analysis, library pictures, remark, user and report
 * parameters, so entity loading must run first. GetReportDataFromEntity returns one flat list for
 * all entities, while GetReportDataFromEntityV2 returns one container per readable entity.
 */
#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.Notifications.Interfaces;
using Norrorel.Framework.SharedFunctions;
using Norrorel.Framework.Tracking;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Parametrics;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.FunctionArguments;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Report;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.SharedFunctions;
using CloneExtensions;
using Newtonsoft.Json;
using SharedFunction = Bestmix.Domain.SharedFunctions.SharedFunction;

namespace Bestmix.Business.Helpers.Reports;

/// <summary>
/// Stateless apart from the injected services, so each call builds its own helpers and result
/// lists.
/// </summary>
public class GetReportDataFromEntitySharedHelper(IBestmixSharedBusinessServices businessServices)
{
    /// <summary>
    /// Shared services used for API and shared-function calls, the list object cache, and
    /// read-permission checks.
    /// </summary>
    private readonly IBestmixSharedBusinessServices _businessServices = businessServices;

    /// <summary>
    /// Returns one ReportDataContainer per readable entity, each holding its own ReportDataDto list
    /// built by FillReportSourceV2. The user is resolved once before the loop, so every container
    /// gets the same user. Parametrics is the value computed for the last readable entity.
    /// </summary>
    public async Task<List<ReportDataContainer>> GetReportDataFromEntityV2(IDomainObject entity, FunctionArgument args, FormulaGetReportDataResult? formulaReportData = null, User? user = null, List<int>? usedLibraryIds = null)
    {
        GetReportDataArg getReportDataArg = args.Json.FromJson<GetReportDataArg>();
        ConfigurationSettings settings = getReportDataArg.Settings;
        NorrorelDomainType type = NorrorelDomainType.GetByName(getReportDataArg.DomainTypeName);

        // An unknown domain type name yields an empty result before any entity is loaded or any
        // service is called.
        if (type == null)
        {
            return new List<ReportDataContainer>();
        }

        var reportData = new List<ReportDataContainer>();

        List<ReportDataDto> source = new List<ReportDataDto>();

        // Defaults to an empty set so the excluded-categories entry never carries null.
        HashSet<string> excludeCategories = getReportDataArg.ExcludedDataSourceCategories ?? new();

        source.Add(ReportDataDto.CreateExcludedDataSourceCategoriesDto(excludeCategories));
        await _businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>();

        List<IDomainObject> reportEntities = new List<IDomainObject>();

        // Must run before the next two calls, because it fills reportEntities and those calls read
        // it.
        Parametrics? parametrics = await GetReportEntityDataV2(entity, getReportDataArg, type, reportEntities, formulaReportData);
        ReportMaterialAnalysis? materialAnalysis = await GetReportMaterialAnalysis(getReportDataArg, reportEntities);
        await FillLibraryPictures(reportEntities, usedLibraryIds);
        // Fill the User info when it's not passed in the method.
        if (user == null)
        {
            // Asks for exactly one user id; Single throws if the response holds zero users or more
            // than one.
            FunctionResponse companyInfoResponse = await _businessServices.ExecuteFunction(ApiFunction.GetUsers, new User(), new FunctionArgument().WithIntList(new List<int>() { getReportDataArg.UserId }));
            List<User> usersCompanyInfo = companyInfoResponse.Result.Json.FromJson<List<User>>();
            user = usersCompanyInfo.Single();
        }

        // Entities that failed the read check were never added, so they get no container.
        foreach (IDomainObject reportEntity in reportEntities)
        {
            var xmlData = FillReportSourceV2(entity, getReportDataArg, settings, type, reportEntity, parametrics, materialAnalysis, user);
            reportData.Add(new ReportDataContainer() { ReportDataList = xmlData });
        }

        return reportData;
    }

    /// <summary>
    /// Flat variant: every entry for every readable entity goes into one list that starts with the
    /// excluded-categories entry. The livestock feeding subtype takes a separate path and loads no
    /// entities.
    /// </summary>
    public async Task<List<ReportDataDto>> GetReportDataFromEntity(IDomainObject entity, FunctionArgument args, FormulaGetReportDataResult? formulaReportData = null, User? user = null, List<int>? usedLibraryIds = null)
    {
        GetReportDataArg getReportDataArg = args.Json.FromJson<GetReportDataArg>();
        ConfigurationSettings settings = getReportDataArg.Settings;
        NorrorelDomainType type = NorrorelDomainType.GetByName(getReportDataArg.DomainTypeName);

        if (type == null)
        {
            return new List<ReportDataDto>();
        }

        List<ReportDataDto> source = new List<ReportDataDto>();

        HashSet<string> excludeCategories = getReportDataArg.ExcludedDataSourceCategories ?? new();

        source.Add(ReportDataDto.CreateExcludedDataSourceCategoriesDto(excludeCategories));
        await _businessServices.ListObjectCache.CacheListObjects<ListUnitSystem>();
        // This subtype reads a different argument type from the same JSON and fills the source
        // without any report entities.
        if (getReportDataArg.SubTypeName == BestmixReportDefinitionType.RationLivestockFeedingReport.Name)
        {
            await FillRationLivestockFeedingReportSource(args, source);
        }
        else
        {
            List<IDomainObject> reportEntities = new List<IDomainObject>();

            Parametrics? parametrics = await GetReportEntityData(entity, getReportDataArg, type, reportEntities, formulaReportData);
            ReportMaterialAnalysis? materialAnalysis = await GetReportMaterialAnalysis(getReportDataArg, reportEntities);
            await FillLibraryPictures(reportEntities, usedLibraryIds);
            // Receives the same source list, so its entries follow the excluded-categories entry.
            await FillReportSource(entity, getReportDataArg, settings, type, source, reportEntities, parametrics, materialAnalysis, user);
        }

        return source;
    }

    /// <summary>
    /// Attaches Picture objects to library values, and to their list values, whose library id is in
    /// usedLibraryIds. Nothing happens when usedLibraryIds is null or empty. All needed pictures
    /// are fetched in one call. For example, two values with picture 7 and a list value with
    /// picture 9 give the ids [7, 9] and a single request.
    /// </summary>
    private async Task FillLibraryPictures(List<IDomainObject>? reportEntities, List<int>? usedLibraryIds)
    {
        if (usedLibraryIds.IsNotNullOrEmpty())
        {
            // Each report entity is treated as IHasLibraryValues. A value qualifies when it has
            // its own picture id or any list value has one.
            List<LibraryValue> librariesToUpdate = reportEntities.Cast<IHasLibraryValues>().SelectMany(x => x.LibraryValues)
                .Where(x => usedLibraryIds.Contains(x.LibraryId) && (x.PictureId.HasValue || x.ListValues.Any(y => y.PictureId.HasValue)))
                .ToList();

            var pictureIds = librariesToUpdate.Select(x => x.PictureId)
                .Concat(librariesToUpdate.SelectMany(x => x.ListValues).Select(y => y.PictureId))
                .Where(id => id.HasValue)
                .Select(id => id.Value)
                .Distinct()
                .ToList();

            // Skips the API call when no qualifying value actually references a picture.
            if (pictureIds.Count == 0)
            {
                return;
            }

            FunctionResponse? libraryPictures = await _businessServices.ExecuteFunction(ApiFunction.FormulasGetLibraryPictures, new Recipe(), new FunctionArgument().WithIntList(pictureIds));
            Dictionary<int, Picture> libraryPicturesResult = libraryPictures.Result.Json.FromJson<Dictionary<int, Picture>>();

            foreach (LibraryValue libraryValue in librariesToUpdate)
            {
                if (libraryValue.PictureId != null)
                {
                    // Ids missing from the response leave the existing Picture unchanged.
                    if (libraryPicturesResult.TryGetValue(libraryValue.PictureId.Value, out Picture picture))
                    {
                        libraryValue.Picture = picture;
                    }
                }

                foreach (LibraryListValue libraryListValue in libraryValue.ListValues)
                {
                    if (libraryListValue.PictureId != null)
                    {
                        if (libraryPicturesResult.TryGetValue(libraryListValue.PictureId.Value, out Picture picture))
                        {
                            libraryListValue.Picture = picture;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Maps the five formula and project domain types to a new GetReportFormulaDataHelper. Any
    /// other type throws NotImplementedException.
    /// </summary>
    private IGetReportEntityDataHelper GetReportEntityDataHelper(NorrorelDomainType type)
    {
        IGetReportEntityDataHelper? currentGetReportEntityDataHelper = null;
        if (type == BestmixDomainType.Recipe || type == BestmixDomainType.Ration || type == BestmixDomainType.Product || type == BestmixDomainType.RecipeProject || type == BestmixDomainType.RationProject)
        {
            currentGetReportEntityDataHelper = new GetReportFormulaDataHelper(_businessServices);
        }

        if (currentGetReportEntityDataHelper == null)
        {
            throw new NotImplementedException($"{type.DisplayValue} is not yet implemented!");
        }

        return currentGetReportEntityDataHelper;
    }

    /// <summary>
    /// Loads all requested entities in one pass. When the FetchAllReportDataAtOnce app setting is
    /// true, it also fetches report data for every formula with one FormulasGetReportData call and
    /// hands each formula its slice. Timings are logged through the stopwatch, which is disposed
    /// when the method returns.
    /// </summary>
    private async Task<Parametrics?> GetReportEntityDataV2(
        IDomainObject entity,
        GetReportDataArg getReportDataArg,
        NorrorelDomainType type,
        List<IDomainObject> reportEntities,
        FormulaGetReportDataResult? formulaReportData)
    {
        string sFetchAllReportDataAtOnce = ConfigurationAppSettings.Get("FetchAllReportDataAtOnce");
        // A missing setting means false. A value Convert.ToBoolean cannot parse throws
        // FormatException.
        bool fetchAllReportDataAtOnce = sFetchAllReportDataAtOnce != null && Convert.ToBoolean(sFetchAllReportDataAtOnce);

        using StopWatchTimer sw = new StopWatchTimer($"GetReportEntityDataV2Batch: {fetchAllReportDataAtOnce.ToString()} : Count: {getReportDataArg.EntityIds.Count}", NorrorelTrackCategory.RecipeActions);
        Parametrics? parametrics = null;

        IGetReportEntityDataHelper getReportEntityDataHelper = GetReportEntityDataHelper(type);

        // Haal alle entiteiten in één batch op
        List<IDomainObject> domainEntities = await GetReportEntityV2(entity, type, getReportDataArg.EntityIds);

        // Only Formula-derived entities take part in the batch fetch.
        var formulas = domainEntities.OfType<Formula>().ToList();

        FormulasGetReportDataResult? batchResult = null;

        // Optioneel: haal alle reportdata voor alle formules in één batch op.
        if (formulas.IsNotNullOrEmpty() && fetchAllReportDataAtOnce)
        {
            var customerIds = formulas.Select(x => x.CustomerId).Distinct().ToList();
            var siteIds = formulas.Select(x => x.SiteId).Distinct().ToList();
            var ingredientIds = formulas.SelectMany(x => x.Composition.Where(c => c.IsIngredient).Select(c => c.Id)).Distinct().ToList();
            var recipeIds = domainEntities.OfType<Recipe>().Select(x => x.Id).ToList();
            // An animal type set in the settings overrides those of the formulas. Otherwise the
            // distinct values are used, e.g. formulas with types 3, 3 and 5 give [3, 5].
            List<int> animalTypeIds = getReportDataArg.Settings.AnimalTypeId == null ? formulas.Select(x => x.AnimalTypeId).Distinct().ToList() : new List<int>() { (int)getReportDataArg.Settings.AnimalTypeId };
            FormulasGetReportDataArg fg = new FormulasGetReportDataArg(
                getReportDataArg.ReportDefinitionIds.ToList(),
                getReportDataArg.ExcludedDataSourceCategories,
                customerIds,
                siteIds,
                ingredientIds,
                recipeIds,
                formulas.Select(x => x.Id).ToList(),
                getReportDataArg.Settings.NutrientSelectionTableForFormulaId,
                getReportDataArg.Settings.NutrientSelectionTableForIngredientId,
                animalTypeIds,
                getReportDataArg.Settings.AllergenSelectionTableForRecipeId,
                getReportDataArg.Settings.AllergenSelectionTableId,
                getReportDataArg.Settings.MaterialClaimSelectionTableId
            );

            // A single request covers all customers, sites, ingredients, formulas and selection
            // tables collected above.
            var resp =
                await _businessServices.ExecuteFunction(ApiFunction.FormulasGetReportData, new Recipe(), fg);
            batchResult = resp.Result.Json.FromJson<FormulasGetReportDataResult>();

            sw.IntermediateResult("GetReportEntityDataV2Batch: AfterBatchFetch");
        }

        // Verwerk per child apart; bij batching via batchResult
        int i = 1;
        foreach (var domainEntity in domainEntities)
        {
            // Unreadable entities are skipped: they get no report data, are not added to
            // reportEntities, and do not advance the progress counter i.
            if (await _businessServices.SecurityManager.HasEntityPermission(
                    domainEntity, EntityPermission.Read))
            {
                FormulaGetReportDataResult? bulkResult = null;
                if (batchResult != null && domainEntity is Formula formula && fetchAllReportDataAtOnce)
                {
                    // Picks this formula's slice by formula id, customer, site, and the effective
                    // animal type, using the same override rule as the batch request.
                    bulkResult = batchResult.GetFormulaGetReportDataResult(
                        formula.Id,
                        formula.CustomerId,
                        formula.SiteId,
                        getReportDataArg.Settings.AnimalTypeId ?? formula.AnimalTypeId
                    );
                }

                // Report data passed in by the caller wins over the batch slice. parametrics is
                // overwritten on each pass, so the returned value belongs to the last readable
                // entity.
                parametrics = await getReportEntityDataHelper.GetReportEntityData(
                    getReportDataArg,
                    domainEntity,
                    entity,
                    formulaReportData ?? bulkResult);
                sw.IntermediateResult($"GetReportEntityDataV2Batch {fetchAllReportDataAtOnce.ToString()}: AfterGetReportEntityData: ({i}/{domainEntities.Count}) {sw.ElapsedMilliseconds} ms");
                i++;
                // Appended in load order, which later fixes the order of report entries and
                // containers.
                reportEntities.Add(domainEntity);
            }
        }

        sw.IntermediateResult($"GetReportEntityDataV2Batch DONE: {fetchAllReportDataAtOnce}");
        return parametrics;
    }

    /// <summary>
    /// Returns the passed entity first when the requested ids include its id and its type matches,
    /// then the remaining ids loaded in one batch. Example: ids [4, null, 9] with a Recipe entity
    /// of id 4 reuses the entity and fetches only [9].
    /// </summary>
    private async Task<List<IDomainObject>> GetReportEntityV2(IDomainObject entity, NorrorelDomainType type, List<int?> entityIds)
    {
        List<int> nonNullEntityIds = ConvertNullableIntListToIntList(entityIds);

        List<IDomainObject> currentEntities = new List<IDomainObject>();
        if (entityIds.Any(x => x == entity?.Id) && NorrorelDomainType.GetByType(entity.GetType()) == type)
        {
            currentEntities.Add(entity);
            // List.Remove drops only the first occurrence of the id.
            nonNullEntityIds.Remove(entity.Id);
        }

        // When every id was satisfied by the passed entity, nothing is fetched and unsupported
        // types do not throw.
        if (nonNullEntityIds.IsNullOrEmpty())
        {
            return currentEntities;
        }

        switch (type.Name)
        {
            case nameof(Recipe):
            case nameof(Ration):
            case nameof(Product):
                currentEntities.AddRange(await GetFormulaV2(type, nonNullEntityIds));
                break;
            default:
                throw new NotImplementedException($"{type.DisplayValue} is not yet implemented!");
        }

        return currentEntities;
    }

    /// <summary>
    /// Loads formulas of one type in one helper call, then initializes each formula and hydrates
    /// its sensitivity information. The result follows the order of entityIds. Products are
    /// initialized with price calculation avoided. Any requested id that did not load makes the
    /// final lookup throw KeyNotFoundException.
    /// </summary>
    public async Task<List<IDomainObject>> GetFormulaV2(NorrorelDomainType type, List<int> entityIds)
    {
        var formulas = new List<IDomainObject>();
        var formulaArg = new FormulaGetFormulasArg(type.Name, entityIds, true, true);

        FormulaGetFormulasHelper formulaGetFormulasHelper = new FormulaGetFormulasHelper(_businessServices);
        bool avoidPriceCalculation = false;
        if (type == BestmixDomainType.Recipe)
        {
            formulas.AddRange(await formulaGetFormulasHelper.GetFormulas<Recipe>(formulaArg));
        }
        else if (type == BestmixDomainType.Ration)
        {
            formulas.AddRange(await formulaGetFormulasHelper.GetFormulas<Ration>(formulaArg));
        }
        else if (type == BestmixDomainType.Product)
        {
            avoidPriceCalculation = true;
            formulas.AddRange(await formulaGetFormulasHelper.GetFormulas<Product>(formulaArg));
        }

        FormulaHydrateSensitivityInformationHelper hydrateSensitivityInformationHelper = new FormulaHydrateSensitivityInformationHelper(_businessServices);
        // A concurrent bag is needed because the lambdas below add to it in parallel.
        var concurrentResult = new ConcurrentBag<IDomainObject>();
        // Chunks of 1000 cap how many formulas are initialized at once; each chunk finishes before
        // the next starts. For example, 2500 formulas run as 1000, 1000 and 500.
        foreach (var chunk in formulas.OfType<Formula>().Chunk(1000))
        {
            await Task.WhenAll(chunk.Select(async localFormula =>
            {
                await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaInitialize, localFormula, new FunctionArgument().WithJsonObject(new FormulaInitializeArg(true, false, null, false, avoidPriceCalculation: avoidPriceCalculation)));
                await hydrateSensitivityInformationHelper.HydrateSensitivityInformation(localFormula);
                concurrentResult.Add(localFormula);
            }));
        }

        // Duplicate ids among the loaded formulas would make ToDictionary throw ArgumentException.
        Dictionary<int, IDomainObject> formulaDict = concurrentResult.ToDictionary(f => f.Id, f => f);

        // Restores the requested order, which parallel completion does not preserve.
        return entityIds.Select(id => formulaDict[id]).ToList();
    }


    /// <summary>
    /// Per-id variant: each id is loaded separately through GetReportEntity, and a null EntityIds
    /// list is treated as empty. Like the V2 path, it returns the parametrics of the last readable
    /// entity and adds readable entities in request order.
    /// </summary>
    private async Task<Parametrics?> GetReportEntityData(
        IDomainObject entity,
        GetReportDataArg getReportDataArg,
        NorrorelDomainType type,
        List<IDomainObject> reportEntities,
        FormulaGetReportDataResult? formulaReportData)
    {
        Parametrics? parametrics = null;

        IGetReportEntityDataHelper getReportEntityDataHelper = GetReportEntityDataHelper(type);

        foreach (int? entityId in getReportDataArg.EntityIds ?? new List<int?>())
        {
            IDomainObject currentEntity = await GetReportEntity(entity, type, entityId);
            if (await _businessServices.SecurityManager.HasEntityPermission(currentEntity, EntityPermission.Read))
            {
                parametrics = await getReportEntityDataHelper.GetReportEntityData(getReportDataArg, currentEntity, entity, formulaReportData);
                reportEntities.Add(currentEntity);
            }
        }

        return parametrics;
    }

    /// <summary>
    /// Resolves one report entity. Products are taken from the passed recipe when it has any.
    /// Otherwise the passed entity is reused when id and type match, a non-zero id is loaded, and a
    /// null or zero id yields a new blank instance of the domain object type.
    /// </summary>
    private async Task<IDomainObject> GetReportEntity(IDomainObject entity, NorrorelDomainType type, int? entityId)
    {
        IDomainObject? currentEntity = null;
        if (type == BestmixDomainType.Product)
        {
            if (entity is RecipeBase recipe && !recipe.Products.IsNullOrEmpty())
            {
                // Looks in Products first, then IncludedSubProducts. First throws when neither
                // holds the id.
                Product product = recipe.Products.FirstOrDefault(p => p.Id == entityId) ?? recipe.IncludedSubProducts.First(p => p.Id == entityId);
                var clone = CloneFactory.GetClone<Product>(product);
                // Setting report parameter values on the clone leaves the recipe's own product
                // with its formula parameter values.
                clone.FormulaParameterValues = product.ReportParameterValues;
                currentEntity = clone;
                return currentEntity;
            }
        }
        if (entity != null && entity.Id == entityId && NorrorelDomainType.GetByType(entity.GetType()) == type)
        {
            currentEntity = entity;
        }
        else if (entityId != null && entityId != 0)
        {
            currentEntity = type.Name switch
            {
                nameof(Recipe) or nameof(Ration) or nameof(Product) => await GetFormula(type, (int)entityId),
                _ => throw new NotImplementedException($"{type.DisplayValue} is not yet implemented!")
            };
        }
        else
        {
            // Uses the parameterless constructor of the type's domain object class.
            currentEntity = Activator.CreateInstance(type.DomainObjectType) as IDomainObject;
        }

        return currentEntity;
    }

    /// <summary>
    /// Loads one formula by id. Single throws unless exactly one is returned. It is then
    /// initialized with default price calculation and has its sensitivity information hydrated,
    /// matching what GetFormulaV2 does per formula.
    /// </summary>
    public async Task<IDomainObject?> GetFormula(NorrorelDomainType type, int entityId)
    {
        IDomainObject? formula = null;

        var formulaArg = new FormulaGetFormulasArg(type.Name, new List<int>() { entityId }, true, true);

        FormulaGetFormulasHelper formulaGetFormulasHelper = new FormulaGetFormulasHelper(_businessServices);
        if (type == BestmixDomainType.Recipe)
        {
            List<Recipe>? recipes = await formulaGetFormulasHelper.GetFormulas<Recipe>(formulaArg);
            formula = recipes.Single();
        }
        else if (type == BestmixDomainType.Ration)
        {
            List<Ration>? rations = await formulaGetFormulasHelper.GetFormulas<Ration>(formulaArg);
            formula = rations.Single();
        }
        else if (type == BestmixDomainType.Product)
        {
            List<Product>? products = await formulaGetFormulasHelper.GetFormulas<Product>(formulaArg);
            formula = products.Single();
        }

        await _businessServices.ExecuteSharedFunction(SharedFunction.FormulaInitialize, formula, new FunctionArgument().WithJsonObject(new FormulaInitializeArg(true, false, null, false)));
        FormulaHydrateSensitivityInformationHelper hydrateSensitivityInformationHelper = new FormulaHydrateSensitivityInformationHelper(_businessServices);
        await hydrateSensitivityInformationHelper.HydrateSensitivityInformation(formula as Formula);

        return formula;
    }


    /// <summary>
    /// Chooses formulas for the material analysis. For overview reports of recipes or rations it
    /// uses all report entities; for a ration project it uses the first entity's report rations.
    /// Otherwise, or when the set is empty, it returns null.
    /// </summary>
    private async Task<ReportMaterialAnalysis?> GetReportMaterialAnalysis(GetReportDataArg getReportDataArg, List<IDomainObject>? reportEntities)
    {
        GetReportFormulaDataHelper getReportFormulaDataHelper = new GetReportFormulaDataHelper(_businessServices);
        IEnumerable<Formula>? formulasForMaterialAnalysis = null;

        if (getReportDataArg.IsOverviewReport)
        {
            if (getReportDataArg.DomainTypeName == BestmixDomainType.Recipe.Name || getReportDataArg.DomainTypeName == BestmixDomainType.Ration.Name)
            {
                formulasForMaterialAnalysis = reportEntities.OfType<Formula>();
            }
        }

        if (getReportDataArg.DomainTypeName == BestmixDomainType.RationProject.Name)
        {
            // This assignment runs after the overview check, so for ration projects it replaces
            // any earlier choice.
            formulasForMaterialAnalysis = ((RationProject)reportEntities.FirstOrDefault()).ReportData.ReportRations;
        }

        if (formulasForMaterialAnalysis.IsNotNullOrEmpty())
        {
            // A configured animal type wins. Otherwise the formulas' shared animal type is used,
            // e.g. 2, 2, 2 gives 2 while 2 and 3 give null.
            int? animalTypeId = getReportDataArg.Settings.AnimalTypeId == null ? formulasForMaterialAnalysis.All(x => x.AnimalTypeId == formulasForMaterialAnalysis.First().AnimalTypeId) ? formulasForMaterialAnalysis.First().AnimalTypeId : null : getReportDataArg.Settings.AnimalTypeId;
            return await getReportFormulaDataHelper.GetMaterialAnalysis(formulasForMaterialAnalysis, getReportDataArg.Settings.AnalysisBaseName, getReportDataArg.Settings.NutrientSelectionTableForIngredientId, animalTypeId);
        }

        return null;
    }


    /// <summary>
    /// Appends entries in a fixed order: parametrics if present, entity data, material analysis if
    /// present, remark, user info, and report parameters. The user is looked up when not supplied.
    /// </summary>
    private async Task FillReportSource(IDomainObject entity, GetReportDataArg getReportDataArg, ConfigurationSettings settings, NorrorelDomainType type, List<ReportDataDto> source, List<IDomainObject> reportEntities, Parametrics? parametrics, ReportMaterialAnalysis? materialAnalysis, User? user = null)
    {
        if (parametrics != null)
        {
            source.Add(new ReportDataDto("Parametrics", typeof(Parametrics), parametrics));
        }

        NorrorelDomainType domainType = NorrorelDomainType.GetByName(getReportDataArg.DomainTypeName);

        if (getReportDataArg.IsOverviewReport)
        {
            // Overview reports list every readable entity under the type's plural display name.
            source.Add(new ReportDataDto(domainType.TranslateTokenPlural.TokenDefaultValue, domainType, reportEntities));
        }
        else
        {
            // The first report entity is added only when a passed entity exists and is not that
            // same entity by type and id. So a report on the passed entity itself adds no entity
            // entry here.
            if (entity != null && (NorrorelDomainType.GetByType(entity.GetType()) != type || entity.Id != reportEntities.FirstOrDefault()?.Id))
            {
                source.Add(new ReportDataDto(getReportDataArg.DomainTypeName, domainType.DomainObjectType, reportEntities.FirstOrDefault()));
            }
        }

        if (materialAnalysis != null)
        {
            source.Add(new ReportDataDto("Material analysis", typeof(ReportMaterialAnalysis), materialAnalysis));
        }

        // Fill the User info when it's not passed in the method.
        if (user == null)
        {
            FunctionResponse companyInfoResponse = await _businessServices.ExecuteFunction(ApiFunction.GetUsers, new User(), new FunctionArgument().WithIntList(new List<int>() { getReportDataArg.UserId }));
            List<User> usersCompanyInfo = companyInfoResponse.Result.Json.FromJson<List<User>>();
            user = usersCompanyInfo.Single();
        }

        source.Add(new ReportDataDto("Remark", typeof(String), settings.Remark));
        // user is non-null here because the lookup above either kept the supplied user or assigned
        // one.
        source.Add(new ReportDataDto("User info", user!.GetType(), user));

        // Missing report parameters become an empty collection, so the entry is always present.
        ParameterValueCollection reportParameters = settings.ReportParameters ?? new ParameterValueCollection();

        source.Add(new ReportDataDto("Report parameters", reportParameters.GetType(), reportParameters));
    }

    /// <summary>
    /// Builds the entry list for one report entity in the same order as FillReportSource, without
    /// any service calls. The caller must supply a non-null user.
    /// </summary>
    private List<ReportDataDto> FillReportSourceV2(IDomainObject entity, GetReportDataArg getReportDataArg, ConfigurationSettings settings, NorrorelDomainType type, IDomainObject? reportEntity, Parametrics? parametrics, ReportMaterialAnalysis? materialAnalysis, User? user = null)
    {
        var source = new List<ReportDataDto>();
        if (parametrics != null)
        {
            source.Add(new ReportDataDto("Parametrics", typeof(Parametrics), parametrics));
        }

        NorrorelDomainType domainType = NorrorelDomainType.GetByName(getReportDataArg.DomainTypeName);

        if (getReportDataArg.IsOverviewReport)
        {
            // Even a single entity is wrapped in a one-element list so overview templates get the
            // same collection shape.
            source.Add(new ReportDataDto(domainType.TranslateTokenPlural.TokenDefaultValue, domainType, new List<IDomainObject> { reportEntity }));
        }
        else
        {
            // Unlike FillReportSource, the entity is added whenever it exists, even when it is the
            // passed-in entity.
            if (reportEntity != null)
            {
                source.Add(new ReportDataDto(getReportDataArg.DomainTypeName, domainType.DomainObjectType, reportEntity));
            }
        }

        if (materialAnalysis != null)
        {
            source.Add(new ReportDataDto("Material analysis", typeof(ReportMaterialAnalysis), materialAnalysis));
        }

        source.Add(new ReportDataDto("Remark", typeof(String), settings.Remark));
        source.Add(new ReportDataDto("User info", user!.GetType(), user));

        ParameterValueCollection reportParameters = settings.ReportParameters ?? new ParameterValueCollection();

        source.Add(new ReportDataDto("Report parameters", reportParameters.GetType(), reportParameters));
        return source;
    }


    /// <summary>
    /// Deserializes the livestock feeding argument from the same JSON and loads ingredient overlay
    /// descriptions, keyed by id, for the side-loaded customer. It then lets the livestock helper
    /// append its entries to source.
    /// </summary>
    private async Task FillRationLivestockFeedingReportSource(FunctionArgument args, List<ReportDataDto> source)
    {
        GetReportLiveStockDataHelper getReportLiveStockDataHelper = new GetReportLiveStockDataHelper(_businessServices);
        GetLivestockFeedingReportDataArg getReportRationLiveStockDataArg = args.Json.FromJson<GetLivestockFeedingReportDataArg>();

        ReportLivestockFeedingSideLoadedData? reportLivestockFeedingSideLoadedData = getReportRationLiveStockDataArg.SideLoadedData;
        // When there is no side-loaded data, a null customer id is passed.
        FunctionResponse overlayDescriptionsResponse = await _businessServices.ExecuteFunction(ApiFunction.GetIngredientOverlayDescriptionsForCustomer, new Ingredient(), new FunctionArgument().WithInt(reportLivestockFeedingSideLoadedData?.CustomerId));
        Dictionary<int, string> overlayDescriptions = overlayDescriptionsResponse.Result.Json.FromJson<Dictionary<int, string>>();
        await getReportLiveStockDataHelper.FillRationLivestockFeedingReportSource(source, reportLivestockFeedingSideLoadedData, overlayDescriptions);
    }

    /// <summary>
    /// Drops null entries and turns a null list into an empty one, e.g. [1, null, 3] becomes [1,
    /// 3].
    /// </summary>
    public static List<int> ConvertNullableIntListToIntList(List<int?>? nullableIntList) =>
        nullableIntList?.Where(x => x.HasValue).Select(x => x.Value).ToList() ?? new List<int>();
}
