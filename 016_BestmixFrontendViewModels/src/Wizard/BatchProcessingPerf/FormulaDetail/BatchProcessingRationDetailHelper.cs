/*
 * Builds and saves the rows of a batch edit over a set of rations. GetRationDetailRows takes the
 * selected rations from the list cache and works out each row's proposed animal type, site, price
 * lists, template and status from the configuration settings. It then sends the rows to the server
 * and flags rows whose domain key clashes or whose result the user may not update. The
 * SiteChanged, AnimalTypeChanged and RationTemplateChanged handlers redo those flags after edits.
 * SaveChanges sends only unflagged rows that differ from their ration, in chunks.
 */
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.SharedFunctions;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.FunctionArguments.BatchProcessing;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Frontend.ViewModels.Wizard.Generic.ConfigurationBased;
using Caliburn.Micro;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;
using AutoMapper;
using Newtonsoft.Json;
using Bestmix.Business.SharedFunctionExecutors;
using Norrorel.Framework.Enums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing.FormulaDetail;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.FormulaDetail;

public class BatchProcessingRationDetailHelper
{

    #region ctor

    /// <summary>
    /// Read only in SaveChanges for the change settings; GetRationDetailRows takes its
    /// configuration as a parameter instead.
    /// </summary>
    private readonly ISharedConfiguration _sharedState;
    private readonly BestmixSharedBusinessServices _bestmixSharedBusinessServices;
    /// <summary>
    /// Domain keys the server reports as already existing, refilled on each GetRationDetailRows
    /// call. SiteChanged reuses them, so rows must be loaded before uniqueness is rechecked.
    /// </summary>
    private HashSet<string> ExistingRationDomainKeys { get;  } = new HashSet<string>();
    public BatchProcessingRationDetailHelper(ISharedBusinessServices sharedBusinessServices, ISharedConfiguration sharedState)
    {
        _sharedState = sharedState;
        _bestmixSharedBusinessServices = new(sharedBusinessServices);
    }
    #endregion

    public async Task<List<BatchProcessingRationDetailRow>> GetRationDetailRows(Configuration configuration)
    {
        // Cleared first so keys from an earlier load cannot mark rows of this load as not unique.
        ExistingRationDomainKeys.Clear();

        var rationIds = configuration.Selections.ObjectCollection1.EntityIds;

        var rations = _bestmixSharedBusinessServices.ListObjectCache.Get<ListRation>(rationIds);


        var rows = new List<BatchProcessingRationDetailRow>();

        // Each setting becomes null when its change flag is off, so the ?? in the row initializer
        // falls back to the ration's own value.
        int? newAnimalTypeId = configuration.Settings.DoChangeAnimalType ? configuration.Settings.ChangeAnimalTypeId : null;
        int? newSiteId = configuration.Settings.DoChangeSite ? configuration.Settings.ChangeSiteId : null;
        int? newPriceListId = configuration.Settings.DoChangeIngredientPriceList ? configuration.Settings.ChangeIngredientPriceListId : null;
        // Customer id of the chosen price list, or 0 when no price list change applies; -1 below
        // means the list fits every customer.
        var newPriceListEntireCustomerId = newPriceListId.HasValue ? configuration.Settings.ChangeIngredientPriceList.CustomerId : 0;
        int? newConcentratePriceListId = configuration.Settings.DoChangeIngredientPriceList ? configuration.Settings.ChangeIngredientPriceListConcentrateId : null;
        var newConcentratePriceListEntireCustomerId = newConcentratePriceListId.HasValue ? configuration.Settings.ChangeIngredientPriceListConcentrate.CustomerId : 0;

        int? newRationTemplateId = configuration.Settings.DoChangeTemplate ? configuration.Settings.ChangeRationTemplateId : null;
        var newRationTemplate =  newRationTemplateId.HasValue ? _bestmixSharedBusinessServices.ListObjectCache.Get<ListRationTemplate>(newRationTemplateId.Value) : null;

        foreach (var r in rations)
        {

            var newRow = new BatchProcessingRationDetailRow
            {
                RationId = r.Id,
                FormulateAsConcentrate = r.FormulateAsConcentrate,
                AnimalTypeId = newAnimalTypeId ?? r.AnimalTypeId,
                SiteId = newSiteId ?? r.SiteId,
            };

            // The new price list is used only if its customer matches the ration's or is -1. For
            // example, list customer 7 and ration customer 9 keeps the ration's own list.
            if (newPriceListId.HasValue && (newPriceListEntireCustomerId == r.CustomerId || newPriceListEntireCustomerId == -1))
                newRow.PriceListId = newPriceListId;
            else
                newRow.PriceListId = r.FormulaIngredientPricelistId;

            // Only concentrate rations get a concentrate price list here; for other rations the
            // row's ConcentratePriceListId is left unset.
            if (r.FormulateAsConcentrate && newConcentratePriceListId.HasValue)
            {
                if (newConcentratePriceListEntireCustomerId == r.CustomerId || newConcentratePriceListEntireCustomerId == -1)
                    newRow.ConcentratePriceListId = newConcentratePriceListId;
            }

            // The new template is taken only if its sub type and its concentrate flag both match
            // the ration; otherwise the ration keeps its current template.
            newRow.TemplateId = newRationTemplate == null ||
                                newRationTemplate.DomainSubTypeName != r.DomainSubTypeName ||
                                newRationTemplate.FormulateRationsAsConcentrates !=
                                r.FormulateAsConcentrate
                ? r.TemplateId.Value
                : newRationTemplate.Id;

            // Status changes only when the flag is on and a status is actually chosen.
            newRow.StatusId = configuration.Settings.DoChangeStatus && configuration.Settings.ChangeStatusId.HasValue
                ? configuration.Settings.ChangeStatusId
                : r.StatusId;


            // Marks rows where a template change was asked for but the ration kept its own
            // template because it did not match.
            newRow.WrongTemplate = newRationTemplateId.HasValue && newRow.TemplateId != newRationTemplateId;
            rows.Add(newRow);
        }

        var argument = new InitializeBatchProcessingRationDetailArg
        {
            Rows = rows
        };

        // The server gets the locally built rows, and its returned rows are what this method flags
        // and returns; their DomainKey and Ration are read later.
        var result =
            (await  _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.InitializeBatchProcessingRationDetail,
                    new Configuration(), argument))
                .Result.Json.FromJson<InitializeBatchProcessingRationDetailResult>();

        ExistingRationDomainKeys.AddRange(result.ExistingRationDomainKeys);

        DetermineRationNotUnique(result.Rows);
        DetermineRationUpdateRights(result.Rows);
        return result.Rows;

    }

    /// <summary>
    /// First each row is checked against keys already in the database, then any key used by more
    /// than one row marks every row of that group. With no existing keys, two rows with key "A"
    /// both end up not unique while a lone "B" stays unique.
    /// </summary>
    private void DetermineRationNotUnique(List<BatchProcessingRationDetailRow> rows)
    {
        rows.ForEach(r => {r.NotUnique = ExistingRationDomainKeys.Contains(r.DomainKey);});

        // onderling payload niet ok?
        foreach (var gr in rows.GroupBy(r => r.DomainKey))
        {
            if (gr.ToList().Count > 1)
                gr.ForEach(r => r.NotUnique = true);
        }
    }


    /// <summary>
    /// Builds a temporary ration from the original's folder and customer plus the row's proposed
    /// site, animal type and template, and checks update permission on that combination.
    /// </summary>
    private void DetermineRationUpdateRights(List<BatchProcessingRationDetailRow> rows)
    {
        rows.ForEach(r =>
        {
            var ration = new Domain.DomainObjects.Formulas.Ration
            {
                FolderId = r.Ration.FolderId,
                SiteId  = r.SiteId,
                CustomerId = r.Ration.CustomerId,
                AnimalTypeId = r.AnimalTypeId,
                TemplateId = r.TemplateId
            };
            r.NoUpdateRights = !_bestmixSharedBusinessServices.Context.Permissions.HasDataPermission(ration, EntityPermission.Update, false);
        });
    }
        
    /// <summary>
    /// Uniqueness is rechecked over all rows because a site edit on one row can create or clear a
    /// clash with any other row; rights only change for the edited rows.
    /// </summary>
    public void SiteChanged(List<BatchProcessingRationDetailRow> changedRows, List<BatchProcessingRationDetailRow> allRows) 
    {
        DetermineRationNotUnique(allRows);
        DetermineRationUpdateRights(changedRows);
    }

    /// <summary>
    /// Only update rights are recalculated here; uniqueness is left as it was.
    /// </summary>
    public void AnimalTypeChanged(List<BatchProcessingRationDetailRow> changedRows) 
    {
        DetermineRationUpdateRights(changedRows);
    }

    public void RationTemplateChanged(List<BatchProcessingRationDetailRow> changedRows) 
    {
        DetermineRationUpdateRights(changedRows);
    }

    /// <summary>
    /// Returns true on both of its return paths.
    /// </summary>
    public async Task<bool> SaveChanges(List<BatchProcessingRationDetailRow> processingRows)
    {
        // FIlter alleen die records die afwijken en ook copy param hebben gewijzigd
        var filteredRows = new List<BatchProcessingRationDetailRow>();
        foreach (var r in processingRows)
        {
            // Skipped rows keep whatever RationChanges they had, since the reset comes after this
            // check.
            if (r.NotUnique || r.NoUpdateRights) continue;
            r.RationChanges = BatchProcessingFormulaDetailChanges.None;

            // Each flag is set by comparing the row with its original ration, so a row equal to
            // its ration gets no flags and is not sent.
            if (r.AnimalTypeId != r.Ration.AnimalTypeId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeAnimalType;

            if (r.SiteId != r.Ration.SiteId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeSite;

            if (r.PriceListId != r.Ration.FormulaIngredientPricelistId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeIngredientPriceList;

            // Compared with the row's stored original value instead of a field of Ration.
            if (r.ConcentratePriceListId != r.OriginalConcentratePriceListId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeConcentrateIngredientPriceList;

            if (r.TemplateId != r.Ration.TemplateId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeTemplate;

            if (r.StatusId != r.Ration.StatusId)
                r.RationChanges |= BatchProcessingFormulaDetailChanges.ChangeStatus;


            if (r.RationChanges != BatchProcessingFormulaDetailChanges.None)
                filteredRows.Add(r);
        }

        // Nothing differs, so no server call is made.
        if (!filteredRows.Any())
            return true;

        // process chunks of max 100 rations             
        var chunkedRowLists = filteredRows.ChunkList(100).ToList();
        foreach (var rowList in chunkedRowLists)
        {
            var argument = new BatchProcessingRationDetailSaveChangesArg();

            // The change mask comes from the settings, not from the rows' own RationChanges, and
            // is the same for every chunk.
            if (_sharedState.Configuration.Settings.DoChangeAnimalType)
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeAnimalType;
            if (_sharedState.Configuration.Settings.DoChangeSite)
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeSite;
            if (_sharedState.Configuration.Settings.DoChangeIngredientPriceList)
            {
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeIngredientPriceList;
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeConcentrateIngredientPriceList;
            }

            if (_sharedState.Configuration.Settings.DoChangeTemplate)
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeTemplate;
            if (_sharedState.Configuration.Settings.DoChangeStatus)
                argument.Changes |= BatchProcessingFormulaDetailChanges.ChangeStatus;

            argument.Rows = rowList;

            // Chunks are awaited one after another, and the call result is not inspected.
            await  _bestmixSharedBusinessServices.ExecuteFunction(ApiFunction.BatchProcessingRationDetailSaveChanges,
                new Configuration(), argument);
        }
   
        
        return true;
    }
}
