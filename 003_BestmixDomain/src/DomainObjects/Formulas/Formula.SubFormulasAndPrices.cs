using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.ExtraInformationValues;
using Bestmix.Domain.Dtos.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    ///     Represents the main formula these allow us to create and optimize instances of formulas
    /// </summary>
    public abstract partial class Formula
    {
        /// <summary>
        /// Gets or sets the entity lock group id.
        /// </summary>
        /// <value>
        /// The entity lock group id.
        /// </value>
        public int? EntityLockGroupId
        {
            get
            {
                return this._entityLockGroupId;
            }
            set
            {
                if ((object.Equals(this._entityLockGroupId, value) != true))
                {
                    this._entityLockGroupId = value;
                    NotifyOfPropertyChange("EntityLockGroupId");
                }
            }
        }

        /// <summary>
        /// Gets or sets the changed sub-formulas.
        /// </summary>
        /// <value> The subformula changes. </value>
        public SubFormulaChanges SubFormulaChanges
        {
            get
            {
                return this._subFormulaChanges;
            }
            set
            {
                if ((object.Equals(this._subFormulaChanges, value) != true))
                {
                    this._subFormulaChanges = value;
                    NotifyOfPropertyChange("SubFormulaChanges");
                }
            }
        }

        /// <summary>
        /// Remember a sub-recipe has been changed and needs syncing 
        /// </summary>
        public void SetChangedSubFormula(NorrorelTypedId formulaTypedId, bool notifyUserAboutChange = false,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Only ids of sub-recipes included in this formula are recorded; any other id,
            // including the formula's own, is ignored silently.
            var recipe = IncludedSubRecipes.Any(x => x.GetTypedId() == formulaTypedId);

            if (!recipe)
                return;

            // The caller name, file and line go into the change record so the origin of each
            // change can be traced.
            this.SubFormulaChanges.AddChange(formulaTypedId, notifyUserAboutChange, "SetChangedSubFormula called from "+ memberName, sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Syncs the changed sub-recipes based on cloned ids, so we don't save a 
        /// main recipe 
        /// </summary>
        public void SyncChangedSubFormulas()
        {
            // Mutates the passed set in place; the ToList calls build each batch of ids before
            // AddRange changes the set being queried.
            void Sync(HashSet<NorrorelTypedId> subRecipes)
            {
                // Adds the original id of every included clone whose own id is already in the set,
                // so a change recorded against a clone also marks the recipe it was cloned from. A
                // CloneFromId of 0 means the recipe is not a clone and is skipped.
                subRecipes.AddRange(IncludedSubRecipes.Where(x => x.CloneFromId != 0 &&subRecipes.Contains(x.GetTypedId())).Select(x => NorrorelTypedId.Create(x.GetTypedId().DomainType, x.CloneFromId)).ToList());
                // Runs after the step above and sees its additions. It adds the id of every
                // included clone whose original is in the set, so a change recorded against an
                // original also marks its clones. Each step is one pass over the list, so
                // clone-of-clone chains are not followed further.
                subRecipes.AddRange(IncludedSubRecipes.Where(x => x.CloneFromId != 0 &&subRecipes.Contains(NorrorelTypedId.Create(x.GetTypedId().DomainType, x.CloneFromId))).Select(x => x.GetTypedId()).ToList());
            }

            // Both sets are synced the same way, so a clone and its original stay together in the
            // save list and in the notify list.
            Sync(this.SubFormulaChanges.SubRecipesToSave);
            Sync(this.SubFormulaChanges.SubRecipesToNotifyUserAbout);
        }

        /// <summary>
        /// Remember multiple sub-recipes changed and needs syncing. 
        /// </summary>
        public void SetChangedSubFormulas(IEnumerable<NorrorelTypedId> formulaTypedIds, bool notifyUserAboutChange = false,
            [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
        {
            // Each id goes through the single-id overload, so the same inclusion filter applies
            // and unknown ids are dropped; an empty sequence records nothing.
            foreach (var formula in formulaTypedIds)
                this.SetChangedSubFormula(formula, notifyUserAboutChange, "SetChangedSubFormulas called from " + memberName,
                    sourceFilePath, sourceLineNumber);
        }

        /// <summary>
        /// Gets a TypedId and will return a subformula for the TypedId passed to the method
        /// </summary>
        public Formula GetSelfOrSubFormula(NorrorelTypedId formulaTypedId)
        {
            Ensure.NotNull(formulaTypedId,"");

            // When main formula optimized return main formula
            if (formulaTypedId == GetTypedId())
                return this;

            // Past the self check, only RecipeBase ids are accepted; any other domain type fails
            // here instead of returning null.
            Ensure.That(formulaTypedId.IsRecipeBase(),
                "Cannot get a SubRecipe for a TypedId that is not of type 'RecipeBase' (was '" +
                formulaTypedId.DomainTypeName + "')");

            // Null when the id is not among the included sub-formulas.
            var formula = GetSubFormula(formulaTypedId);

            return formula;
        }
        IDeclarationFormula IDeclarationMainFormula.GetSelfOrSubFormula(NorrorelTypedId formulaTypedId)
        {
            return GetSelfOrSubFormula(formulaTypedId);
        }

        public ICanOptimize GetSelfOrInclude(NorrorelTypedId norrorelTypedId)
        {
            return GetSelfOrSubFormula(norrorelTypedId);
        }

        public RecipeBase GetSubFormula(NorrorelTypedId formulaTypedId)
        {
            // Returns null when IncludedSubFormulas is null or holds no formula with this id.
            return IncludedSubFormulas?.FirstOrDefault(x => x.GetTypedId() == formulaTypedId);
        }

        public bool IsMain(ICanOptimize entity)
        {
            // A concentrate counts as main even when it is not this formula.
            return entity == this || entity.IsConcentrate;
        }

        /// <summary>
        /// Gets the evaporation factor.
        /// </summary>
        /// <param name="formula">The formula.</param>
        public double GetEvaporationFactor(Formula formula)
        {
            // The total factor is the product of every ancestor's factor and the formula's own.
            // Example: main 0.9, sub-recipe 0.8, target 0.95 gives 0.9 × 0.8 × 0.95 = 0.684.
            return this.GetParentEvaporationFactor(formula.GetTypedId()) * formula.EvaporationFactor;
        }

        /// <summary>
        /// Gets the evaporation factor.
        /// </summary>
        /// <param name="formulaTypedId">The formula typedId</param>
        public double GetParentEvaporationFactor(NorrorelTypedId formulaTypedId)
        {
            // This formula is the root, so its own parent factor is 1. The search starts with the
            // root's factor and the root already marked as visited.
            var me = GetTypedId();
            // When the id is not reached from any material constraint, the parent factor falls
            // back to 1.
            return formulaTypedId == me ? 
                1 : 
                this.GetParentEvaporationFactor(this.MaterialConstraints, formulaTypedId, this.EvaporationFactor, new HashSet<NorrorelTypedId> { me }) ?? 1d;
        }

        /// <summary>
        /// Gets the parent evaporation factor.
        /// </summary>
        private double? GetParentEvaporationFactor(
            MaterialConstraintCollection materialConstraints, 
            NorrorelTypedId formulaTypedId, 
            double evaporationFactor,
            HashSet<NorrorelTypedId> hash)
        {
            // Only constraints that point at a RecipeBase and match an included sub-formula are
            // followed; the join on typed id links each constraint to its recipe.
            foreach (var materialConstraintRecipePair in materialConstraints
                .Where(x => x.IsRecipeBase)
                .Join(
                    IncludedSubFormulas,
                    x => x.MaterialTypedId,
                    x => x.GetTypedId(),
                    (materialConstraint, recipe) => new { materialConstraint, recipe }))
            {
                // The evaporationFactor passed in is the product along the path down to the recipe
                // that holds these constraints. It is returned as-is when the target is found,
                // because the target's own factor is added by the caller.
                var parentNorrorelId = materialConstraintRecipePair.recipe.GetTypedId();

                // If this is the parent then return 
                if (parentNorrorelId == formulaTypedId)
                    return evaporationFactor;

                // If we haven't discovered this node, add it to the hash then traverse it
                if (hash.Add(parentNorrorelId))
                {
                    // Descends with the factor multiplied by this sub-recipe's factor. Example:
                    // path factor 0.9 and sub-recipe factor 0.8 pass 0.72 to the next level.
                    var result = this.GetParentEvaporationFactor(
                        materialConstraintRecipePair.recipe.MaterialConstraints,
                        formulaTypedId,
                        evaporationFactor * materialConstraintRecipePair.recipe.EvaporationFactor,
                        hash);

                    // Remove the node from the hash again
                    hash.Remove(parentNorrorelId);

                    // If the recursive call has a result, pass it up
                    if (result != null)
                        return result;
                }
            }

            // No parent matches the type, return null
            return null;
        }


        #region Report parameters

        /// <summary>
        /// Gets or sets the output parameters for reporting.  These are always shown in reports.
        /// </summary>
        public List<int> ReportParameterIds
        {
            get
            {
                return this._reportParameterIds;
            }

            set
            {
                // Compared by reference, so assigning the same list instance raises nothing, even
                // if its contents changed.
                if (Equals(this._reportParameterIds, value)) return;

                this._reportParameterIds = value;
                // The derived values property is raised together with the ids, so bound views
                // reload both.
                NotifyOfPropertyChange("ReportParameterValues");
                NotifyOfPropertyChange("ReportParameterIds");
            }
        }

        /// <summary>
        /// Gets or sets the input parameters for reporting.  These are always shown in reports.
        /// </summary>
        [FieldToken("Field_InputResultParameters")]
        public List<int> ReportInputParameterIds
        {
            get
            {
                return this._reportInputParameterIds;
            }

            set
            {
                // Compared by reference, like the other report lists.
                if (Equals(this._reportInputParameterIds, value)) return;

                this._reportInputParameterIds = value;
                NotifyOfPropertyChange("ReportInputParameterValues");
                NotifyOfPropertyChange("ReportInputParameterIds");
            }
        }


        /// <summary>
        /// Gets or sets the output parameters for reporting.  These are always shown in reports.
        /// </summary>
        public List<int> ReportResultParameterIds
        {
            get
            {
                return this._reportResultParameterIds;
            }

            set
            {
                // Compared by reference, like the other report lists.
                if (Equals(this._reportResultParameterIds, value)) return;

                this._reportResultParameterIds = value;
                NotifyOfPropertyChange("ReportResultParameterValues");
                NotifyOfPropertyChange("ReportResultParameterIds");
            }
        }

        /// <summary>
        /// Gets or sets the on-top parameters for reporting.  These are always shown in reports.
        /// </summary>
        public List<int> ReportParameterOnTopIds
        {
            get
            {
                return this._reportParameterOnTopIds;
            }

            set
            {
                // Compared by reference, like the other report lists.
                if (Equals(this._reportParameterOnTopIds, value)) return;

                this._reportParameterOnTopIds = value;
                NotifyOfPropertyChange("ReportParameterOnTopValues");
                NotifyOfPropertyChange("ReportParameterOnTopIds");
            }
        }

        public void ClearAlwaysShow()
        {
            // Resets the always-show flag on every composition line.
            Composition.ForEach(x => x.AlwaysShow = false);
        }

        #endregion

        #region Prices

        /// <summary>
        /// Gets or sets the prices.
        /// </summary>
        /// <value>
        /// The prices.
        /// </value>
        public OverwritableCollection<PriceData> Prices
        {
            get
            {
                return this._prices;
            }
            set
            {
                if ((object.Equals(this._prices, value) != true))
                {
                    this._prices = value;
                    NotifyOfPropertyChange("Prices");
                }
            }
        }

        /// <summary>
        /// Gets or sets the removed prices.
        /// </summary>
        /// <value>
        /// The removed prices.
        /// </value>
        public  List<PriceData> RemovedPrices
        {
            get
            {
                return this._removedPrices;
            }
            set
            {
                if ((object.Equals(this._removedPrices, value) != true))
                {
                    this._removedPrices = value;
                    NotifyOfPropertyChange("RemovedPrices");
                }
            }
        }

        /// <summary>
        /// Gets or sets the prices to revert.
        /// </summary>
        /// <value>
        /// The prices to revert.
        /// </value>
        public OverwritableCollection<PriceData> PricesToRevert
        {
            get
            {
                return this._pricesToRevert;
            }
            set
            {
                if ((object.Equals(this._pricesToRevert, value) != true))
                {
                    this._pricesToRevert = value;
                    NotifyOfPropertyChange("PricesToRevert");
                }
            }
        }

        /// <summary>
        /// Gets or sets the removed prices to revert.
        /// </summary>
        /// <value>
        /// The removed prices to revert.
        /// </value>
        public List<PriceData> RemovedPricesToRevert
        {
            get
            {
                return this._removedPricesToRevert;
            }
            set
            {
                if ((object.Equals(this._removedPricesToRevert, value) != true))
                {
                    this._removedPricesToRevert = value;
                    NotifyOfPropertyChange("RemovedPricesToRevert");
                }
            }
        }

        #endregion

        /// <summary>
        /// Gets or set whether this recipe needs to be saved as a clone.
        /// </summary>
        public bool NeedsClone
        {
            get
            {
                return this._needsClone;
            }

            set
            {
                // No notification when the value is unchanged.
                if (_needsClone == value) return;

                _needsClone = value;
                NotifyOfPropertyChange("NeedsClone");
            }
        }


        [DoNotSendToClient]
        public Dictionary<int, ProductionProperties> IngredientProductionPropertiesForFormulaSite
        {
            // A value set locally takes priority. When none is set, the value comes from
            // FormulaRelatedData, and it is null if that is also null.
            get { return _ingredientProductionPropertiesForFormulaSite??FormulaRelatedData?.IngredientProductionPropertiesForFormulaSite; }
            set
            {
                // Setting null removes the override and restores the fallback to
                // FormulaRelatedData.
                if (Equals(_ingredientProductionPropertiesForFormulaSite, value)) return;

                _ingredientProductionPropertiesForFormulaSite = value;
                NotifyOfPropertyChange("IngredientProductionPropertiesForFormulaSite");
            }
        }

        [DoNotSendToClient]
        public Dictionary<int, ProductionProperties> RecipeProductionPropertiesForFormulaSite
        {
            // Uses the same override-then-fallback rule as the ingredient properties.
            get { return _recipeProductionPropertiesForFormulaSite??FormulaRelatedData?.RecipeProductionPropertiesForFormulaSite; }
            set
            {
                if (Equals(_recipeProductionPropertiesForFormulaSite, value)) return;

                _recipeProductionPropertiesForFormulaSite = value;
                NotifyOfPropertyChange("RecipeProductionPropertiesForFormulaSite");
            }
        }

        [DoNotSendToClient]
        public Dictionary<int, ProductionProperties> ProductProductionPropertiesForFormulaSite
        {
            // Uses the same override-then-fallback rule as the ingredient properties.
            get { return _productProductionPropertiesForFormulaSite??FormulaRelatedData?.ProductProductionPropertiesForFormulaSite; }
            set
            {
                if (Equals(_productProductionPropertiesForFormulaSite, value)) return;

                _productProductionPropertiesForFormulaSite = value;
                NotifyOfPropertyChange("ProductProductionPropertiesForFormulaSite");
            }
        }

        [DoNotSendToClient]
        public Dictionary<string, ProductionProperties> CustomerProductionProperties
        {
            // Keyed by string, unlike the site dictionaries, and uses the same
            // override-then-fallback rule.
            get { return _customerProductionProperties??FormulaRelatedData?.CustomerProductionProperties; }
            set
            {
                if (Equals(_customerProductionProperties, value)) return;

                _customerProductionProperties = value;
                NotifyOfPropertyChange("CustomerProductionProperties");
            }
        }

        #region Parameter results

        /// <summary>
        /// Gets or sets the visual total weight on top.
        /// </summary>
        /// <value>
        /// The visual total weight.
        /// </value>
        public ExtraInformationTypedValue VisualTotalWeightOnTop
        {
            get
            {
                return _visualTotalWeightOnTop;
            }
            set
            {
                if (Equals(_visualTotalWeightOnTop, value)) return;

                _visualTotalWeightOnTop = value;
                // The derived report total weight depends on this value, so it is notified too.
                NotifyOfPropertyChange("ReportTotalWeight");
                NotifyOfPropertyChange("VisualTotalWeightOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual net weight on top.
        /// </summary>
        /// <value>
        /// The visual net weight.
        /// </value>
        public ExtraInformationTypedValue VisualNetWeightOnTop
        {
            get
            {
                return _visualNetWeightOnTop;
            }
            set
            {
                if (Equals(_visualNetWeightOnTop, value)) return;

                _visualNetWeightOnTop = value;
                NotifyOfPropertyChange("VisualNetWeightOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual basis weight on top.
        /// </summary>
        /// <value>
        /// The visual basis weight.
        /// </value>
        public ExtraInformationTypedValue VisualBasisWeightOnTop
        {
            get
            {
                return _visualBasisWeightOnTop;
            }
            set
            {
                if (Equals(_visualBasisWeightOnTop, value)) return;

                _visualBasisWeightOnTop = value;
                NotifyOfPropertyChange("VisualBasisWeightOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual concentrate weight on top.
        /// </summary>
        /// <value>
        /// The visual concentrate amount.
        /// </value>
        public ExtraInformationTypedValue VisualConcentrateWeightOnTop
        {
            get
            {
                return _visualConcentrateWeightOnTop;
            }
            set
            {
                if (Equals(_visualConcentrateWeightOnTop, value)) return;

                _visualConcentrateWeightOnTop = value;
                NotifyOfPropertyChange("VisualConcentrateWeightOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual total amount on top.
        /// </summary>
        /// <value>
        /// The visual total amount.
        /// </value>
        public ExtraInformationTypedValue VisualTotalAmountOnTop
        {
            get
            {
                return _visualTotalAmountOnTop;
            }
            set
            {
                if (Equals(_visualTotalAmountOnTop, value)) return;

                _visualTotalAmountOnTop = value;
                // Both report total amount and report total batch derive from this value.
                NotifyOfPropertyChange("ReportTotalAmount");
                NotifyOfPropertyChange("ReportTotalBatch");
                NotifyOfPropertyChange("VisualTotalAmountOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual basis amount on top.
        /// </summary>
        /// <value>
        /// The visual basis amount.
        /// </value>
        public ExtraInformationTypedValue VisualBasisAmountOnTop
        {
            get
            {
                return _visualBasisAmountOnTop;
            }
            set
            {
                if (Equals(_visualBasisAmountOnTop, value)) return;

                _visualBasisAmountOnTop = value;
                NotifyOfPropertyChange("VisualBasisAmountOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual concentrate amount on top.
        /// </summary>
        /// <value>
        /// The visual concentrate amount.
        /// </value>
        public ExtraInformationTypedValue VisualConcentrateAmountOnTop
        {
            get
            {
                return _visualConcentrateAmountOnTop;
            }
            set
            {
                if (Equals(_visualConcentrateAmountOnTop, value)) return;

                _visualConcentrateAmountOnTop = value;
                NotifyOfPropertyChange("VisualConcentrateAmountOnTop");
            }
        }
                
        /// <summary>
        /// Left out of JSON serialization, unlike the other on-top values.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue PricelistOnTop
        {
            get
            {
                return _pricelistOnTop;
            }
            set
            {
                if (Equals(_pricelistOnTop, value)) return;

                _pricelistOnTop = value;
                NotifyOfPropertyChange("PricelistOnTop");
            }
        }

        /// <summary>
        /// Left out of JSON serialization, like PricelistOnTop.
        /// </summary>
        [JsonIgnore]
        public ExtraInformationTypedValue ConcentratePricelistOnTop
        {
            get
            {
                return _concentratePricelistOnTop;
            }
            set
            {
                if (Equals(_concentratePricelistOnTop, value)) return;

                _concentratePricelistOnTop = value;
                NotifyOfPropertyChange("ConcentratePricelistOnTop");
            }
        }
        
        /// <summary>
        /// Gets or sets the visual total price on top.
        /// </summary>
        /// <value>
        /// The visual total price.
        /// </value>
        public ExtraInformationTypedValue VisualTotalPriceOnTop
        {
            get
            {
                return _visualTotalPriceOnTop;
            }
            set
            {
                if (Equals(_visualTotalPriceOnTop, value)) return;

                _visualTotalPriceOnTop = value;
                NotifyOfPropertyChange("VisualTotalPriceOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual basis price on top.
        /// </summary>
        /// <value>
        /// The visual basis price.
        /// </value>
        public ExtraInformationTypedValue VisualBasisPriceOnTop
        {
            get
            {
                return _visualBasisPriceOnTop;
            }
            set
            {
                if (Equals(_visualBasisPriceOnTop, value)) return;

                _visualBasisPriceOnTop = value;
                NotifyOfPropertyChange("VisualBasisPriceOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual concentrate price on top.
        /// </summary>
        /// <value>
        /// The visual concentrate price.
        /// </value>
        public ExtraInformationTypedValue VisualConcentratePriceOnTop
        {
            get
            {
                return _visualConcentratePriceOnTop;
            }
            set
            {
                if (Equals(_visualConcentratePriceOnTop, value)) return;

                _visualConcentratePriceOnTop = value;
                NotifyOfPropertyChange("VisualConcentratePriceOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual price per reference nutrient on top.
        /// </summary>
        /// <value>
        /// The visual price per reference nutrient.
        /// </value>
        public ExtraInformationTypedValue VisualPricePerReferenceNutrientOnTop
        {
            get
            {
                return _visualPricePerReferenceNutrientOnTop;
            }
            set
            {
                if (Equals(_visualPricePerReferenceNutrientOnTop, value)) return;

                _visualPricePerReferenceNutrientOnTop = value;
                // The derived report value is notified so that it refreshes along with this one.
                NotifyOfPropertyChange("ReportPricePerReferenceNutrient");
                NotifyOfPropertyChange("VisualPricePerReferenceNutrientOnTop");
            }
        }

        /// <summary>
        /// Gets or sets the visual total price per reference nutrient on top.
        /// </summary>
        /// <value>
        /// The visual total price per reference nutrient.
        /// </value>
        public ExtraInformationTypedValue VisualTotalPricePerReferenceNutrientOnTop
        {
            get
            {
                return _visualTotalPricePerReferenceNutrientOnTop;
            }
            set
            {
                if (Equals(_visualTotalPricePerReferenceNutrientOnTop, value)) return;

                _visualTotalPricePerReferenceNutrientOnTop = value;
                // The derived report value is notified so that it refreshes along with this one.
                NotifyOfPropertyChange("ReportTotalPricePerReferenceNutrient");
                NotifyOfPropertyChange("VisualTotalPricePerReferenceNutrientOnTop");
            }
        }
        #endregion
    }
}
