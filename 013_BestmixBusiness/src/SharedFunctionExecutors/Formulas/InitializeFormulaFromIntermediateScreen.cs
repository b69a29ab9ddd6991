/*
 * Resets a formula's composition, constraints and analysis, then may refill them from a reference
 * formula chosen through the formula's template. After that it refreshes the entity from the
 * client-initialization API function, runs the template's equations and records a snapshot.
 * Execute drives the whole flow. GetTemplate loads the template and caches it in
 * FormulaRelatedData. The reference formula is fetched as the same kind as the entity, then
 * dropped if permission or customer checks fail. FormulaInitializeForClient overwrites the entity
 * before the equations run, so the equations see the refreshed values.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.Snapshot;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.ApiFunctions;
using Bestmix.Domain.DomainObjectFunctionPermissions;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Equations;
using Bestmix.Domain.FunctionArguments.Equations;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.FunctionArguments.Parameters;
using Bestmix.Domain.FunctionArguments.Recipes;
using Bestmix.Domain.SharedFunctions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DomainObjectType = Bestmix.Domain.DomainTypes.BestmixDomainType;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
    /// <summary>
    /// Marks this class as the executor for the InitializeFormulaFromIntermediateScreen shared
    /// function; Entity is the formula it works on.
    /// </summary>
    [ExecutesSharedFunction(nameof(SharedFunction.InitializeFormulaFromIntermediateScreen))]
    public class InitializeFormulaFromIntermediateScreen : BestmixSharedFunctionExecutor<Bestmix.Domain.DomainObjects.Formulas.Formula>
    {
        /// <summary>
        /// Returns the equation response as soon as that response fails, otherwise Ok.
        /// CalledFromRecipe skips the reference-formula copy and the snapshot, CalledFromProject
        /// also skips the snapshot, and the two Execute flags choose which template equations run.
        /// </summary>
        public override async Task<FunctionResponse> Execute(FunctionArgument args)
        {
            var initializeFormulaFromIntermediateScreenArg = args.Json.FromJson<InitializeFormulaFromIntermediateScreenArg>();

            // The contents are about to be replaced, so any earlier optimization status is
            // cleared.
            Entity.OptimizationStatusName = null;

            // These eight lists are emptied before the template is looked up, so with no template
            // or no usable reference formula they stay empty until the client initialization
            // below.
            Entity.FormulaComposition.Clear();
            Entity.FormulaMaterialConstraints.Clear();
            Entity.FormulaMainMaterialConstraints.Clear();
            Entity.FormulaAnalysis.Clear();
            Entity.FormulaNutrientConstraints.Clear();
            Entity.FormulaConsolidatedMaterialConstraints.Clear();
            Entity.FormulaExternalMaterialConstraints.Clear();
            Entity.FormulaInternalMaterialConstraints.Clear();

            var template = await this.GetTemplate();

            if (template != null)
            {
                // Null when the entity is not a Ration; it is used later to decide whether
                // ration-only lists are copied.
                var ration = Entity as Ration;

                if (!initializeFormulaFromIntermediateScreenArg.CalledFromRecipe)
                {
                    Formula referenceFormula = null;

                    int? referenceFormulaId;

                    // With a constraints parameter, the first parameter constraint whose Code
                    // equals the argument's ConstraintParameterCode and that has a FormulaId
                    // supplies the id. Otherwise the template's UndefinedParameterValueFormulaId
                    // does. For example, a code with no matching constraint gives null, so nothing
                    // is copied and TemplateConstrainedFormulaId becomes null.
                    referenceFormulaId = template.ConstraintsParameterId != null ? template.ParameterConstraints.FirstOrDefault(x => x.Code == initializeFormulaFromIntermediateScreenArg.ConstraintParameterCode && x.FormulaId.HasValue)?.FormulaId : template.UndefinedParameterValueFormulaId;

                    if (referenceFormulaId != null)
                    {
                        // The entity's own mapped type picks the fetch below, so the reference
                        // formula is read as the same kind as the entity.
                        var mappedDomainType = this.Entity.GetMappedDomainType().DomainObjectType;

                        if (mappedDomainType.Name.IsRecipe())
                        {
                            var recipes = await new FormulaGetFormulasHelper(this.BusinessServices).GetFormulas<Recipe>(new FormulaGetFormulasArg(mappedDomainType.Name, new List<int>() { referenceFormulaId.Value }, false, true, null));

                            referenceFormula = recipes.FirstOrDefault();
                        }
                        else if (mappedDomainType.Name.IsRation())
                        {
                            var rations = await new FormulaGetFormulasHelper(this.BusinessServices).GetFormulas<Ration>(new FormulaGetFormulasArg(mappedDomainType.Name, new List<int>() { referenceFormulaId.Value }, false, true, null));

                            referenceFormula = rations.FirstOrDefault();
                        }
                        else if (mappedDomainType.Name.IsProduct())
                        {
                            var products = await new FormulaGetFormulasHelper(this.BusinessServices).GetFormulas<Product>(new FormulaGetFormulasArg(mappedDomainType.Name, new List<int>() { referenceFormulaId.Value }, false, true, null));

                            referenceFormula = products.FirstOrDefault();
                        }
                        else
                        {
                            // Any other formula type aborts the whole function.
                            throw new NorrorelException(Norrorel.Framework.NorrorelEnums.NorrorelExceptionCode.Enums, $"Unknown formula type ({mappedDomainType.Name})");
                        }

                        // A lookup that found nothing is stopped here, with the id in the message.
                        RequireCondition(referenceFormula != null, $"Could not find formula with id '{referenceFormulaId.Value}'");

                        // Do not allow to use protected recipes not owned by our organisation
                        if (!(await BusinessServices.SecurityManager.HasEntityPermission(referenceFormula, Norrorel.Framework.Enums.EntityPermission.Read)) || (referenceFormula.BlockedRecipe && !Permissions.HasFunctionPermission(BestmixFunctionPermission.RecipeFunction_IgnoreBlockedRecipe)))
                        {
                            // A denied formula is skipped rather than reported: clearing the id
                            // means nothing is copied and TemplateConstrainedFormulaId is stored
                            // as null.
                            referenceFormulaId = null;
                        }
                    }

                    // Do not allow to use formulas from other organisations
                    if (referenceFormulaId != null && (referenceFormula?.CustomerId == -1 || referenceFormula?.CustomerId == Entity.CustomerId))
                    {
                        // These lists were emptied above, so after these appends they hold exactly
                        // the reference formula's items.
                        Entity.FormulaComposition.AddRange(referenceFormula.FormulaComposition);
                        Entity.FormulaMaterialConstraints.AddRange(referenceFormula.FormulaMaterialConstraints);
                        Entity.FormulaMainMaterialConstraints.AddRange(referenceFormula.FormulaMainMaterialConstraints);
                        Entity.FormulaAnalysis.AddRange(referenceFormula.FormulaAnalysis);
                        Entity.FormulaNutrientConstraints.AddRange(referenceFormula.FormulaNutrientConstraints);
                        Entity.FormulaConsolidatedMaterialConstraints.AddRange(referenceFormula.FormulaConsolidatedMaterialConstraints);
                        Entity.FormulaExternalMaterialConstraints.AddRange(referenceFormula.FormulaExternalMaterialConstraints);
                        Entity.FormulaInternalMaterialConstraints.AddRange(referenceFormula.FormulaInternalMaterialConstraints);

                        // The basis and concentrate lists are copied only when both the entity and
                        // the reference formula are rations.
                        if (ration != null)
                        {
                            if (referenceFormula is Ration rationReferenceFormula)
                            {
                                ration.BasisAnalysis.Clear();
                                ration.ConcentrateAnalysis.Clear();
                                ration.FormulaBasisNutrientConstraints.Clear();
                                ration.FormulaConcentrateNutrientConstraints.Clear();

                                ration.BasisAnalysis.AddRange(rationReferenceFormula.BasisAnalysis);
                                ration.ConcentrateAnalysis.AddRange(rationReferenceFormula.ConcentrateAnalysis);

                                ration.FormulaBasisNutrientConstraints.AddRange(rationReferenceFormula.FormulaBasisNutrientConstraints);
                                ration.FormulaConcentrateNutrientConstraints.AddRange(rationReferenceFormula.FormulaConcentrateNutrientConstraints);

                                // General constraints are merged, not replaced. A constraint whose
                                // GeneralConstraintTypeName already exists overwrites that entry,
                                // a new type is added, and entity constraints whose type is absent
                                // from the reference are kept.
                                foreach (var constraint in rationReferenceFormula.FormulaGeneralConstraints)
                                {
                                    var existingConstraint = ration.FormulaGeneralConstraints.FirstOrDefault(x => x.GeneralConstraintTypeName == constraint.GeneralConstraintTypeName);

                                    if (existingConstraint != null)
                                    {
                                        existingConstraint.OverwriteFrom(constraint);
                                    }
                                    else
                                    {
                                        ration.FormulaGeneralConstraints.Add(constraint);
                                    }
                                }
                            }
                        }

                        // Runs only after a successful copy and passes the reference formula's id.
                        await this.ExecuteSharedFunction(SharedFunction.FormulaApplyFormulaDimension, Entity, new FormulaApplyFormulaDimensionArg(referenceFormulaId, null, null));
                    }

                    // Still set when the customer check failed, so the id can be recorded even
                    // though nothing was copied.
                    Entity.TemplateConstrainedFormulaId = referenceFormulaId;
                }
            }

            // Runs even without a template. It overwrites the entity, so it has to come before the
            // equations, which should work on the refreshed values.
            await this.FormulaInitializeForClient();

            if (template != null)
            {
                var equationContextMap = new EquationContextMap();

                // Each equation is added only when its flag is set and the template has an id for
                // it.
                if (initializeFormulaFromIntermediateScreenArg.ExecuteRequirementsEquation)
                {
                    if (template.RequirementsEquationId != null)
                    {
                        equationContextMap.AddEquationIdWithContext(template.RequirementsEquationId, BestmixEquationContext.Requirements.Name);
                    }
                }

                if (initializeFormulaFromIntermediateScreenArg.ExecuteFinancialEquation)
                {
                    if (template.FinancialEquationId != null)
                    {
                        equationContextMap.AddEquationIdWithContext(template.FinancialEquationId, BestmixEquationContext.Financial.Name);
                    }
                }

                // With neither equation selected, FormulaExecuteEquation is not called at all.
                if (equationContextMap.EquationIds.Any())
                {
                    // Passes the entity's own RecalculateTotalTo100Percent setting through to the
                    // equation run.
                    var response = await this.ExecuteSharedFunction(SharedFunction.FormulaExecuteEquation, this.Entity, new FormulaExecuteEquationArg(equationContextMap, false, false, Entity.RecalculateTotalTo100Percent));

                    if (!response.Success)
                    {
                        // Returning here leaves the entity changed but skips the snapshot.
                        return response;
                    }
                }
            }

            // A snapshot is taken only when the function is called neither from a recipe nor from
            // a project.
            if (!initializeFormulaFromIntermediateScreenArg.CalledFromRecipe && !initializeFormulaFromIntermediateScreenArg.CalledFromProject)
            {
                new SnapshotHelper().SetSnapShot(Entity);
            }

            return FunctionResponse.Ok();
        }

        /// <summary>
        /// Sends the entity as JSON without related data to the FormulaInitializeForClient API
        /// function. The result is read back as the entity's own concrete type and copied over the
        /// entity. A Product entity, or any type that is neither Recipe nor Ration, ends in the
        /// default exception.
        /// </summary>
        private async Task FormulaInitializeForClient()
        {  
            var response = await ExecuteFunction(ApiFunction.FormulaInitializeForClient, this.Entity, new FunctionArgument() { Json = this.Entity.ToJsonWithoutRelatedData() });

            Bestmix.Domain.DomainObjects.Formulas.Formula formula;

            switch (this.Entity)
            {
                case Bestmix.Domain.DomainObjects.Formulas.Recipe recipe:
                    formula = response.Result.Json.FromJson<Bestmix.Domain.DomainObjects.Formulas.Recipe>();
                    break;

                case Bestmix.Domain.DomainObjects.Formulas.Ration ration:
                    formula = response.Result.Json.FromJson<Bestmix.Domain.DomainObjects.Formulas.Ration>();
                    break;

                default:
                    throw new System.Exception("Unknow formula type");
            }

            this.Entity.OverwriteFrom(formula);
        }

        /// <summary>
        /// Uses the template cached in FormulaRelatedData when it holds a FormulaTemplate.
        /// Otherwise it fetches the template by the entity's template typed id and picks the JSON
        /// type from that id's domain type name. The result is stored back in FormulaRelatedData,
        /// so later calls skip the fetch.
        /// </summary>
        private async Task<FormulaTemplate> GetTemplate()
        {
            if (Entity.FormulaRelatedData.Template is not FormulaTemplate template)
            {
                var templateTypedId = Entity.GetTemplateTypedId();

                var response = await BusinessServices.ExecuteFunction(ApiFunction.FormulaGetTemplate, this.Entity, new FunctionArgument().WithTypedId(templateTypedId));

                if (templateTypedId.DomainTypeName == DomainObjectType.RecipeTemplate.Name)
                {
                    template = GetTemplate<RecipeTemplate>(response);
                }
                else if (templateTypedId.DomainTypeName == DomainObjectType.RationTemplate.Name)
                {
                    template = GetTemplate<RationTemplate>(response);
                }
                else
                {
                    // Only recipe and ration templates are handled; any other template type throws
                    // before anything is cached.
                    throw new System.Exception("Template type not yet supported");
                }

                Entity.FormulaRelatedData.Template = template;
            }

            return template;
        }

        /// <summary>
        /// Reads the response JSON as the concrete template type T and returns it as the base
        /// FormulaTemplate.
        /// </summary>
        private FormulaTemplate GetTemplate<T>(FunctionResponse response) where T : FormulaTemplate
        {
            var template = response.Result.Json.FromJson<T>();

            return template;
        }
    }
}
