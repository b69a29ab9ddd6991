using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.Exceptions;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Trackers.Formula;
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.Helpers.Formulas
{
    /// <summary>
    /// Maintains the entity's own-material dictionary. It is keyed by (material, parent formula)
    /// and holds (isOwnMaterial, isMainFormulaOwnMaterial).
    /// </summary>
    public sealed class OwnMaterialsHelper
    {
        public bool HasChanges { get; private set; }

        private readonly Formula _entity;

        private readonly Customer _mainFormulaCustomer;

        public OwnMaterialsHelper(Customer mainFormulaCustomer, Formula entity, bool recalculateOwnMaterials = false)
        {
            _mainFormulaCustomer = mainFormulaCustomer;
            _entity = entity;

            if (recalculateOwnMaterials)
            {
                RecalculateOwnMaterials();
            }
            else
            {
                // This builds default values only and keeps no user flags from the existing
                // dictionary, unlike RecalculateOwnMaterials.
                _entity.OwnMaterialValuesDictionary = GetOwnMaterialsDictionary();
            }
        }

        public OwnMaterialsHelper(Customer mainFormulaCustomer, Formula entity, List<CompositionValueWithCustomerSite> unmixedComposition)
        {
            _mainFormulaCustomer = mainFormulaCustomer;
            _entity = entity;
            _entity.OwnMaterialValuesDictionary = GetOwnMaterialsDictionary(unmixedComposition);
        }

        /// <summary>
        /// This leaves the dictionary untouched and sets no main formula customer.
        /// </summary>
        public OwnMaterialsHelper(Formula entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// Retrieves a list of own material linked data associated with a specific material identifier and parent customer.
        /// </summary>
        /// <param name="materialTypedId">The typed identifier of the material for which linked own materials are to be retrieved. Cannot be <see langword="null"/>.</param>
        /// <param name="parentFormulaCustomerId">The customer identifier of the parent formula that is being itterated. Used to filter results to those belonging to the specified parent customer.</param>
        /// <returns>A list of tuples, each containing two boolean flags representing properties of the linked own materials. The list will be empty if no matching materials are found.</returns>
        public List<(bool isOwnMaterial, bool isMainFormulaOwnMaterial)> GetLinkedOwnMaterials(NorrorelTypedId materialTypedId, int parentFormulaCustomerId)
        {
            // Rows are matched on the material and on the customer of their parent formula, so
            // rows from different sub formulas of the same customer all match.
            return _entity.OwnMaterialValuesDictionary
                .Where(x => x.Key.materialTypedId == materialTypedId && _entity.GetSelfOrSubFormula(x.Key.parentFormulaTypedId)?.CustomerId == parentFormulaCustomerId)
                .Select(x => x.Value)
                .ToList();
        }

        public List<(int materialId, bool isOwnMaterial)> GetCustomerOwnMaterialValuesWithIds()
        {
            return _entity.OwnMaterialValuesDictionary
                .Where(x => _entity.GetSelfOrSubFormula(x.Key.parentFormulaTypedId)?.CustomerId != -1)
                .Select(x => (x.Key.materialTypedId.Id, x.Value.Item1))
                .ToList();
        }

        public void RecalculateOwnMaterials()
        {
            var newDictionary = GetOwnMaterialsDictionary();
            if (newDictionary == null)
            {
                _entity.OwnMaterialValuesDictionary = newDictionary;
                return;
            }

            // The keys are copied with ToList so that values can be overwritten inside the loop
            // without changing the collection being enumerated.
            foreach (var (materialTypedId, parentFormulaTypedId) in newDictionary.Keys.ToList())
            {
                var customerId = _entity.GetSelfOrSubFormula(parentFormulaTypedId).CustomerId;
                // This reads the dictionary currently on the entity, not newDictionary. Flags the
                // user already set are carried over to the freshly built keys. The entity's
                // dictionary must therefore only be replaced after this loop.
                var linkedOwnMaterials = GetLinkedOwnMaterials(materialTypedId, customerId);

                if (linkedOwnMaterials.Any())
                {
                    // When several existing rows match the same material and customer, the first
                    // one decides. All rows of one customer are expected to hold the same flags.
                    newDictionary[(materialTypedId, parentFormulaTypedId)] = (linkedOwnMaterials.First().isOwnMaterial,
                        linkedOwnMaterials.First().isMainFormulaOwnMaterial);
                }
            }

            // This is assigned last on purpose. Replacing it earlier would make
            // GetLinkedOwnMaterials read only the default values just built.
            _entity.OwnMaterialValuesDictionary = newDictionary;
        }

        public (bool isOwnMaterial, bool isMainFormulaOwnMaterial) GetOwnMaterialValue((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key)
        {
            if (key.materialTypedId == null || key.parentFormulaTypedId == null)
            {
                throw new NorrorelException(NorrorelExceptionCode.Internal, $"key ({key.materialTypedId}, {key.parentFormulaTypedId}) cannot be null.");
            }

            if (TryGetOwnMaterialLinkedKey(key, out var linkedKey))
            {
                return _entity.OwnMaterialValuesDictionary[linkedKey];
            }

            // When no row exists, the material counts as not own and as a main-formula own
            // material. This is the same pair that is stored for a parent whose customer id is -1.
            return (false, true);
        }
        #region Helper functions to manage _entity.OwnMaterialValuesDictionary

        /// <summary>
        /// Attempts to retrieve the linked key for an own material based on the specified original key and formula type.
        /// </summary>
        /// <remarks>This method checks several conditions to determine the appropriate linked key,
        /// including whether the parent formula ID is greater than zero, whether the material is present in the linked
        /// formula, and whether specific ingredient matching is required.  If no suitable linked key is found, the method
        /// returns <see langword="false"/> and sets  <paramref name="linkedKey"/> to its default value.</remarks>
        /// <param name="originalKey">The original key consisting of a material ID and a parent formula ID.</param>
        /// <param name="linkedKey">When the method returns, contains the linked key associated with the specified material and parent formula,
        /// if one exists; otherwise, the default value of <see cref="System.ValueTuple{T1, T2}"/>.</param>
        /// <returns><see langword="true"/> if a linked key is found and <see cref="_entity.OwnMaterialValuesDictionary"/> contains it; otherwise,
        /// <see langword="false"/>.</returns>
        private bool TryGetOwnMaterialLinkedKey((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) originalKey, out (NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) linkedKey)
        {
            var keyAdded = false;
            linkedKey = default;

            // check 1: if the parent formula ID is greater than 0, no linked formula exists, and we can return the current invalid key
            if (originalKey.parentFormulaTypedId.Id > 0)
            {
                linkedKey = originalKey;
                if (_entity.OwnMaterialValuesDictionary.ContainsKey(linkedKey))
                {
                    // return original key. Otherwise, it would return the key for an own material
                    keyAdded = true;
                }
            }
            else
            {
                // check if there is a linked formula for the parent formula ID
                var linkedFormula = GetLinkedFormula(originalKey.parentFormulaTypedId) ?? GetLinkedFormulaForConcentrate(originalKey.materialTypedId, originalKey.parentFormulaTypedId, true);

                if (linkedFormula != null)
                {
                    // if so, we need to compare with a possibly stored linked key
                    linkedKey = (originalKey.materialTypedId, linkedFormula.GetTypedId());

                    if (_entity.OwnMaterialValuesDictionary.ContainsKey(linkedKey))
                    {
                        keyAdded = true;
                    }
                }
            }

            return keyAdded;
        }

        public void AddIngredientsToOwnMaterialDictionary(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId addedParentFormulaTypedId = null)
        {
            if (materialTypedId == null || parentFormulaTypedId == null)
            {
                return;
            }

            if (addedParentFormulaTypedId == null)
            {
                addedParentFormulaTypedId = parentFormulaTypedId;
            }

            // only raw materials and recipes can be own materials for sub formulas
            var addOwnMaterial = GetLinkedFormula(addedParentFormulaTypedId) != null;

            // if the material is an ingredient, we add it to the dictionary and continue to the next item in the composition
            if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                AddIngredientToOwnMaterialDictionary(materialTypedId, parentFormulaTypedId, addOwnMaterial);
            }
            // if the material is a recipe, we need to recurse to get all ingredients in the recipe
            else
            {
                // The cast assumes that any non-ingredient material is a recipe included as a sub
                // formula of this entity.
                foreach (var compositionValue in ((Formula)_entity.GetSubFormula(materialTypedId)).Composition)
                {
                    if (compositionValue.IsIngredient)
                    {
                        // Ingredients of a nested recipe are keyed under that recipe's id, not
                        // under the formula the recipe was added to.
                        AddIngredientToOwnMaterialDictionary(compositionValue.MaterialTypedId, materialTypedId, addOwnMaterial);
                    }
                    else if (compositionValue.IsRecipeBase)
                    {
                        // we need to recursively go through all other recipes.
                        AddIngredientsToOwnMaterialDictionary(compositionValue.MaterialTypedId, materialTypedId, addedParentFormulaTypedId);
                    }
                }
            }
        }

        // this method removes all ingredients from the OwnMaterialValuesDictionary of the material being removed
        public void RemoveIngredientsFromOwnMaterialDictionary(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, NorrorelTypedId removedParentFormulaTypedId = null)
        {
            if (materialTypedId == null || parentFormulaTypedId == null)
            {
                return;
            }

            if (removedParentFormulaTypedId == null)
            {
                removedParentFormulaTypedId = parentFormulaTypedId;
            }

            // only raw materials and recipes can be own materials for sub formulas
            var removeOwnMaterial = GetLinkedFormula(removedParentFormulaTypedId) != null;

            // if the material is an ingredient, we remove it from the dictionary and continue to the next item in the composition
            if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                RemoveIngredientFromOwnMaterialDictionary(materialTypedId, parentFormulaTypedId, removeOwnMaterial);
            }
            // if the material is a recipe, we need to recurse to get all ingredients in the recipe
            else
            {
                foreach (var compositionValue in ((Formula)_entity.GetSubFormula(materialTypedId)).Composition)
                {
                    if (compositionValue.IsIngredient)
                    {
                        RemoveIngredientFromOwnMaterialDictionary(compositionValue.MaterialTypedId, materialTypedId, removeOwnMaterial);
                    }
                    else if (compositionValue.IsRecipeBase)
                    {
                        // we need to recursively go through all other recipes.
                        RemoveIngredientsFromOwnMaterialDictionary(compositionValue.MaterialTypedId, materialTypedId, removedParentFormulaTypedId);
                    }
                }
            }
        }

        // this method is used to update the own material value of a material in the dictionary in SF up
        public void UpdateOwnMaterial((NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId) key, bool isOwnMaterial)
        {
            if (key.materialTypedId == null || key.parentFormulaTypedId == null)
            {
                return;
            }

            // first check if the key is present
            var keyToUpdate = TryGetOwnMaterialLinkedKey(key, out var linkedKey) ? linkedKey : throw new NorrorelException(NorrorelExceptionCode.Internal, $"key ({key.materialTypedId}, {key.parentFormulaTypedId}) or any linked keys are not present in the _entity.OwnMaterialValuesDictionary.");

            // The formula is marked dirty before the write, so the change is tracked even if it
            // does not alter the stored value.
            HasChanges = true;
            _entity.ChangeManagement.FormulaChanges.MakeDirty(SingleFormulaChanges.OwnMaterialValueChanged);
            var mainFormulaOwnMaterialValue = _entity.OwnMaterialValuesDictionary[linkedKey].Item2;
            // Only isOwnMaterial changes here. The isMainFormulaOwnMaterial flag stored with the
            // row is kept as it was.
            _entity.OwnMaterialValuesDictionary[linkedKey] = (isOwnMaterial, mainFormulaOwnMaterialValue);
        }

        // this method is used to update the own material value of an ingredient. Should be used on move and tries not to use the ViewModel structure.
        public void SyncOwnMaterialsAfterMovingMaterial(NorrorelTypedId movedMaterialTypedId, NorrorelTypedId movedParentFormulaTypedId, NorrorelTypedId onDroppedMaterialTypedId, NorrorelTypedId onDroppedParentFormulaTypedId, bool isDroppedOnRecipe, bool isMovedViaDragDrop)
        {
            if (movedMaterialTypedId == null || movedParentFormulaTypedId == null || onDroppedMaterialTypedId == null || onDroppedParentFormulaTypedId == null)
            {
                return;
            }

            // only raw materials and recipes can be own materials for sub formulas
            if (movedMaterialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                var newParentFormulaTypedId = onDroppedParentFormulaTypedId;
                // Dropping onto a recipe makes that recipe the new parent. Otherwise the
                // ingredient keeps the parent of the drop target.
                if (isDroppedOnRecipe)
                {
                    newParentFormulaTypedId = onDroppedMaterialTypedId;
                }

                // A drag-and-drop move always removes the row under the old parent, even when the
                // old parent has a linked formula.
                var removeOwnMaterial = isMovedViaDragDrop || GetLinkedFormula(movedParentFormulaTypedId) != null;
                var addOwnMaterial = GetLinkedFormula(newParentFormulaTypedId) != null;

                // The row is removed before it is added, so a move within the same parent ends
                // with a row that was recalculated from the linked rows of that customer.
                RemoveIngredientFromOwnMaterialDictionary(movedMaterialTypedId, movedParentFormulaTypedId, removeOwnMaterial);
                AddIngredientToOwnMaterialDictionary(movedMaterialTypedId, newParentFormulaTypedId, addOwnMaterial);
            }
        }

        public bool IsOwnMaterial(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId)
        {
            // only raw materials and recipes can be own materials for sub formulas
            if (materialTypedId.DomainTypeName == BestmixDomainType.Ingredient.Name)
            {
                var ownMaterialValue = GetOwnMaterialValue((materialTypedId, parentFormulaTypedId));

                if (ownMaterialValue.isOwnMaterial)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Helper functions to manage _entity.OwnMaterialValuesDictionary

        #region Helper functions for AddIngredients/RemoveIngredients

        /// <summary>
        /// Retrieves the linked formula associated with the specified parent formula ID.
        /// </summary>
        /// <remarks>The method searches for a linked formula that shares the same code, site, customer,
        /// and version as the formula identified by the specified parent formula ID, excluding the formula itself.</remarks>
        /// <param name="parentFormulaTypedId">The typed ID of the parent formula. This parameter must not be null.</param>
        /// <returns>A <see cref="Formula"/> object representing the linked formula if one exists; otherwise, <see langword="null"/>.</returns>
        private Formula GetLinkedFormula(NorrorelTypedId parentFormulaTypedId)
        {
            var formula = _entity.GetSelfOrSubFormula(parentFormulaTypedId);

            // A linked formula is another included sub formula with the same subtype, code, site,
            // customer and version but a different id.
            return _entity.IncludedSubFormulas.FirstOrDefault(x =>
            x.Id != formula.Id && x.DomainSubTypeName == formula.DomainSubTypeName && x.Code == formula.Code && x.SiteId == formula.SiteId && x.CustomerId == formula.CustomerId && x.Version == formula.Version);
        }

        /// <summary>
        /// Retrieves the linked formula for a concentrate material based on the specified material and parent formula identifiers.
        /// </summary>
        /// <remarks>This method determines whether a linked formula exists for a concentrate material by
        /// evaluating the parent formula's composition and its relationship to the main formula. If the parent formula is
        /// the same as the main formula, the method checks all sub-formulas for a match. If the parent formula is a
        /// sub-formula, it checks for forward and backward connections to identify the linked formula.</remarks>
        /// <param name="materialTypedId">The typed identifier of the material to search for in the linked formula's composition. Cannot be <see
        /// langword="null"/>.</param>
        /// <param name="parentFormulaTypedId">The typed identifier of the parent formula to evaluate for potential linked formulas. Cannot be <see
        /// langword="null"/>.</param>
        /// <param name="noIngredientMatchRequired">If <see langword="true"/>, allows the method to return a linked formula without requiring the specified
        /// material to exist in the linked formula's composition. If <see langword="false"/>, the method requires the
        /// material to be present in the composition to return a linked formula.</param>
        /// <returns>A <see cref="Formula"/> object representing the linked formula if one exists and meets the specified
        /// criteria; otherwise, <see langword="null"/>.</returns>
        private Formula GetLinkedFormulaForConcentrate(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, bool noIngredientMatchRequired = false)
        {
            Formula linkedFormulaEntity = null;
            // True only when the formula is formulated as a concentrate and either has no
            // concentrate recipe or that recipe belongs to the same customer as this formula. In
            // every other case no concentrate link is looked for and the method returns null.
            var condition = !(!_entity.FormulateAsConcentrate || (_entity.ConcentrateRecipeId.HasValue && _entity.ConcentrateRecipe.CustomerId != _entity.CustomerId));
            if (!condition)
            {
                return linkedFormulaEntity;
            }

            // check 2. if parent id = opened formula.id, check all sub formulas for linked formula.
            // For example, check for material in recipe which was added to concentrate from SF left or SF right.
            var concentrateFormula = _entity.IncludedSubFormulas.FirstOrDefault(x => x.Id == parentFormulaTypedId.Id);

            // Both checks can match. The later check, on the main formula's id, wins only by
            // setting the same result.
            if (concentrateFormula != null && concentrateFormula.IsConcentrate)
            {
                if (noIngredientMatchRequired || _entity.Composition.Any(x => x.MaterialTypedId == materialTypedId))
                {
                    linkedFormulaEntity = _entity;
                }
            }

            if (parentFormulaTypedId.Id == _entity.GetTypedId().Id)
            {
                // When no included sub formula is a concentrate, no link is made in this branch.
                var recipe = _entity.IncludedSubFormulas.FirstOrDefault(x =>
                    x.IsConcentrate); // remember, a concentrate sf can only contain one recipe!
                if (recipe != null && (noIngredientMatchRequired || recipe.Composition.Any(x => x.MaterialTypedId == materialTypedId)))
                {
                    linkedFormulaEntity = _entity;
                }
            }

            return linkedFormulaEntity;
        }

        private void RemoveIngredientFromOwnMaterialDictionary(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, bool alwaysRemoveOwnMaterial)
        {
            // Both lookups are needed. A matching code, site, customer and version link is tried
            // first, and the concentrate link only when there is none.
            var linkedFormula = GetLinkedFormula(parentFormulaTypedId) ?? GetLinkedFormulaForConcentrate(materialTypedId, parentFormulaTypedId); // make sure to always have the correct linked formula when removing an ingredient
            if (linkedFormula == null)
            {
                // With no linked formula, the row is always removed. With a linked formula, it is
                // removed only when asked, because the row may still be in use by the linked copy.
                var parentFormulaId = parentFormulaTypedId.Id > 0 ? parentFormulaTypedId : _entity.GetTypedId();
                _entity.OwnMaterialValuesDictionary.Remove((materialTypedId, parentFormulaId));
            }
            else if (alwaysRemoveOwnMaterial)
            {
                var parentFormulaId = parentFormulaTypedId.Id > 0 ? parentFormulaTypedId : linkedFormula.GetTypedId();
                _entity.OwnMaterialValuesDictionary.Remove((materialTypedId, parentFormulaId));
            }
        }

        private void AddIngredientToOwnMaterialDictionary(NorrorelTypedId materialTypedId, NorrorelTypedId parentFormulaTypedId, bool alwaysAddOwnMaterial)
        {
            if (materialTypedId == null || parentFormulaTypedId == null)
            {
                return;
            }

            var customerId = _entity.GetSelfOrSubFormula(parentFormulaTypedId).CustomerId;
            var linkedOwnMaterials = GetLinkedOwnMaterials(materialTypedId, customerId);

            // Example: with no existing row, a parent customer id of 5 and the material listed in
            // the main customer's own materials, the value is (true, false). A customer id of -1
            // always gives (false, true).
            var ownMaterialValue = linkedOwnMaterials.Any()
                ? (linkedOwnMaterials.First().isOwnMaterial,
                    linkedOwnMaterials.First().isMainFormulaOwnMaterial) // get the first value from existing rows of the same customer.
                : (customerId != -1 && _mainFormulaCustomer.OwnMaterials.EntityIds.Any(x => x == materialTypedId.Id), customerId == -1);

            var linkedFormula = GetLinkedFormula(parentFormulaTypedId) ?? GetLinkedFormulaForConcentrate(materialTypedId, parentFormulaTypedId);
            // When the concentrate recipe belongs to another customer, even a parent without a
            // linked formula goes through the alwaysAddOwnMaterial branch below.
            var condition2 = _entity.ConcentrateRecipeId.HasValue && _entity.ConcentrateRecipe.CustomerId != _entity.CustomerId;

            if (linkedFormula == null && !condition2)
            {
                // A non-positive parent id is stored under the main formula's id, which matches
                // the keys that GetOwnMaterialsDictionary creates.
                var parentFormulaId = parentFormulaTypedId.Id > 0 ? parentFormulaTypedId : _entity.GetTypedId();
                // Adding an existing key is skipped. The first value stored for a key is kept, and
                // a repeated add is a no-op.
                if (_entity.OwnMaterialValuesDictionary.ContainsKey((materialTypedId, parentFormulaId)))
                {
                    return;
                }

                _entity.OwnMaterialValuesDictionary.Add((materialTypedId, parentFormulaId), ownMaterialValue);
            }
            else if (alwaysAddOwnMaterial)
            {
                // Rows for an unsaved parent are filed under the linked formula's id, so both
                // copies share one row.
                var parentFormulaId = parentFormulaTypedId.Id > 0 ? parentFormulaTypedId : linkedFormula.GetTypedId();
                if (_entity.OwnMaterialValuesDictionary.ContainsKey((materialTypedId, parentFormulaId)))
                {
                    return;
                }

                _entity.OwnMaterialValuesDictionary.Add((materialTypedId, parentFormulaId), ownMaterialValue);
            }
        }

        #endregion Helper functions for AddIngredients/RemoveIngredients

        #region Create OwnMaterial Dictionary

        private OwnMaterialsDictionary GetOwnMaterialsDictionary()
        {
            // No customer, or a customer id of -1, gives a null dictionary rather than an empty
            // one.
            if (_mainFormulaCustomer == null || _entity.CustomerId == -1)
            {
                return null;
            }

            var dictionary = new OwnMaterialsDictionary();

            // Distinct keeps an ingredient that appears on several composition lines from
            // producing a duplicate key.
            foreach (var materialTypedId in _entity.Composition.Where(compositionValue => compositionValue.IsIngredient).Select(x => x.MaterialTypedId).Distinct())
            {
                // Main formula ingredients never get isMainFormulaOwnMaterial set. Their own flag
                // comes straight from the main customer's own-material list.
                dictionary.Add((materialTypedId, _entity.GetTypedId()), (_mainFormulaCustomer.OwnMaterials.EntityIds.Any(x => x == materialTypedId.Id), false));
            }

            foreach (var subFormula in _entity.IncludedSubFormulas)
            {
                // Ingredients of a concentrate sub formula are stored under the main formula's id,
                // as if they belonged to it directly.
                var parentFormulaId = subFormula.IsConcentrate ? _entity.GetTypedId() : subFormula.GetTypedId();
                if (parentFormulaId.Id <= 0)
                {
                    // we skip adding own materials of an entity that has not been saved yet
                    continue;
                }

                foreach (var materialTypedId in subFormula.Composition.Where(x => x.IsIngredient).Select(x => x.MaterialTypedId).Distinct())
                {
                    // For a concentrate, a key already added from the main composition is kept.
                    // For other sub formulas, keys are always added, since each has its own parent
                    // id.
                    if (!subFormula.IsConcentrate || !dictionary.ContainsKey((materialTypedId, parentFormulaId)))
                    {
                        // A sub formula whose customer id is -1 gets (false, true) for every
                        // ingredient, whatever the main customer's own-material list holds.
                        dictionary.Add((materialTypedId, parentFormulaId), (subFormula.CustomerId != -1 && _mainFormulaCustomer.OwnMaterials.EntityIds.Any(id => id == materialTypedId.Id), subFormula.CustomerId == -1));
                    }
                }
            }

            return dictionary;
        }

        /// <summary>
        /// Generates a dictionary mapping ingredient keys to ownership status based on the provided unmixed composition.
        /// </summary>
        /// <remarks>This method takes each distinct material of the input data and evaluates its ownership
        /// status by comparing against the main formula customer's own materials. The resulting
        /// dictionary is used to track which ingredients are considered part of the main formula's intrinsic
        /// composition.</remarks>
        /// <param name="unmixedComposition">A list of <see cref="CompositionValueWithCustomerSite"/> objects representing the material composition
        /// prior to blending or processing.</param>
        /// <returns>An <see cref="OwnMaterialsDictionary"/> where each key is a unique identifier for an ingredient, and the
        /// value indicates whether that ingredient is attributed to the main formula's own materials.</returns>
        private OwnMaterialsDictionary GetOwnMaterialsDictionary(List<CompositionValueWithCustomerSite> unmixedComposition)
        {
            if (_mainFormulaCustomer == null || _entity.CustomerId == -1)
            {
                return null;
            }

            var dictionary = new OwnMaterialsDictionary();

            // Every material in the unmixed composition is keyed under the main formula. No split
            // per sub formula is made here.
            foreach (var materialTypedId in unmixedComposition.Select(x => x.MaterialTypedId).Distinct())
            {
                dictionary.Add((materialTypedId, _entity.GetTypedId()),
                    (_mainFormulaCustomer.OwnMaterials.EntityIds.Any(x => x == materialTypedId.Id), false));
            }

            return dictionary;
        }

        #endregion
    }
}
