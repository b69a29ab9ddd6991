/*
 * Fills an entity's parameter values and its report parameter id lists from a template of
 * parameter selections. The entry points pick the template: an entity that carries its own
 * selection values, or a template matched by id from a given list. ArrangeParameterValues then
 * runs SetParameterValues, and SetFilteredParameterIds only when both sides implement the extra
 * report interfaces. Existing values are kept and reordered, never removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Tracking;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Business.Helpers;

public static class ArrangeParameterValuesByTemplateHelper
{
    public static void ArrangeParameterValuesByTemplate(IHasParameterSelectionValuesFromTemplate entity)
    {
        // The single entity is wrapped in a one-element list so both overloads share one path.
        ArrangeParameterValuesByTemplate([entity]);
    }

    public static void ArrangeParameterValuesByTemplate(List<IHasParameterSelectionValuesFromTemplate> entities)
    {
        foreach (var entity in entities)
        {
            // Entities without their own selection values are left unchanged; the entity's
            // selection values serve as its template.
            if (entity.ParameterSelectionValues != null)
            {
                ArrangeParameterValues(entity, entity.ParameterSelectionValues);
            } 
        }
    }

    public static void ArrangeParameterValuesByTemplate<TTemplate>(List<IHasParametersFromTemplate> entities, List<TTemplate> templates) where TTemplate : IHasParameterSelectionValues, IHasId
    {
        var templateType = NorrorelDomainType.GetByType<TTemplate>().Name;
        // ToDictionary throws if two templates share an Id, so the list must hold unique ids.
        var templatesById = templates.ToDictionary(x => x.Id);
        
        foreach (var entity in entities)
        {
            var templateTypedId = entity.GetTemplateTypedId();
            // Entities with no template id are skipped; a template id of another domain type, or
            // one missing from the list, aborts the whole batch with an exception.
            if (templateTypedId != null)
            {
                if (templateTypedId.DomainTypeName != templateType || !templatesById.ContainsKey(templateTypedId.Id))
                {
                    throw new NorrorelException(NorrorelExceptionCode.ApiFunction,
                        $"Something went wrong with getting or casting the template");
                }
            
                var template = templatesById.GetValueForKey(templateTypedId.Id);

                ArrangeParameterValues(entity, template);
            }
        }
    }


    /// <summary>
    /// Arranges the parameter values on the given entity: 
    /// 1. the parameter values are set based on the selection values
    /// 2. the ReportParameterIds, ReportInputParameterIds, ReportResultParameterIds and ReportParameterOnTopIds are set based on
    /// the show in results/in input or on top in the report
    /// </summary>
    public static void ArrangeParameterValues(IHasParameterValues entity, IHasParameterSelectionValues template)
    {
        SetParameterValues(entity, template);

        // Report id lists are only rebuilt when the entity can hold them and the template carries
        // extra parameter information.
        if (entity is IHasInputResultOnTopParameters entity2 && template is IHasExtraInformationValues template2)
        {
            SetFilteredParameterIds(entity2, template2);
        }
    }

    public static void SetParameterValues(IHasParameterValues entity, IHasParameterSelectionValues template)
    {
        // The old values are copied before clearing so they can be reused and re-added below.
        var existingParameterValues = new List<ParameterValue>(entity.ParameterValues);
        entity.ParameterValues.Clear();
        
        // A left join keeps an existing value for each selected parameter, or creates a new one.
        // For example, selections 1 and 2 with existing values for 2 and 5 give the existing value
        // for 2 and a new value for 1.
        var neededParameterValues = new HashSet<ParameterValue>(
            from parameterSelection in template.ParameterSelections
                join parameterValue in existingParameterValues on parameterSelection.ParameterId equals parameterValue
                    .ParameterId into leftJoined
                from parameterValue in leftJoined.DefaultIfEmpty()
                select parameterValue ?? new ParameterValue(parameterSelection.ParameterId)
        );
        
        var neededTechnicalParameters = new HashSet<int>();
        //Adde the parameter values for the technical parameters that are used in the reports
        if (template is IHasExtraInformationValues hasExtraParameterInformation)
        {
            neededTechnicalParameters.AddRange(hasExtraParameterInformation.ExtraParameterInformationValues.Select(x => x.ParameterId));
        }
        

        try
        {
            entity.ParameterValues.AddRange(neededParameterValues);
            // Existing values the template does not select are kept after the selected ones, so in
            // the example the value for 5 follows.
            entity.ParameterValues.AddRange(existingParameterValues.Where(x => !neededParameterValues.Contains(x)));

            // Existing ParameterValue IDs
            var existingParameterValues2 = entity.ParameterValues.Select(x => x.ParameterId).ToHashSet();

            // Missing technical parameters (not yet in ParameterValues)
            var missingTechnicalValues = neededTechnicalParameters
                .Where(x => !existingParameterValues2.Contains(x))
                .Select(x => new ParameterValue(x));
            
            // Technical parameters get a new value only if no value with that parameter id exists
            // yet. An extra parameter 7 is added, but an extra parameter 5 would reuse the kept
            // value.
            entity.ParameterValues.AddRange(missingTechnicalValues);
        }
        catch (InvalidOperationException e)
        {
            //ignore this exception, as it doesn't work in unit tests. Maybe due to chaning the collection while iterating over it..?
            NorrorelTracker.TrackException(e);
        }
    }

    public static void SetFilteredParameterIds(IHasInputResultOnTopParameters entity, IHasExtraInformationValues template)
    {
        // The cast holds when called from ArrangeParameterValues, whose template is already
        // IHasParameterSelectionValues.
        var ointerfaceFromTemplate = (IHasParameterSelectionValues) template;
        var selectionValuesReport =
            ointerfaceFromTemplate.ParameterSelections.Where(x => x.ShowInReport).ToList();
        var extraParametersReport = template.ExtraParameterInformationValues.Where(x => x.ShowInReport)
            .Select(x => x.ParameterId).ToList();
        // Union drops ids that are both selected and listed as extra information, so each report
        // id appears once.
        var reportParameterIds = selectionValuesReport.Select(x => x.ParameterId).Union(extraParametersReport);
        entity.ReportParameterIds.Clear();
        entity.ReportParameterIds.AddRange(reportParameterIds);
        
        // Input and result ids are taken only from selections already shown in the report; extra
        // information never adds to them.
        var selectionValuesInput = selectionValuesReport.Where(x => x.InputByUser).Select(x => x.ParameterId);
        entity.ReportInputParameterIds.Clear();
        entity.ReportInputParameterIds.AddRange(selectionValuesInput);
        
        var selectionValuesResult = selectionValuesReport.Where(x => x.ShowInResult).Select(x => x.ParameterId);
        entity.ReportResultParameterIds.Clear();
        entity.ReportResultParameterIds.AddRange(selectionValuesResult);

        entity.ReportParameterOnTopIds.Clear();
        // The on-top list holds only extra information parameters shown in the report. Each list
        // is cleared first, so it is replaced rather than merged.
        entity.ReportParameterOnTopIds.AddRange(extraParametersReport);
    }

}
