/*
 * Extends formula-related templates with an optimization equation id, flags that apply when a
 * formula is opened, nutritional info settings, sub recipe templates and a price difference name.
 */
using Bestmix.Domain.ListObjects;
using System.Collections.Generic;
using Norrorel.Framework.Security;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.DomainObjectInterfaces;

public interface IFormulaTemplate : IFormulaRelatedTemplate
{   
    int? OptimizationEquationId { get; }
    //const properties                   
    bool SetReferenceWhenOpeningFormula { get; }
    bool UseProduct { get;  }                
    FormulaTemplateNutritionalInfoSettings NutritionalInfoSettings { get; }            
    SubRecipeTemplatesSelectionValueCollection SubRecipeTemplates { get; }

    /// <summary>
    /// The permission set, customer-specific flag and minimum required permission are all inputs,
    /// so the allowed statuses can differ by user and customer context.
    /// </summary>
    List<ListStatus> GetAllowedStatuses(PermissionSet permissions, bool isCustomerSpecific, EntityPermission minimumRequiredPermission);
    string PriceDifferenceName { get; }

    
}
