/*
 * Adds allergens, claims, recipe type and inclusion and evaporation values to the formula wrapper.
 * Two extra lazy caches are cleared by the ResetState override after the base caches. Registration
 * first runs the formula registration and then adds the recipe-specific types and the RecipeType
 * enum.
 */
using Bestmix.Domain.Equations;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Scripting.Common.Blobs;
using Bestmix.Domain.Scripting.Common.Enums;
using Norrorel.Framework.Scripting.Wrappers;
using System;
using Norrorel.Framework.Scripting.Helpers;
using System.ComponentModel;

namespace Bestmix.Domain.Scripting.Base.Objects
{
    /// <inheritdoc cref="Bestmix.Domain.ListObjects.Formula"/>
    public abstract class RecipeBase : Formula
    {
        /// <summary>
        /// Cache for the allergen wrapper built from Source.AllergenValues.
        /// </summary>
        private Allergens _scriptAllergens;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Recipe.AllergenValues"/>
        public Allergens Allergens =>
            LazyGetProperty(ref _scriptAllergens, nameof(Allergens), Source.AllergenValues);

        /// <summary>
        /// Cache for the claims wrapper built from Source.ClaimValues.
        /// </summary>
        private Scripting.RecipeEquation.RecipeClaims _scriptClaims;
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.Recipe.ClaimValues"/>
        public Scripting.RecipeEquation.RecipeClaims Claims =>
            LazyGetProperty(ref _scriptClaims, nameof(Claims), Source.ClaimValues);

        /// <inheritdoc cref="RegisterScriptObject" />
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override void RegisterScriptObject(NorrorelScriptRuntime runtime)
        {
            // Calling base first registers the constraint, parameter and table-parameter types and
            // the formula enums. Dropping it would leave inherited properties without their
            // registered types.
            base.RegisterScriptObject(runtime);

            // Registers the type behind the Allergens property.
            Allergens.RegisterScriptObjectClass(runtime);
            // Registers the type behind the Claims property.
            RecipeEquation.RecipeClaims.RegisterScriptObjectClass(runtime);

            // Registers the enum behind the Type property.
            runtime.AddScriptEnum(typeof(RecipeType));
        }

        /// <inheritdoc cref="ResetState" />
        protected override void ResetState()
        {
            // Clears the six formula caches before the two recipe caches.
            base.ResetState();
            // Forces the allergen wrapper to be rebuilt on next read.
            _scriptAllergens = null;
            // Forces the claims wrapper to be rebuilt on next read.
            _scriptClaims = null;
        }

        /// <summary>
        /// The same SourceObject is also cast by the private Source in Formula, so it must satisfy
        /// both casts.
        /// </summary>
        private Bestmix.Domain.DomainObjects.Formulas.RecipeBase Source => ((Bestmix.Domain.DomainObjects.Formulas.RecipeBase)SourceObject);

        //Properties
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.RecipeBase.DomainSubTypeName" />
        public RecipeType? Type
        {
            // The recipe type is stored as the name in DomainSubTypeName and read as a nullable
            // RecipeType.
            get => GetEnum<RecipeType>(Source.DomainSubTypeName, nameof(Type));
            // SetEnum supplies the value the lambda stores in DomainSubTypeName.
            set => SetEnum((x) => Source.DomainSubTypeName = x, value, Source.DomainSubTypeName, nameof(Type));
        }

        #region "Visual"
        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.RecipeBase.VisualInclusionRate" />
        public double? InclusionRate => GetProperty(Source.VisualInclusionRate, nameof(InclusionRate));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.RecipeBase.VisualInclusionRateDM" />
        public double? InclusionRateDM => GetProperty(Source.VisualInclusionRateDM, nameof(InclusionRateDM));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.RecipeBase.VisualEvaporation" />
        public double? Evaporation => GetProperty(Source.VisualEvaporation, nameof(Evaporation));

        /// <inheritdoc cref="Bestmix.Domain.DomainObjects.Formulas.RecipeBase.VisualAllergenPortionWeight" />
        public double? AllergenPortionWeight => GetProperty(Source.VisualAllergenPortionWeight, nameof(AllergenPortionWeight));
        #endregion


    }
}
