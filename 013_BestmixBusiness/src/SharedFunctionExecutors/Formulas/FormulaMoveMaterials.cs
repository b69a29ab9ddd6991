/*
 * Moves selected materials from their source formulas (the main formula or its included
 * sub-formulas) into one drop formula of the same entity. They can be placed before or after a
 * given material and can be converted to the drop formula's concentrate flag. Execute first
 * validates the request: uniform concentrate flags, no fixed or product sources, and no duplicate
 * or self-including materials. For each material it then detaches constraint, floater,
 * main-constraint, material-info, scrap and composition data from the source and rehomes it on the
 * drop formula. Sequences are shifted to open a gap, compositions are recreated at zero and
 * refilled through FormulaSetMaterialValue, and the whole entity is then recalculated.
 */
using Norrorel.Framework;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Equations;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.IngredientOverlays;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.FunctionArguments.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.SharedFunctions;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using FormulaHelper = Bestmix.Business.Helpers.FormulaHelper;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

/// <summary>
/// Registered under its own name as the shared-function executor for FormulaMoveMaterials, working
/// on the formula entity exposed as Entity.
/// </summary>
[ExecutesSharedFunction(nameof(FormulaMoveMaterials))]
public class FormulaMoveMaterials : BestmixSharedFunctionExecutor<Domain.DomainObjects.Formulas.Formula>
{
    /// <summary>
    /// Validation failures return before the main loop starts editing formulas; past that point the
    /// method always ends with Ok, whose flag is true only when an evaluation equation exists and
    /// equations were requested.
    /// </summary>
    public override async Task<FunctionResponse> Execute(FunctionArgument args)
    {
        var formulaArg = args.Json.FromJson<FormulaMoveMaterialsArg>();
        NorrorelTypedId moveToFormulaTypedId = formulaArg.MoveToFormulaTypedId;
        NorrorelTypedId? moveToMaterialTypedId = formulaArg.MoveToMaterialTypedId;
        bool moveBefore = formulaArg.MoveBefore;
        bool setIsConcentrate = formulaArg.SetIsConcentrate;
        // The first material's flag is the reference for the check below; an empty selection gives
        // false and passes it.
        var isConcentrate = formulaArg.FormulaMaterialsArg.Materials.FirstOrDefault()?.IsConcentrate ?? false;
        if (formulaArg.FormulaMaterialsArg.Materials.Any(x => x.IsConcentrate != isConcentrate))
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_AllMaterialsMustBeBasisOrConcentrate);
        }

        // Seeds a work list with every selected material that is not an ingredient; the loop below
        // appends to it while iterating and re-reads Count each pass, so nested recipe-base
        // materials are expanded in turn.
        List<NorrorelTypedId> formulaTypedIds = formulaArg.FormulaMaterialsArg.Materials.Where(x => !x.MaterialTypedId.IsIngredient()).Select(x => x.MaterialTypedId).ToList();

        for (int i = 0; i < formulaTypedIds.Count; i++)
        {
            var formula = Entity.GetSelfOrInclude(formulaTypedIds[i]);
            if (formula != null)
            {
                // The Contains filter keeps an id from being added twice, which also stops the
                // walk when the same sub-formula is reached again.
                formulaTypedIds.AddRange(formula.MaterialConstraints.Where(x => x.IsRecipeBase && !formulaTypedIds.Contains(x.MaterialTypedId)).Select(x => x.MaterialTypedId));
            }
        }

        formulaArg.FormulaMaterialsArg.Materials.RemoveAll(x => formulaTypedIds.Contains(x.MaterialParentFormulaTypedId));

        if (formulaArg.HasFixedMaterials)
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotMoveInFromFixedSubrecipe);
        }

        if (moveToFormulaTypedId.IsProduct() || formulaArg.FormulaMaterialsArg.Materials.Any(x => x.MaterialParentFormulaTypedId.IsProduct()))
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotMoveInFromProduct);
        }

        var calculateEquations = formulaArg.AutomaticRunEvaluationEquation;
        var calculateFinancialEquation = formulaArg.AutomaticRunFinancialEquation;

        var relatedFormulasHelper = CreateRelatedFormulasHelper.Create(BusinessServices);
        var droppingFormulaIsConcentrate = isConcentrate;
        // One group of related formulas per touched formula: this first group covers the drop
        // target, and the validation loop appends one per moving material's source; every group is
        // passed to UpdateRelatedFormulas near the end.
        List<List<(NorrorelTypedId FormulaTypedId, bool IsConcentrate, bool AddSelf)>> relatedFormulasToUpdate =
            [relatedFormulasHelper.DetermineRelatedFormulas(Entity, moveToFormulaTypedId, droppingFormulaIsConcentrate, true, true)];

        var formulaHelper = new FormulaHelper(BusinessServices);

        var overlaysHelper = new OverlaysHelper(BusinessServices);

        var dropFormula = Entity.GetSelfOrSubFormula(moveToFormulaTypedId);
        var moveToIsConcentrate = dropFormula.IsConcentrate;
        // Without setIsConcentrate the dropping materials must already match the drop formula's
        // concentrate flag; with it they are converted to that flag instead.
        if (!setIsConcentrate && moveToIsConcentrate != droppingFormulaIsConcentrate)
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_MaterialsMustBeSameType);
        }

        // Deferred query that is re-evaluated at each enumeration. Materials already in the drop
        // formula are left out here, but they still take part in the main loop, where they are
        // only resequenced.
        var movingMaterials = formulaArg.FormulaMaterialsArg.Materials.Where(x => x.MaterialParentFormulaTypedId != dropFormula.GetTypedId());
        List<MaterialConstraint> materialsToMove = [];

        // Keys of the drop formula's current materials, reduced through BaseTypedId and paired
        // with their concentrate flag, used for the duplicate check.
        var existingMaterialTypedIds = new HashSet<(NorrorelTypedId MaterialTypedId, bool IsConcentrate)>(dropFormula.MaterialConstraints
            .Select(MaterialConstraint => new
            {
                MaterialTypedId = relatedFormulasHelper.BaseTypedId(Entity, MaterialConstraint.MaterialTypedId),
                MaterialConstraint.IsConcentrate
            })
            .Select(x => (x.MaterialTypedId, x.IsConcentrate))
        );

        foreach (var materialArg in movingMaterials)
        {
            // The candidate key uses the flag the material will have after the move, so a material
            // that would become equal to an existing one under setIsConcentrate counts as a
            // duplicate.
            if (existingMaterialTypedIds.Contains((relatedFormulasHelper.BaseTypedId(Entity, materialArg.MaterialTypedId), setIsConcentrate ? moveToIsConcentrate : materialArg.IsConcentrate)))
            {
                return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddSameMaterialTwice);
            }

            var relatedTypedIds = relatedFormulasHelper.DetermineRelatedFormulas(Entity, materialArg.MaterialParentFormulaTypedId, materialArg.IsConcentrate, true, true);
            relatedFormulasToUpdate.Add(relatedTypedIds);

            // Only constraints actually found in the source are passed to CheckValidMaterials.
            var materialConstraint = Entity.GetSelfOrSubFormula(materialArg.MaterialParentFormulaTypedId).MaterialConstraints.Find(materialArg.MaterialTypedId, materialArg.IsConcentrate);
            if (materialConstraint != null)
            {
                materialsToMove.Add(materialConstraint);
            }
        }

        var result = await formulaHelper.CheckValidMaterials(dropFormula, Entity.IncludedSubFormulas, materialsToMove);
        if (!result)
        {
            return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddMaterialsInRecipe);
        }

        // Breadth-first walk upward from the drop formula. Each step adds a base id and enqueues
        // every included sub-formula that lists it as a material, so the set ends with the drop
        // formula and every formula containing it, directly or indirectly. The Add result prevents
        // revisits, so cyclic nesting cannot loop forever.
        HashSet<NorrorelTypedId> materialTypedIds = [];
        var queue = new Queue<NorrorelTypedId>();
        queue.Enqueue(dropFormula.GetTypedId());
        while (queue.Count > 0)
        {
            var materialTypedId = relatedFormulasHelper.BaseTypedId(Entity, queue.Dequeue());
            if (materialTypedIds.Add(materialTypedId))
            {
                Entity.IncludedSubFormulas.Where(x => x.MaterialConstraints.Any(y => y.MaterialTypedId == materialTypedId))
                    .ForEach(x => queue.Enqueue(x.GetTypedId()));
            }
        }

        foreach (var materialArg in movingMaterials)
        {
            // Moving the drop formula or any formula that contains it into the drop formula would
            // make a formula include itself. Example: if A includes B and B is the target, moving
            // A into B fails.
            if (materialTypedIds.Contains(relatedFormulasHelper.BaseTypedId(Entity, materialArg.MaterialTypedId)))
            {
                return FunctionResponse.Fail(BestmixToken.ErrMsg_CannotAddSubRecipeAlreadyThere);
            }
        }

        var materialConstraints = new List<MaterialConstraint>();
        var compositionsToMove = new List<CompositionValue>();
        var droppedMaterialConstraints = new List<MaterialConstraint>();

        // Built once and shared by the per-source subtraction and the final addition of reference
        // values.
        UnitConverterComposition unitConverterComposition = await UnitConverterFactory.BuildUnitCompositionConverter(BusinessServices);
        // Name of the composition property holding the main visual amount; it decides which amount
        // is zeroed in the source and restored in the target.
        var visualAmountMainKey = Entity.IsPercentual ? "VisualAmountPercentageMain" : "VisualAmountAbsoluteMain";
        var referenceValuesCorrected = false;
        var correctReferenceValuesHelper = new CorrectReferenceValuesHelper(BusinessServices);
        // Covers every selected material, including those already in the drop formula: for those
        // only their constraints are collected for resequencing, while the inner block moves all
        // data of materials from other formulas.
        foreach (var materialArg in formulaArg.FormulaMaterialsArg.Materials)
        {
            // Reuses the dropFormula instance when the parent matches, so edits land on the same
            // object the rest of the method updates.
            var formula = materialArg.MaterialParentFormulaTypedId == dropFormula.GetTypedId() ? dropFormula : Entity.GetSelfOrSubFormula(materialArg.MaterialParentFormulaTypedId);
            // This list's objects are edited in place, removed from the source and handed to the
            // drop formula, so every later change to them affects the moved constraints.
            var materialConstraintsOfFormula = formula.MaterialConstraints.Where(x => x.MaterialTypedId == materialArg.MaterialTypedId && x.IsConcentrate == materialArg.IsConcentrate).ToList();
            if (materialArg.MaterialParentFormulaTypedId != dropFormula.GetTypedId())
            {
                // Between two main formulas the floater stays and only its concentrate flag
                // follows the target. This runs before the flags are rewritten below, so it still
                // compares the constraints' original flags.
                if (FormulaHelper.IsMainFormula(Entity, formula) && FormulaHelper.IsMainFormula(Entity, dropFormula))
                {
                    if (formula.FloaterId.HasValue && materialConstraintsOfFormula.Any(x => x.Id == formula.FloaterId && x.MaterialTypeName == formula.FloaterTypeName && x.IsConcentrate == formula.FloaterIsConcentrate))
                    {
                        formula.FloaterIsConcentrate = moveToIsConcentrate;
                    }
                }
            }

            // Applied to constraints of every selected material, also those already in the drop
            // formula.
            if (setIsConcentrate)
            {
                materialConstraintsOfFormula.ForEach(x => x.IsConcentrate = moveToIsConcentrate);
            }

            if (materialArg.MaterialParentFormulaTypedId != dropFormula.GetTypedId())
            {
                // Otherwise a floater cannot cross formulas: the source's floater reference is
                // cleared if it points at a moved constraint, and the moved constraints lose their
                // floater mark. materialArg.IsConcentrate is compared because the constraint flag
                // may already have been rewritten above.
                if (!FormulaHelper.IsMainFormula(Entity, formula) || !FormulaHelper.IsMainFormula(Entity, dropFormula))
                {
                    if (formula.FloaterId.HasValue && materialConstraintsOfFormula.Any(x => x.Id == formula.FloaterId && x.MaterialTypeName == formula.FloaterTypeName && materialArg.IsConcentrate == formula.FloaterIsConcentrate))
                    {
                        formula.FloaterId = null;
                        formula.FloaterTypeName = null;
                    }

                    materialConstraintsOfFormula.ForEach(x => x.IsFloater = false);
                }

                // From here the constraints belong to the target; materialConstraints is only
                // added to the drop formula after the sequence gap has been opened.
                formula.MaterialConstraints.RemoveRange(materialConstraintsOfFormula);
                materialConstraints.AddRange(materialConstraintsOfFormula);

                // Leaving a sub-recipe for the main formula maps each recipe-specific constraint
                // type to its main counterpart, e.g. AmountRecipe becomes Amount and
                // AbsoluteRecipe becomes Absolute.
                if (!FormulaHelper.IsMainFormula(Entity, formula) && FormulaHelper.IsMainFormula(Entity, dropFormula))
                {
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name);
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRecipe.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name);
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountDM.Name);
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountRefRecipe.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRef.Name);
                }

                // When the entity formulates as concentrate but the target is a basis formula,
                // concentrate constraint types become their plain counterparts.
                if (Entity.FormulateAsConcentrate && !dropFormula.IsConcentrate)
                {
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountConcentrate.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Amount.Name);
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.Absolute.Name);
                }

                // With an evaporation factor within 1e-05 of 1, absolute recipe and concentrate
                // types become the amount variants. Types already mapped above, such as an
                // AbsoluteRecipe turned into Absolute, no longer match here.
                if (Math.Abs(dropFormula.EvaporationFactor - 1) < 1e-05)
                {
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteRecipe.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name);
                    materialConstraintsOfFormula.Where(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteConcentrate.Name)
                        .ForEach(x => x.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountConcentrate.Name);
                }

                // Reference comparison: these transfers run only when source and target are
                // different objects.
                if (dropFormula != formula)
                {
                    // Limits of sub-recipe materials can live on the entity as
                    // MainMaterialConstraints tied to a formula. The join matches them to the
                    // moved constraints by material alone, since both keys are built with
                    // concentrate false.
                    if (!FormulaHelper.IsMainFormula(Entity, formula))
                    {
                        var mains = Entity.MainMaterialConstraints.Where(x => x.FormulaTypedId == formula.GetTypedId()).Join(materialConstraintsOfFormula,
                            x => new MaterialConstraint(x.MaterialTypeName, x.Id, false).DomainKey,
                            x => new MaterialConstraint(x.MaterialTypeName, x.Id, false).DomainKey,
                            (mainMaterialConstraint, materialConstraint) => new
                            {
                                mainMaterialConstraint,
                                materialConstraint
                            }).ToList();
                        if (mains.Any())
                        {
                            // Into another sub-recipe the entity-level entries stay and are
                            // re-pointed to the drop formula's id. Into the main formula their
                            // type and limits are copied onto the constraint itself, and the
                            // entries are removed.
                            if (!FormulaHelper.IsMainFormula(Entity, dropFormula))
                            {
                                mains.ForEach(x => x.mainMaterialConstraint.FormulaId = dropFormula.Id);
                            }
                            else
                            {
                                mains.ForEach(x =>
                                {
                                    x.materialConstraint.ConstraintTypeName = x.mainMaterialConstraint.ConstraintTypeName;
                                    x.materialConstraint.Use = x.mainMaterialConstraint.Use;
                                    x.materialConstraint.Minimum = x.mainMaterialConstraint.Minimum;
                                    x.materialConstraint.Maximum = x.mainMaterialConstraint.Maximum;
                                    x.materialConstraint.LowerLimit = x.mainMaterialConstraint.LowerLimit;
                                    x.materialConstraint.UpperLimit = x.mainMaterialConstraint.UpperLimit;
                                    x.materialConstraint.RootMinimum = x.mainMaterialConstraint.RootMinimum;
                                    x.materialConstraint.RootMaximum = x.mainMaterialConstraint.RootMaximum;
                                });
                                Entity.MainMaterialConstraints.RemoveRange(mains.Select(x => x.mainMaterialConstraint));
                            }
                        }
                    }
                    else if (!FormulaHelper.IsMainFormula(Entity, dropFormula))
                    {
                        // Main formula to sub-recipe, the opposite direction: limits of main-type
                        // constraints are lifted into new entity-level MainMaterialConstraints for
                        // the drop formula. The constraint itself becomes AmountRecipe with every
                        // limit cleared.
                        materialConstraintsOfFormula
                            .Where(x => x.ConstraintType.IsMainConstraint())
                            .ForEach(materialConstraint =>
                            {
                                var newMainMaterialConstraint = new MainMaterialConstraint(materialConstraint.MaterialTypeName, materialConstraint.Id, materialConstraint.IsConcentrate,
                                    dropFormula.MaterialTypeName, dropFormula.Id)
                                {
                                    ConstraintTypeName = materialConstraint.ConstraintTypeName,
                                    Minimum = materialConstraint.Minimum,
                                    Maximum = materialConstraint.Maximum,
                                    LowerLimit = materialConstraint.LowerLimit,
                                    UpperLimit = materialConstraint.UpperLimit,
                                    RootMinimum = materialConstraint.RootMinimum,
                                    RootMaximum = materialConstraint.RootMaximum
                                };
                                Entity.MainMaterialConstraints.Add(newMainMaterialConstraint);

                                materialConstraint.ConstraintTypeName = BestmixFormulaMaterialConstraintType.AmountRecipe.Name;
                                materialConstraint.Minimum = materialConstraint.Maximum = materialConstraint.LowerLimit = materialConstraint.UpperLimit = materialConstraint.RootMinimum = materialConstraint.RootMaximum = null;
                            });
                    }
                }

                if (dropFormula != formula)
                {
                    // A Recipe source also drops its used main constraints for the moved
                    // materials, matched by typed id and concentrate flag.
                    if (formula is Domain.DomainObjects.Formulas.Recipe recipe)
                    {
                        recipe.UsedMainMaterialConstraints.RemoveRange(materialConstraintsOfFormula.Join(recipe.UsedMainMaterialConstraints, x => (x.MaterialTypedId, x.IsConcentrate), x => (x.MaterialTypedId, x.IsConcentrate), (_, y) => y).ToList());
                    }
                }

                // Move material infos if they exist
                if (dropFormula != formula)
                {
                    var fromFormula = FormulaHelper.IsMainFormula(Entity, formula) ? Entity : formula;
                    var toFormula = FormulaHelper.IsMainFormula(Entity, dropFormula) ? Entity : dropFormula;
                    // Only infos with a production minimum or step value are transferred. A main
                    // formula's infos are kept on Entity, so Entity stands in for it on either
                    // side, and the source key uses the source formula's concentrate flag.
                    var infosToUpdate = fromFormula.FormulaMaterialInfos
                        .Where(x => x.ProductionMinimum.HasValue || x.StepValue.HasValue)
                        .Join(materialConstraintsOfFormula,
                            x => x.DomainKey,
                            x => new MaterialConstraint(x.MaterialTypeName, x.Id, formula.IsConcentrate).DomainKey,
                            (x, y) => x)
                        .ToList();
                    if (infosToUpdate.Any())
                    {
                        var calculateCompositionAmountsCreator = new FormulaCalculateCompositionAmountsHelper(BusinessServices, formulaHelper);
                        foreach (var info in infosToUpdate)
                        {
                            // The target entry is keyed with the drop formula's concentrate flag
                            // and created empty when missing; both values are then moved, leaving
                            // nulls in the source entry.
                            var emptyMaterialInfo = new MaterialInfo(info.Id, info.MaterialTypeName, dropFormula.IsConcentrate);
                            var toMaterialInfo = toFormula.FormulaMaterialInfos.GetByDomainKey(emptyMaterialInfo.DomainKey);
                            if (toMaterialInfo == null)
                            {
                                toFormula.FormulaMaterialInfos.Add(emptyMaterialInfo);
                                toMaterialInfo = emptyMaterialInfo;
                            }

                            toMaterialInfo.ProductionMinimum = info.ProductionMinimum;
                            info.ProductionMinimum = null;

                            toMaterialInfo.StepValue = info.StepValue;
                            info.StepValue = null;
                        }
                    }
                }

                if (dropFormula != formula)
                {
                    // Main-formula entries in MainMaterialInfos carry a null formula, so null
                    // represents the main formula on either side.
                    NorrorelTypedId? formulaTypedId = FormulaHelper.IsMainFormula(Entity, formula) ? null : formula.GetTypedId();
                    NorrorelTypedId? dropFormulaTypedId = FormulaHelper.IsMainFormula(Entity, dropFormula) ? null : dropFormula.GetTypedId();
                    var mains = Entity.MainMaterialInfos.Where(x =>
                        x.FormulaTypedId == formulaTypedId && x.MaterialTypedId == materialArg.MaterialTypedId && x.IsConcentrate == materialArg.IsConcentrate).ToList();
                    var dropFormulaId = dropFormulaTypedId?.Id;
                    var dropTypeName = dropFormulaTypedId?.DomainTypeName;
                    // Removes target entries for this material first, so the re-pointed ones do
                    // not collide. Without setIsConcentrate the flag test compares an entry with
                    // itself and matches any flag; with it, only entries already on the target
                    // flag are removed.
                    Entity.MainMaterialInfos.RemoveAll(x => x.FormulaTypedId == dropFormulaTypedId && x.MaterialTypedId == materialArg.MaterialTypedId && x.IsConcentrate == (setIsConcentrate ? moveToIsConcentrate : x.IsConcentrate));
                    // Re-points the source entries to the target and, under setIsConcentrate, to
                    // its flag.
                    mains.ForEach(x =>
                    {
                        x.FormulaId = dropFormulaId;
                        x.FormulaTypeName = dropTypeName;
                        x.IsConcentrate = setIsConcentrate ? moveToIsConcentrate : x.IsConcentrate;
                    });
                }

                // Scrap values move only when the entity is a recipe base, and all scraps of the
                // material move regardless of concentrate flag.
                if (Entity is Domain.DomainObjects.Formulas.RecipeBase && dropFormula != formula)
                {
                    var fromFormula = FormulaHelper.IsMainFormula(Entity, formula) ? Entity : formula;
                    var toFormula = FormulaHelper.IsMainFormula(Entity, dropFormula) ? Entity : dropFormula;

                    var scrapsToTransfer = fromFormula.MaterialScrapValues
                        .Where(x => x.MaterialTypedId == materialArg.MaterialTypedId)
                        .ToList();

                    fromFormula.MaterialScrapValues.RemoveRange(scrapsToTransfer);
                    toFormula.MaterialScrapValues.AddRange(scrapsToTransfer);
                }

                // Flags the source formula as changed so later refresh steps include it.
                Entity.SetChangedSubFormula(formula.GetTypedId());

                var toRemove = formula.Composition.Where(x => x.MaterialTypedId == materialArg.MaterialTypedId && x.IsConcentrate == materialArg.IsConcentrate).ToList();
                // The clones are taken before the amount is zeroed below, so they keep the
                // original amounts that are restored in the drop formula near the end.
                var toAdd = NorrorelCloner.Clone(toRemove);
                compositionsToMove.AddRange(toAdd);

                if (setIsConcentrate)
                {
                    // Rewrites every clone collected so far, not only this material's; they all
                    // receive the same target flag.
                    compositionsToMove.ForEach(x => x.IsConcentrate = moveToIsConcentrate);
                }

                // Sets the material's main visual amount in the source to 0 through the shared
                // function before its composition rows are removed, so the source is recalculated
                // without the material.
                var setParameters = new FormulaSetMaterialValueArg(new FormulaMaterialArg(materialArg.MaterialParentFormulaTypedId, materialArg.MaterialTypedId, materialArg.IsConcentrate),
                    visualAmountMainKey, 0d, calculateEquations, calculateFinancialEquation, false);
                await ExecuteSharedFunction(SharedFunction.FormulaSetMaterialValue, Entity, setParameters);
                formula.Composition.RemoveRange(toRemove);

                // Subtracts the moved rows' reference values from the source with factor -1; the
                // flag enables the matching +1 correction on the drop formula later.
                correctReferenceValuesHelper.CorrectReferenceValues(Entity, formula, toRemove, toAdd, -1d, unitConverterComposition);
                referenceValuesCorrected = true;

                if (formula is Domain.DomainObjects.Formulas.RecipeBase recipeBase &&
                    dropFormula is Domain.DomainObjects.Formulas.RecipeBase dropRecipeBase &&
                    materialArg.MaterialTypedId.IsIngredient())
                {
                    // Dosing places follow a moved ingredient only when both formulas are recipe
                    // bases.
                    DosingPlaceHelper.MoveDosingPlaces(recipeBase, dropRecipeBase, materialArg.MaterialTypedId.Id, true, false);
                }
            }

            // Collected for every selected material, including those already in the drop formula,
            // so they all receive consecutive new sequences.
            droppedMaterialConstraints.AddRange(materialConstraintsOfFormula);
        }

        var sequence = -1;

        if (moveToMaterialTypedId != null)
        {
            // The insert position is the target material's sequence, looked up in the drop formula
            // first and otherwise among the constraints just moved; dropping after it adds 1.
            // Example: a target at 4 with moveBefore false gives 5.
            sequence = dropFormula.MaterialConstraints.Find(moveToMaterialTypedId, moveToIsConcentrate)?.Sequence ?? materialConstraints.FirstOrDefault(x => x.MaterialTypedId == moveToMaterialTypedId && x.IsConcentrate == moveToIsConcentrate)?.Sequence ?? -1;
            if (sequence >= 0 && !moveBefore)
            {
                sequence++;
            }
        }

        if (sequence < 0)
        {
            // Without a usable target the materials are appended; DefaultIfEmpty makes an empty
            // formula start at 0 + 1 = 1.
            sequence = dropFormula.MaterialConstraints.Select(x => x.Sequence).DefaultIfEmpty().Max() + 1;
        }

        var count = droppedMaterialConstraints.Count;
        // Opens a gap of count slots before the moved constraints are added. Example: with
        // sequences 1, 2 and 3, inserting two constraints at 2 moves 2 and 3 to 4 and 5, and the
        // dropped ones take 2 and 3 below.
        dropFormula.MaterialConstraints.Where(x => x.Sequence >= sequence).ToList().ForEach(x => x.Sequence += count);

        if (materialConstraints.Any())
        {
            // The moved constraints lose their enzyme type and the entity's ingredient cache is
            // cleared before they join the drop formula.
            materialConstraints.ForEach(x => x.EnzymeTypeName = EnzymeType.Unknown.Name);
            Entity.IngredientsCache = null;
            await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(dropFormula.CustomerId, materialConstraints);
            dropFormula.MaterialConstraints.AddRange(materialConstraints);
        }

        Entity.SetChangedSubFormula(dropFormula.GetTypedId());

        // Ordering by old sequence keeps their relative order; OrderBy is stable, so equal
        // sequences from different sources keep selection order.
        foreach (var material in droppedMaterialConstraints.OrderBy(x => x.Sequence))
        {
            material.Sequence = sequence++;
        }

        // SetMaterialConstraintsSequence runs on the drop formula here and on each distinct source
        // formula below, after all removals and insertions.
        formulaHelper.SetMaterialConstraintsSequence(dropFormula);

        movingMaterials.Select(x => x.MaterialParentFormulaTypedId).Where(x => x != dropFormula.GetTypedId()).Distinct().ForEach(x =>
        {
            var subRecipe = Entity.GetSelfOrSubFormula(x);
            formulaHelper.SetMaterialConstraintsSequence(subRecipe);
        });

        // Percentage amounts are used only when the target is the entity itself and it is
        // percentual; sub-recipes always take absolute amounts.
        var compositionAmountName = (moveToFormulaTypedId == Entity.GetTypedId() && Entity.IsPercentual ? BestmixAmountBase.Percentage : BestmixAmountBase.Absolute).Name;
        var compositionValues = compositionsToMove
            .Select(material =>
            {
                // New rows start with every amount at zero, with the target's concentrate flag and
                // evaporation factor; reference values come from the clone, and the real amount is
                // set again further down.
                var composition = new CompositionValue
                {
                    MaterialTypeName = material.MaterialTypeName,
                    Id = material.Id,
                    IsConcentrate = moveToIsConcentrate,
                    AmountBaseName = compositionAmountName,

                    AmountAbsolute = 0,
                    VisualAmountAbsoluteMain = 0,
                    VisualAmountAbsoluteDMMain = 0,
                    VisualAmountAbsoluteRefMain = 0,
                    VisualAmountAbsoluteRef = 0,
                    VisualAmountAbsolute = 0,
                    VisualAmountPercentage = 0,
                    VisualAmountPercentageDM = 0,
                    VisualAmountPercentageRef = 0,
                    VisualAmountPercentageExternalSum = 0,
                    VisualAmountPercentageDMMain = 0,
                    VisualAmountPercentageRefMain = 0,
                    VisualAmountPercentageMain = 0,
                    Sequence = material.Sequence,
                    EvaporationFactorConcentrate = dropFormula.EvaporationFactor,
                    IsActiveProduct = material.IsActiveProduct
                };
                composition.ReplaceReferenceValues(material);
                return composition;
            })
            .ToList();
        dropFormula.Composition.AddRange(compositionValues);
        if (referenceValuesCorrected)
        {
            // Adds the reference values to the drop formula with factor 1, the counterpart of the
            // -1 correction applied to each source.
            correctReferenceValuesHelper.CorrectReferenceValues(Entity, dropFormula, compositionValues, compositionValues, 1d, unitConverterComposition, true);
        }

        await overlaysHelper.SetIngredientOverlayDescriptionsForCustomer(dropFormula.CustomerId, compositionValues);

        SharedFormulaHelper.CleanupUnusedMaterials(Entity, true);

        await formulaHelper.RefreshFormulaRelatedData(Entity, true, true, false, false);

        // Restores each moved material's main visual amount in the drop formula from its clone,
        // which still holds the source value from before it was zeroed.
        foreach (var compositionValue in compositionsToMove)
        {
            var arg = new FormulaSetMaterialValueArg(new FormulaMaterialArg(moveToFormulaTypedId, NorrorelTypedId.Create(compositionValue.MaterialTypeName, compositionValue.Id), compositionValue.IsConcentrate),
                visualAmountMainKey, visualAmountMainKey == "VisualAmountAbsoluteMain" ? compositionValue.VisualAmountAbsoluteMain : compositionValue.VisualAmountPercentageMain,
                calculateEquations, calculateFinancialEquation, true);
            await ExecuteSharedFunction(SharedFunction.FormulaSetMaterialValue, Entity, arg);
        }

        var updateFormulaniRequired = false;
        // Updates each group gathered earlier; if any group reports a change, the entity's
        // included sub-recipes are refreshed afterwards.
        foreach (var top in relatedFormulasToUpdate)
        {
            if (await relatedFormulasHelper.UpdateRelatedFormulas(Entity, top, true, true))
            {
                updateFormulaniRequired = true;
            }
        }

        if (updateFormulaniRequired)
        {
            await new FormulaUpdateIncludedSubRecipesHelper(BusinessServices).UpdateIncludedSubRecipes(Entity, null);
        }

        var productionPropertiesHelper = new FormulaCalculateProductionPropertiesHelper(BusinessServices, Entity, Entity);
        // Recalculation on the whole entity follows: rounded weights, analysis, price data and
        // prices, visual amounts when needed, enzymes, and finally equations.
        await productionPropertiesHelper.CalculateRoundedWeights((Entity as Domain.DomainObjects.Formulas.RecipeBase)?.ApplyProductionParameters, false);

        var formulaCache = Entity.FormulaRelatedData.FormulaCache;
        await formulaHelper.CalculateAnalysis(Entity, formulaCache, FormulaHelper.CalculateAnalysisMode.Needed, true, false);

        var calculatePricesHelper = new FormulaCalculatePricesHelper(BusinessServices);
        await calculatePricesHelper.UpdatePriceData(Entity, true);
        await calculatePricesHelper.CalculatePrices(Entity, true, false, true, true, true);

        // Visual amounts are recomputed only after a sub-recipe update or when rounding factor or
        // threshold act as step value or production minimum.
        if (updateFormulaniRequired || formulaHelper.UseRoundingFactorAsStepValue(Entity, Entity) || formulaHelper.UseThresholdAsProductionMinimum(Entity, Entity))
        {
            var formulaCalculateCompositionAmountsHelper = new FormulaCalculateCompositionAmountsHelper(BusinessServices);
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsFormulaAndSubRecipes(Entity);
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsMain(Entity, formulaCache);
            await formulaCalculateCompositionAmountsHelper.CalculateVisualAmountsExternalSumFormula(Entity);
        }

        await formulaHelper.ApplyEnzymes(Entity, formulaCache);

        // Marks the optimization as invalid before equations run.
        formulaHelper.SetOptimizationInvalid(Entity);
        await formulaHelper.RunEquations(Entity, calculateEquations, calculateFinancialEquation);

        return FunctionResponse.Ok(new ExecutedFormulaFunctionResult((Entity.EvaluationEquationId.HasValue && calculateEquations)));
    }
}
