/*
 * Assigns display translation tokens to formula constraint-type enum objects and keeps the results
 * in a process-wide static tracker that is looked up by string key. An instance chooses its tokens
 * once, in the constructor, from two facts: whether amounts are shown on batch weight, and whether
 * the formula is a recipe. It also gets a fresh GUID Token. Each instance Register method fetches
 * a set of enum values, passes each through ToNonStaticCloneForTranslation, sets TranslateToken on
 * the results by name, and stores the list in TranslatedEnumTracker under Token or a Token-derived
 * key. Readers use the same key, UnRegister drops those keys, and the static Translate methods
 * only return lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using Bestmix.Domain.TranslateTokens;

namespace Bestmix.Domain.Helpers
{
    /// <summary>
    /// Each instance owns one Token, so several instances can register their own translations side
    /// by side in the shared static tracker. Registered sets stay in the static dictionaries until
    /// UnRegister removes them; creating an instance registers nothing until a Register method is
    /// called.
    /// </summary>
    public class FormulaTranslatedEnumHelper
    {
        /// <summary>
        /// Unit text passed as the token parameter for the Absolute and AbsoluteDM weight entries
        /// in the instance Register methods that translate those names.
        /// </summary>
        private string UnitDescription { get; }
        /// <summary>
        /// Read only by the two formula material-constraint methods, as the parameter of the
        /// AmountExternalSum token. Null is accepted here and replaced by an empty string at the
        /// point of use.
        /// </summary>
        private string ExternalConstraintDescription { get; }
        /// <summary>
        /// True when the composition is shown on batch weight. It decides between the Batch and the
        /// Percentage or Amount variant for every FieldPercOrBatch token and for the
        /// general-constraint tokens.
        /// </summary>
        public bool ToBatchWeight { get; }

        /// <summary>
        /// The four weight tokens depend only on isRecipeBase: a recipe gets the ingoing-weight
        /// variants, and any other formula gets the plain weight variants, except
        /// PreviousSolutionWeightToken, which uses Field_IW_Unit for recipes.
        /// </summary>
        public NorrorelTranslateToken WeightToken { get; }
        public NorrorelTranslateToken PreviousSolutionWeightToken { get; }
        public NorrorelTranslateToken RatioToken { get; }
        public NorrorelTranslateToken DiffWeightToken { get; }

        /// <summary>
        /// These tokens depend only on ToBatchWeight, and each pairs a Batch token with its
        /// Percentage or Amount counterpart. For example, FieldPercOrBatchConcentrateToken is
        /// Field_BatchConcentrate in batch mode and Field_AmountConcentrate otherwise.
        /// </summary>
        public NorrorelTranslateToken FieldPercOrBatchToken { get; }
        public NorrorelTranslateToken FieldPercEvaporatedOrBatchToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchInSubRecipeToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchDMToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchDMInSubRecipeToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchRefToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchRefInSubRecipeToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchConcentrateToken { get; }
        public NorrorelTranslateToken FieldDiffPercOrBatchConcentrateToken { get; }
        public NorrorelTranslateToken FieldPercOrBatchExternalSumToken { get; }
        public NorrorelTranslateToken FieldDiffPercOrBatchToken { get; }
        public NorrorelTranslateToken FieldNewPercOrBatchToken { get; }

        /// <summary>
        /// Tracker key for this instance. A new GUID string per instance keeps two helpers, even
        /// for the same formula, from writing to the same key in the static dictionaries.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// Key for Sum constraint registrations: Token, an underscore, then the Name of the
        /// external Sum type. Internal and external Sum registrations both use this key, but they
        /// go into different tracker dictionaries, so neither replaces the other.
        /// </summary>
        public string SumConstraintToken => Token + "_" + BestmixExternalMaterialConstraintType.Sum.Name;

        /// <summary>
        /// Recomputed on each access, but stable because Token is get-only and set once in the
        /// constructor. Both internal and external Ratio registrations use it, each in its own
        /// dictionary.
        /// </summary>
        public string RatioConstraintToken => Token + "_" + BestmixExternalMaterialConstraintType.Ratio.Name;

        /// <summary>
        /// Used only for internal constraint registrations; the external registration switch has no
        /// nutrient-contribution case.
        /// </summary>
        public string NutrientContributionConstraintToken => Token + "_" + BestmixInternalMaterialConstraintType.MainNutrientContribution.Name;

        /// <summary>
        /// Derives both flags from the formula. toBatchWeight is true only when
        /// CompositionDisplayTypeNameOverride equals the OnBatchWeight name; that is a string
        /// equality, so a null override gives percentage mode. isRecipeBase is true when the
        /// formula is a RecipeBase or a subclass of it. formula must not be null, because its
        /// property is read before any check.
        /// </summary>
        public FormulaTranslatedEnumHelper(Formula formula, string unitDescription, string externalConstraintDescription = null)
            : this(formula.CompositionDisplayTypeNameOverride == BestmixCompositionDisplayType.OnBatchWeight.Name, unitDescription, externalConstraintDescription, formula is RecipeBase)
        {
        }

        /// <summary>
        /// isRecipeBase defaults to true, so callers that leave it out get the ingoing-weight
        /// tokens. externalConstraintDescription may be null.
        /// </summary>
        public FormulaTranslatedEnumHelper(bool toBatchWeight, string unitDescription, string externalConstraintDescription, bool isRecipeBase = true)
        {
            // Generated once per instance; every registration by this instance uses it or a key
            // built from it.
            Token = Guid.NewGuid().ToString();

            UnitDescription = unitDescription;
            ExternalConstraintDescription = externalConstraintDescription;
            // Must be assigned before the token choices below, which read the ToBatchWeight
            // property rather than the parameter. If it were assigned after them, every
            // FieldPercOrBatch choice would see false and pick the percentage or amount token.
            ToBatchWeight = toBatchWeight;

            // Example: a formula that is a RecipeBase gets Field_IngoingWeight_Unit here, and any
            // other formula gets Field_Weight_Unit.
            WeightToken = isRecipeBase ? BestmixToken.Field_IngoingWeight_Unit : BestmixToken.Field_Weight_Unit;
            PreviousSolutionWeightToken = isRecipeBase ? BestmixToken.Field_IW_Unit : BestmixToken.Field_Weight_Unit;
            RatioToken = isRecipeBase ? BestmixToken.Field_IngoingWeight_Ratio : BestmixToken.Field_Weight_Ratio;
            DiffWeightToken = isRecipeBase ? BestmixToken.Field_Diff_IngoingWeight_Unit : BestmixToken.Field_Diff_Weight_Unit;
            FieldPercOrBatchToken = ToBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage;
            FieldPercEvaporatedOrBatchToken = ToBatchWeight ? BestmixToken.Field_BatchEvaporated : BestmixToken.Field_PercentageEvaporated;
            FieldPercOrBatchInSubRecipeToken = ToBatchWeight ? BestmixToken.Field_BatchInSubRecipe : BestmixToken.Field_PercentageInSubRecipe;
            FieldPercOrBatchDMToken = ToBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM;
            FieldPercOrBatchDMInSubRecipeToken = ToBatchWeight ? BestmixToken.Field_BatchDMInSubRecipe : BestmixToken.Field_PercentageDMInSubRecipe;
            FieldPercOrBatchRefToken = ToBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef;
            FieldPercOrBatchRefInSubRecipeToken = ToBatchWeight ? BestmixToken.Field_BatchRefInSubRecipe : BestmixToken.Field_PercentageRefInSubRecipe;
            FieldPercOrBatchConcentrateToken = ToBatchWeight ? BestmixToken.Field_BatchConcentrate : BestmixToken.Field_AmountConcentrate;
            FieldDiffPercOrBatchConcentrateToken = ToBatchWeight ? BestmixToken.Field_Diff_BatchConcentrate : BestmixToken.Field_Diff_AmountConcentrate;
            FieldPercOrBatchExternalSumToken = ToBatchWeight ? BestmixToken.Field_BatchExternalSum : BestmixToken.Field_AmountExternalSum;
            FieldDiffPercOrBatchToken = ToBatchWeight ? BestmixToken.Field_Diff_Batch : BestmixToken.Field_Diff_Percentage;
            FieldNewPercOrBatchToken = ToBatchWeight ? BestmixToken.Field_NewBatch : BestmixToken.Field_NewPercentage;
        }

        /// <summary>
        /// Translates the full GetAll set and stores it under Token in the material-constraint
        /// dictionary, replacing any earlier set stored there by this instance. All twelve names
        /// below are read with GetValueForKey, so GetAll's result is expected to contain each of
        /// them.
        /// </summary>
        public void RegisterTranslatedFormulaMaterialConstraintEnums()
        {
            // Tokens are set on the objects returned by ToNonStaticCloneForTranslation, not on the
            // instances GetAll returns. The tracker receives these returned objects.
            var materialConstraintTypes = BestmixFormulaMaterialConstraintType.GetAll()
                .Select(c => c.ToNonStaticCloneForTranslation())
                .ToList();

            // ToDictionary keyed by Name throws ArgumentException if two items share a Name. The
            // dictionary is only a by-name index into materialConstraintTypes, so setting
            // TranslateToken through it changes the same items that are later registered.
            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);
            // The Absolute and AbsoluteDM entries carry UnitDescription as a token parameter. The
            // amount entries take the batch-or-percentage tokens fixed in the constructor.
            // AbsoluteRecipe and AbsoluteConcentrate get fixed tokens with no parameter.
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = WeightToken.WithParams(UnitDescription);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Amount)).TranslateToken = FieldPercOrBatchToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDM)).TranslateToken = FieldPercOrBatchDMToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRef)).TranslateToken = FieldPercOrBatchRefToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRecipe)).TranslateToken = FieldPercOrBatchInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDMRecipe)).TranslateToken = FieldPercOrBatchDMInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRefRecipe)).TranslateToken = FieldPercOrBatchRefInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountConcentrate)).TranslateToken = FieldPercOrBatchConcentrateToken;
            // A null ExternalConstraintDescription becomes an empty string, so WithParams always
            // receives a string here.
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountExternalSum)).TranslateToken = FieldPercOrBatchExternalSumToken.WithParams(ExternalConstraintDescription ?? string.Empty);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM)).TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteRecipe)).TranslateToken = BestmixToken.Field_WeightInSubRecipe;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteConcentrate)).TranslateToken = BestmixToken.Field_WeightConcentrate;

            // Read back with GetTranslatedFormulaMaterialConstraintType(Token, name) or
            // GetTranslatedFormulaMaterialConstraintTypes(Token).
            TranslatedEnumTracker.RegisterTranslatedMaterialConstraintEnums(Token, materialConstraintTypes);
        }

        /// <summary>
        /// Same as RegisterTranslatedFormulaMaterialConstraintEnums, except that it starts from the
        /// percentual subset and gives AbsoluteDM no token. The eleven names below are read with
        /// GetValueForKey, so GetPercentual is expected to return each of them.
        /// </summary>
        public void RegisterTranslatedFormulaMaterialConstraintEnumsForMultiblend()
        {
            var materialConstraintTypes = BestmixFormulaMaterialConstraintType.GetPercentual()
                .Select(c => c.ToNonStaticCloneForTranslation())
                .ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = WeightToken.WithParams(UnitDescription);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Amount)).TranslateToken = FieldPercOrBatchToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDM)).TranslateToken = FieldPercOrBatchDMToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRef)).TranslateToken = FieldPercOrBatchRefToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRecipe)).TranslateToken = FieldPercOrBatchInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDMRecipe)).TranslateToken = FieldPercOrBatchDMInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRefRecipe)).TranslateToken = FieldPercOrBatchRefInSubRecipeToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountConcentrate)).TranslateToken = FieldPercOrBatchConcentrateToken;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountExternalSum)).TranslateToken = FieldPercOrBatchExternalSumToken.WithParams(ExternalConstraintDescription ?? string.Empty);
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteRecipe)).TranslateToken = BestmixToken.Field_WeightInSubRecipe;
            materialConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteConcentrate)).TranslateToken = BestmixToken.Field_WeightConcentrate;

            // Uses the same key and the same dictionary as the non-multiblend method, so for one
            // instance whichever of the two runs last decides what is stored.
            TranslatedEnumTracker.RegisterTranslatedMaterialConstraintEnums(Token, materialConstraintTypes);
        }

        /// <summary>
        /// Applies the same selection and the same token rules as
        /// RegisterTranslatedConsolidatedCompositionEnums(bool, bool), but takes the two flags from
        /// a FormulaData instead of a Formula. The result goes under Token in the consolidated
        /// dictionary.
        /// </summary>
        public void RegisterTranslatedConsolidatedCompositionEnumsForMultiblend(FormulaData formula)
        {
            // Example: HasAbsoluteComposition true starts from GetAll(false); false starts from
            // GetPercentual(false).
            List<BestmixFormulaConsolidatedMaterialConstraintType> consolidatedMaterialConstraintTypes = formula.HasAbsoluteComposition
                    ? BestmixFormulaConsolidatedMaterialConstraintType.GetAll(false)
                    : BestmixFormulaConsolidatedMaterialConstraintType.GetPercentual(false);

            // Without a valid reference nutrient and value, AbsoluteRef and AmountRefMain are
            // dropped, so the AmountRefMain lookup below finds nothing and no Ref token is set.
            // The filter compares the static instances with != and runs before
            // ToNonStaticCloneForTranslation.
            if (!formula.HasValidReferenceNutrientAndValue)
            {
                consolidatedMaterialConstraintTypes = consolidatedMaterialConstraintTypes.Where(x => x != BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef && x != BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain).ToList();
            }

            var materialConstraintTypes = consolidatedMaterialConstraintTypes.Select(ct => ct.ToNonStaticCloneForTranslation()).ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);

            // TryGetValue is used because filtering or the chosen subset may leave a name out; a
            // missing name just means there is nothing to set.
            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute), out var constraint))
            {
                constraint.TranslateToken = WeightToken.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM), out constraint))
            {
                constraint.TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchDMToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchRefToken;
            }

            TranslatedEnumTracker.RegisterTranslatedConsolidatedMaterialConstraintEnums(Token, materialConstraintTypes);
        }

        /// <summary>
        /// A Ratio type starts from GetAbsolute; any other type starts from GetPercentual.
        /// AbsoluteRef, AmountRefMain and AmountConcentrate are removed whatever the formula flags.
        /// Unlike RegisterTranslatedExternalConstraintsEnums, the result is stored under Token in
        /// the external dictionary rather than under the Sum or Ratio key. Any type that is not
        /// Ratio is treated like Sum, with no exception.
        /// </summary>
        public void RegisterTranslatedFormulaExternalMaterialConstraintEnumsForMultiblend(BestmixExternalMaterialConstraintType type)
        {
            // Compared by Name, so any type object whose Name equals Ratio's Name counts as a
            // ratio.
            var isRatioConstraintType = type.Name == BestmixExternalMaterialConstraintType.Ratio.Name;
            var constraintTypes = isRatioConstraintType
                ? BestmixFormulaExtraMaterialConstraintType.GetAbsolute()
                : BestmixFormulaExtraMaterialConstraintType.GetPercentual();

            // RemoveAll edits in place the list object that GetAbsolute or GetPercentual returned.
            constraintTypes.RemoveAll(x => x.Name == BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name || x.Name == BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name || x.Name == BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name);

            var materialConstraintTypes = constraintTypes.Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);

            // For a ratio type, the absolute entries get ratio tokens with no unit parameter
            // (RatioToken, Field_DMRatio); otherwise they get the unit-parameterised weight
            // tokens. Lookup keys are member names of BestmixFormulaMaterialConstraintType,
            // matched against each item's Name.
            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Absolute), out var constraint))
            {
                if (isRatioConstraintType)
                {
                    constraint.TranslateToken = RatioToken;
                }
                else
                {
                    constraint.TranslateToken = WeightToken.WithParams(UnitDescription);
                }
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM), out constraint))
            {
                if (isRatioConstraintType)
                {
                    constraint.TranslateToken = BestmixToken.Field_DMRatio;
                }
                else
                {
                    constraint.TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
                }
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Amount), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountDM), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchDMToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountRef), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchRefToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountConcentrate), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchConcentrateToken;
            }

            TranslatedEnumTracker.RegisterTranslatedExternalMaterialConstraintEnums(Token, materialConstraintTypes);
        }

        /// <summary>
        /// Returns the material-evaluation subset, in which only Absolute and AbsoluteDM get
        /// unit-parameterised tokens. Absolute always uses Field_Weight_Unit, whatever the formula
        /// kind. Nothing is registered, so the caller owns the returned list.
        /// </summary>
        public static List<BestmixFormulaMaterialConstraintType> TranslateFormulaMaterialConstraintEnumsForConfiguration(string unitDescription)
        {
            var constraintTypes = BestmixFormulaMaterialConstraintType.GetForMaterialEvaluation()
                .Select(c => c.ToNonStaticCloneForTranslation())
                .ToList();

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_Weight_Unit.WithParams(unitDescription);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM)).TranslateToken = BestmixToken.Field_UnitDM.WithParams(unitDescription);

            return constraintTypes;
        }

        /// <summary>
        /// Builds the list in a fixed order: Absolute, then AbsoluteDM for a ration query
        /// definition only, then Amount and AmountDM. Example: a queryTypeName equal to
        /// RationQueryDefinition's Name gives four entries, with Absolute translated as composition
        /// weight. Any other name, null included, gives three entries, with Absolute translated as
        /// ingoing weight. The amounts always use percentage tokens, and nothing is registered.
        /// </summary>
        public static List<BestmixFormulaMaterialConstraintType> TranslateFormulaMaterialConstraintEnums(string queryTypeName, string unitDescription)
        {
            var constraintTypes = new List<BestmixFormulaMaterialConstraintType>
            {
                BestmixFormulaMaterialConstraintType.Absolute.ToNonStaticCloneForTranslation()
            };
 
            if (queryTypeName == BestmixQueryDefinitionType.RationQueryDefinition.Name)
            {
                constraintTypes.Add(BestmixFormulaMaterialConstraintType.AbsoluteDM.ToNonStaticCloneForTranslation());
            }

            constraintTypes.Add(BestmixFormulaMaterialConstraintType.Amount.ToNonStaticCloneForTranslation());
            constraintTypes.Add(BestmixFormulaMaterialConstraintType.AmountDM.ToNonStaticCloneForTranslation());

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);

            // The ration test is repeated because AbsoluteDM exists in the dictionary only for
            // rations, so the other branch must not look it up.
            if (queryTypeName == BestmixQueryDefinitionType.RationQueryDefinition.Name)
            {
                constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_QueryDefinitionComposition_Weight;
                constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM)).TranslateToken = BestmixToken.Field_UnitDM.WithParams(unitDescription);
            }
            else
            {
                constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_QueryDefinitionComposition_IngoingWeight;
            }

            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Amount)).TranslateToken = BestmixToken.Field_Percentage;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDM)).TranslateToken = BestmixToken.Field_PercentageDM;

            return constraintTypes;
        }

        /// <summary>
        /// Registers the complete GetAll(false) set with no filtering for absolute composition or
        /// reference nutrient, so every name the private overload handles can get its token if
        /// present.
        /// </summary>
        public void RegisterTranslatedConsolidatedCompositionEnums()
        {
            RegisterTranslatedConsolidatedCompositionEnums(BestmixFormulaConsolidatedMaterialConstraintType.GetAll(false));
        }

        /// <summary>
        /// Reads the two flags from the formula and passes them to the bool overload; formula must
        /// not be null.
        /// </summary>
        public void RegisterTranslatedConsolidatedCompositionEnums(Formula formula)
        {
            RegisterTranslatedConsolidatedCompositionEnums(formula.HasAbsoluteComposition, formula.HasValidReferenceNutrientAndValue);
        }

        /// <summary>
        /// Picks GetAll(false) for an absolute composition and GetPercentual(false) otherwise, then
        /// drops AbsoluteRef and AmountRefMain when there is no valid reference nutrient. Example:
        /// false and false gives the percentual set minus those two, and only tokens for the names
        /// that remain are set.
        /// </summary>
        public void RegisterTranslatedConsolidatedCompositionEnums(bool hasAbsoluteComposition, bool hasValidReferenceNutrientAndValue)
        {
            List<BestmixFormulaConsolidatedMaterialConstraintType> consolidatedMaterialConstraintTypes = hasAbsoluteComposition
                    ? BestmixFormulaConsolidatedMaterialConstraintType.GetAll(false)
                    : BestmixFormulaConsolidatedMaterialConstraintType.GetPercentual(false);

            if (!hasValidReferenceNutrientAndValue)
            {
                consolidatedMaterialConstraintTypes = consolidatedMaterialConstraintTypes.Where(x => x != BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteRef && x != BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain).ToList();
            }

            RegisterTranslatedConsolidatedCompositionEnums(consolidatedMaterialConstraintTypes);
        }

        /// <summary>
        /// Shared final step of the consolidated overloads. It translates by name with TryGetValue,
        /// so absent names are skipped, then stores the list under Token in the consolidated
        /// dictionary, replacing any earlier list there.
        /// </summary>
        private void RegisterTranslatedConsolidatedCompositionEnums(List<BestmixFormulaConsolidatedMaterialConstraintType> constraintTypes)
        {
            var materialConstraintTypes = constraintTypes.Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute), out var constraint))
            {
                constraint.TranslateToken = WeightToken.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AbsoluteDM), out constraint))
            {
                constraint.TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchDMToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountRefMain), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchRefToken;
            }

            TranslatedEnumTracker.RegisterTranslatedConsolidatedMaterialConstraintEnums(Token, materialConstraintTypes);
        }

        /// <summary>
        /// Returns three fixed entries: Absolute, AmountMain and AmountDMMain. Only Absolute varies
        /// with the query type: Field_QueryDefinitionComposition_Weight for rations and the
        /// ingoing-weight token for anything else. The amounts always use percentage tokens, and
        /// nothing is registered.
        /// </summary>
        public static List<BestmixFormulaConsolidatedMaterialConstraintType> TranslateFormulaConsolidatedMaterialConstraintEnumsBase(string queryTypeName)
        {
            var constraintTypes = new List<BestmixFormulaConsolidatedMaterialConstraintType>
            {
                BestmixFormulaConsolidatedMaterialConstraintType.Absolute.ToNonStaticCloneForTranslation(),
                BestmixFormulaConsolidatedMaterialConstraintType.AmountMain.ToNonStaticCloneForTranslation(),
                BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain.ToNonStaticCloneForTranslation()
            };

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);

            if (queryTypeName == BestmixQueryDefinitionType.RationQueryDefinition.Name)
            {
                constraintTypesDict.GetValueForKey(nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_QueryDefinitionComposition_Weight;
            }
            else
            {
                constraintTypesDict.GetValueForKey(nameof(BestmixFormulaConsolidatedMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_QueryDefinitionComposition_IngoingWeight;
            }

            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountMain)).TranslateToken = BestmixToken.Field_Percentage;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaConsolidatedMaterialConstraintType.AmountDMMain)).TranslateToken = BestmixToken.Field_PercentageDM;

            return constraintTypes;
        }

        /// <summary>
        /// Reads the composition, reference-nutrient and concentrate flags from the formula and
        /// registers without a formula id.
        /// </summary>
        public void RegisterTranslatedInternalConstraintsEnums(BestmixInternalMaterialConstraintType type, Formula formula)
        {
            RegisterTranslatedInternalConstraintsEnums(type, formula.HasAbsoluteComposition, formula.HasValidReferenceNutrientAndValue, formula.FormulateAsConcentrate);
        }

        /// <summary>
        /// Builds the material choices for an internal constraint of the given type and registers
        /// them under a key derived from that type. One instance can therefore hold Sum, Ratio and
        /// nutrient-contribution sets at the same time. When formulaId is given, the
        /// batch-processing register appends an underscore and the id to the key, so one helper
        /// keeps a separate set for each formula.
        /// </summary>
        public void RegisterTranslatedInternalConstraintsEnums(BestmixInternalMaterialConstraintType type, bool hasAbsoluteComposition, bool hasValidReferenceNutrientAndValue, bool formulateAsConcentrate, int? formulaId = null)
        {
            // A Ratio constraint offers only absolute types, whatever the composition mode. Other
            // types get all types for an absolute composition and the percentual subset otherwise.
            var constraintTypes = type.Name == BestmixInternalMaterialConstraintType.Ratio.Name
                ? BestmixFormulaExtraMaterialConstraintType.GetAbsolute()
                : (hasAbsoluteComposition
                    ? BestmixFormulaExtraMaterialConstraintType.GetAll()
                    : BestmixFormulaExtraMaterialConstraintType.GetPercentual());
            
            // This filter and the concentrate filter below compare by Name and build new lists, so
            // the list returned by the type getters is not changed.
            if (!hasValidReferenceNutrientAndValue)
            {
                constraintTypes = constraintTypes.Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name && x.Name != BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name).ToList();
            }

            // AmountConcentrate survives only when the formula is formulated as concentrate and
            // the type is Sum. Example: formulateAsConcentrate true with a Ratio type removes it,
            // and formulateAsConcentrate false with Sum removes it as well.
            if (!formulateAsConcentrate || type.Name != BestmixInternalMaterialConstraintType.Sum.Name)
            {
                constraintTypes = constraintTypes.Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name).ToList();
            }

            var materialConstraintTypes = constraintTypes.Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);

            // Unlike the external variant, an internal ratio constraint still gets the
            // unit-parameterised weight tokens for Absolute and AbsoluteDM.
            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Absolute), out var constraint))
            {
                constraint.TranslateToken = WeightToken.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM), out constraint))
            {
                constraint.TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Amount), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountDM), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchDMToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountRef), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchRefToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountConcentrate), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchConcentrateToken;
            }

            // The key is chosen after the list has been built and translated. An unsupported type
            // therefore throws NotImplementedException only at this point, and nothing is
            // registered for it.
            string tokenKey;
            switch (type.Name)
            {
                case nameof(BestmixInternalMaterialConstraintType.Sum):
                    tokenKey = SumConstraintToken;
                    break;
                case nameof(BestmixInternalMaterialConstraintType.Ratio):
                    tokenKey = RatioConstraintToken;
                    break;
                case nameof(BestmixInternalMaterialConstraintType.MainNutrientContribution):
                    tokenKey = NutrientContributionConstraintToken;
                    break;
                default:
                    throw new NotImplementedException(type.Name + " is not yet implemented!");
            }

            // Example: with tokenKey equal to SumConstraintToken and formulaId 42, the set is
            // stored under SumConstraintToken followed by "_42". Readers must then call the
            // ForBatchProcessing getters with the same base key and id.
            if (formulaId != null)
            {
                TranslatedEnumTracker.RegisterTranslatedInternalMaterialConstraintEnumsForBatchProcessing(
                    tokenKey,
                    formulaId.Value,
                    materialConstraintTypes);

                return;
            }

            TranslatedEnumTracker.RegisterTranslatedInternalMaterialConstraintEnums(tokenKey, materialConstraintTypes);
        }

        /// <summary>
        /// Reads the three flags from the formula and registers without a formula id; formula must
        /// not be null.
        /// </summary>
        public void RegisterTranslatedExternalConstraintsEnums(BestmixExternalMaterialConstraintType type, Formula formula)
        {
            RegisterTranslatedExternalConstraintsEnums(type, formula.HasAbsoluteComposition, formula.HasValidReferenceNutrientAndValue, formula.FormulateAsConcentrate);
        }

        /// <summary>
        /// Filters like the internal variant, but a ratio constraint translates Absolute,
        /// AbsoluteDM and AbsoluteRef as ratios. Only Sum and Ratio are supported; any other type
        /// name throws NotImplementedException after the list is built. The result goes to the
        /// external dictionary, under the plain key or, when formulaId is given, the key with the
        /// id appended.
        /// </summary>
        public void RegisterTranslatedExternalConstraintsEnums(BestmixExternalMaterialConstraintType type, bool hasAbsoluteComposition, bool hasValidReferenceNutrientAndValue, bool formulateAsConcentrate, int? formulaId = null)
        {
            var isRatioConstraintType = type.Name == BestmixExternalMaterialConstraintType.Ratio.Name;
            var constraintTypes = isRatioConstraintType
                ? BestmixFormulaExtraMaterialConstraintType.GetAbsolute()
                : (hasAbsoluteComposition 
                    ? BestmixFormulaExtraMaterialConstraintType.GetAll()
                    : BestmixFormulaExtraMaterialConstraintType.GetPercentual());

            if (!hasValidReferenceNutrientAndValue)
            {
                constraintTypes = constraintTypes.Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AbsoluteRef.Name && x.Name != BestmixFormulaExtraMaterialConstraintType.AmountRefMain.Name).ToList();
            }

            if (!formulateAsConcentrate || type.Name != BestmixExternalMaterialConstraintType.Sum.Name)
            {
                constraintTypes = constraintTypes.Where(x => x.Name != BestmixFormulaExtraMaterialConstraintType.AmountConcentrate.Name).ToList();
            }

            var materialConstraintTypes = constraintTypes.Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var materialConstraintTypesDict = materialConstraintTypes.ToDictionary(i => i.Name);

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Absolute), out var constraint))
            {
                if (isRatioConstraintType)
                {
                    constraint.TranslateToken = RatioToken;
                }
                else
                {
                    constraint.TranslateToken = WeightToken.WithParams(UnitDescription);
                }
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM), out constraint))
            {
                if (isRatioConstraintType)
                {
                    constraint.TranslateToken = BestmixToken.Field_DMRatio;
                }
                else
                {
                    constraint.TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
                }
            }

            // AbsoluteRef gets a token only for a ratio constraint; for Sum it keeps whatever
            // token it had after ToNonStaticCloneForTranslation.
            if (isRatioConstraintType && materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AbsoluteRef), out constraint))
            {
                constraint.TranslateToken = BestmixToken.Field_AbsoluteRefRatio;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.Amount), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountDM), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchDMToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountRef), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchRefToken;
            }

            if (materialConstraintTypesDict.TryGetValue(nameof(BestmixFormulaMaterialConstraintType.AmountConcentrate), out constraint))
            {
                constraint.TranslateToken = FieldPercOrBatchConcentrateToken;
            }

            // Sum and Ratio share their keys with the internal registrations, but these sets go
            // into the external dictionary, so the two never replace each other.
            string tokenKey;
            switch (type.Name)
            {
                case nameof(BestmixExternalMaterialConstraintType.Sum):
                    tokenKey = SumConstraintToken;
                    break;
                case nameof(BestmixExternalMaterialConstraintType.Ratio):
                    tokenKey = RatioConstraintToken;
                    break;
                default:
                    throw new NotImplementedException(type.Name + " is not yet implemented!");
            }

            if (formulaId != null)
            {
                TranslatedEnumTracker.RegisterTranslatedExternalMaterialConstraintEnumsForBatchProcessing(
                    tokenKey,
                    formulaId.Value,
                    materialConstraintTypes);

                return;
            }

            TranslatedEnumTracker.RegisterTranslatedExternalMaterialConstraintEnums(tokenKey, materialConstraintTypes);
        }
        /// <summary>
        /// Translates the feeding-sheet subset with this instance's weight and batch-or-percentage
        /// tokens and stores it under Token in the feeding-sheet dictionary. All five names are
        /// read with GetValueForKey, so GetFeedingSheet is expected to return each of them.
        /// </summary>
        public void RegisterTranslatedFeedingSheetMaterialConstraintEnums()
        {
            var constraintTypes = BestmixFormulaMaterialConstraintType.GetFeedingSheet()
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);

            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = WeightToken.WithParams(UnitDescription);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM)).TranslateToken = BestmixToken.Field_UnitDM.WithParams(UnitDescription);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Amount)).TranslateToken = FieldPercOrBatchToken;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDM)).TranslateToken = FieldPercOrBatchDMToken;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRef)).TranslateToken = FieldPercOrBatchRefToken;

            TranslatedEnumTracker.RegisterTranslatedFeedingSheetMaterialConstraintEnums(Token, constraintTypes);
        }

        /// <summary>
        /// Sets the same five names as the instance method, but works out the batch-or-percentage
        /// tokens from the toBatchWeight argument. Absolute uses Field_Weight_Unit whatever the
        /// formula kind. It returns the list instead of registering it.
        /// </summary>
        public static List<BestmixFormulaMaterialConstraintType> TranslateFeedingSheetMaterialConstraintEnumsForRationTemplate(bool toBatchWeight, string unitDescription)
        {
            var constraintTypes = BestmixFormulaMaterialConstraintType.GetFeedingSheet()
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);

            // Mirrors the constructor's choices for these three tokens without needing an
            // instance. Example: toBatchWeight false gives Field_Percentage, Field_PercentageDM
            // and Field_PercentageRef.
            var fieldPercOrBatchToken = toBatchWeight ? BestmixToken.Field_Batch : BestmixToken.Field_Percentage;
            var fieldPercOrBatchDMToken = toBatchWeight ? BestmixToken.Field_BatchDM : BestmixToken.Field_PercentageDM;
            var fieldPercOrBatchRefToken = toBatchWeight ? BestmixToken.Field_BatchRef : BestmixToken.Field_PercentageRef;

            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Absolute)).TranslateToken = BestmixToken.Field_Weight_Unit.WithParams(unitDescription);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AbsoluteDM)).TranslateToken = BestmixToken.Field_UnitDM.WithParams(unitDescription);
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.Amount)).TranslateToken = fieldPercOrBatchToken;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountDM)).TranslateToken = fieldPercOrBatchDMToken;
            constraintTypesDict.GetValueForKey(nameof(BestmixFormulaMaterialConstraintType.AmountRef)).TranslateToken = fieldPercOrBatchRefToken;

            return constraintTypes;
        }

        /// <summary>
        /// Translates the general constraint types that are not reports and stores them under Token
        /// in the general dictionary. The unit and the formula kind play no part here; only
        /// ToBatchWeight does.
        /// </summary>
        public void RegisterTranslatedGeneralConstraintEnums()
        {
            var generalConstraintTypes = BestmixFormulaGeneralConstraintType.GetAllNonReports()
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var generalConstraintTypesDict = generalConstraintTypes.ToDictionary(i => i.Name);

            // Each of the five entries takes its batch token when ToBatchWeight is true and its
            // percentage token otherwise. For example, AmountBasis becomes
            // Field_TotalBatchInBasisRation in batch mode and Field_TotalPercentageInBasisRation
            // otherwise.
            generalConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaGeneralConstraintType.AmountBasis)).TranslateToken = ToBatchWeight ? BestmixToken.Field_TotalBatchInBasisRation : BestmixToken.Field_TotalPercentageInBasisRation;
            generalConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaGeneralConstraintType.AmountConcentrate)).TranslateToken = ToBatchWeight ? BestmixToken.Field_TotalBatchInConcentrateRation : BestmixToken.Field_TotalPercentageInConcentrateRation;
            generalConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaGeneralConstraintType.DMPercentageBasis)).TranslateToken = ToBatchWeight ? BestmixToken.Field_BatchDMInBasisRation : BestmixToken.Field_PercentageDMInBasisRation;
            generalConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaGeneralConstraintType.DMPercentageConcentrate)).TranslateToken = ToBatchWeight ? BestmixToken.Field_BatchDMInConcentrateRation : BestmixToken.Field_PercentageDMInConcentrateRation;
            generalConstraintTypesDict.GetValueForKey(nameof(BestmixFormulaGeneralConstraintType.DMPercentageTotal)).TranslateToken = ToBatchWeight ? BestmixToken.Field_BatchDMInTotalRation : BestmixToken.Field_PercentageDMInTotalRation;

            TranslatedEnumTracker.RegisterTranslatedGeneralConstraintEnums(Token, generalConstraintTypes);
        }

        /// <summary>
        /// Translates the caller's list of types; the list itself is left as is, and the result is
        /// a new list. Only the entry named Batch gets a token, built with unitDescription as its
        /// parameter. Batch is read with GetValueForKey, so the input is expected to contain it.
        /// </summary>
        public static List<BestmixExtraIngredientValueType> TranslateBestmixExtraIngredientValueTypeEnumsForProductMaster(List<BestmixExtraIngredientValueType> constraintTypes, string unitDescription)
        {
            var types = constraintTypes
                .Select(ct => ct.ToNonStaticCloneForTranslation())
                .ToList();

            var typesDict = types.ToDictionary(i => i.Name);
            typesDict.GetValueForKey(nameof(BestmixExtraIngredientValueType.Batch)).TranslateToken = BestmixToken.Field_BatchWithParam.WithParams(unitDescription);

            return types;
        }

        /// <summary>
        /// Returns every recipe composition material type, leaving out ProductMaster when the
        /// products feature is off. When ProductMaster is present, it is relabelled with the
        /// active-product token.
        /// </summary>
        public static List<RecipeCompositionMaterialType> TranslateRecipeCompositionMaterialTypeEnums(bool hasFeatureUseProducts)
        {
            var types = NorrorelEnum.GetAll<RecipeCompositionMaterialType>();

            // Removal happens before ToNonStaticCloneForTranslation and edits the list that GetAll
            // returned.
            if (!hasFeatureUseProducts)
            {
                types.Remove(RecipeCompositionMaterialType.ProductMaster);
            }

            types = types
                .Select(t => t.ToNonStaticCloneForTranslation())
                .ToList();

            // TryGetValue is used because ProductMaster is absent when the feature is off. The
            // temporary dictionary serves only as a by-name index and throws if two names are
            // equal.
            if(types.ToDictionary(i => i.Name).TryGetValue(nameof(RecipeCompositionMaterialType.ProductMaster), out var product))
            {
                product.TranslateToken = BestmixToken.Field_ActiveProduct;
            }

            return types;
        }

        /// <summary>
        /// Same steps as the recipe variant, applied to ration composition material types.
        /// </summary>
        public static List<RationCompositionMaterialType> TranslateRationCompositionMaterialTypeEnums(bool hasFeatureUseProducts)
        {
            var types = NorrorelEnum.GetAll<RationCompositionMaterialType>();

            if (!hasFeatureUseProducts)
            {
                types.Remove(RationCompositionMaterialType.ProductMaster);
            }

            types = types
                .Select(t => t.ToNonStaticCloneForTranslation())
                .ToList();

            if (types.ToDictionary(i => i.Name).TryGetValue(nameof(RationCompositionMaterialType.ProductMaster), out var product))
            {
                product.TranslateToken = BestmixToken.Field_ActiveProduct;
            }

            return types;
        }

        /// <summary>
        /// Returns a dictionary keyed by Name that uses the default case-sensitive string
        /// comparison, unlike the tracker's inner dictionaries. Only IngoingWeight is changed, and
        /// nothing is registered.
        /// </summary>
        public static Dictionary<string, BestmixChangeCompositionProportionallyValueType> TranslateBestmixChangeCompositionProportionallyValueTypes(Norrorel.Framework.Blobs.MultiLanguageTextDto unitDescription)
        {
            var constraintTypes = BestmixChangeCompositionProportionallyValueType.GetAll()
                .Select(c => c.ToNonStaticCloneForTranslation())
                .ToList();

            var constraintTypesDict = constraintTypes.ToDictionary(i => i.Name);
            // The token is built from the TranslateToken of the static IngoingWeight member with
            // unitDescription as its parameter, not from the token of the object in the
            // dictionary.
            constraintTypesDict.GetValueForKey(nameof(BestmixChangeCompositionProportionallyValueType.IngoingWeight)).TranslateToken = BestmixChangeCompositionProportionallyValueType.IngoingWeight.TranslateToken.WithParams(unitDescription);

            return constraintTypesDict;
        }

        /// <summary>
        /// Removes this instance's Token, Sum key, Ratio key and nutrient-contribution key from every tracker dictionary.
        /// Removing a key that was never registered is a no-op with TryRemove.
        /// </summary>
        public void UnRegister()
        {
            TranslatedEnumTracker.UnRegister(Token);
            TranslatedEnumTracker.UnRegister(SumConstraintToken);
            TranslatedEnumTracker.UnRegister(RatioConstraintToken);
            TranslatedEnumTracker.UnRegister(NutrientContributionConstraintToken);
        }

        /// <summary>
        /// Process-wide store shared by every helper instance. It holds six two-level maps, one per
        /// constraint category, each mapping a tracker key to a name-indexed set of translated
        /// types. Keys are matched exactly, and names inside a set are matched ignoring case under
        /// the invariant culture. The internal and external maps also hold batch-processing keys of
        /// the form key_formulaId.
        /// </summary>
        public static class TranslatedEnumTracker
        {
            /// <summary>
            /// Creates all six maps before any member of the class is first used. None is replaced
            /// later, since the properties are get-only.
            /// </summary>
            static TranslatedEnumTracker()
            {
                TranslatedMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>>();
                TranslatedConsolidatedMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaConsolidatedMaterialConstraintType>>();
                TranslatedInternalMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaExtraMaterialConstraintType>>();
                TranslatedExternalMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaExtraMaterialConstraintType>>();
                TranslatedFeedingSheetMaterialConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>>();
                TranslatedGeneralConstraintTypes = new ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaGeneralConstraintType>>();
            }

            /// <summary>
            /// Filled by both formula material-constraint methods, keyed by an instance Token.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>> TranslatedMaterialConstraintTypes { get; }

            /// <summary>
            /// Two-step lookup: first by exact key in the outer map, then by name ignoring case in
            /// the inner set, so a name that differs only in letter case still finds its entry. The
            /// null-conditional turns a null outer result into a null return instead of an
            /// exception.
            /// </summary>
            public static BestmixFormulaMaterialConstraintType GetTranslatedFormulaMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            /// <summary>
            /// Values.ToList builds a new list on each call. Its order is not guaranteed to match
            /// registration order, because ConcurrentDictionary does not keep insertion order.
            /// </summary>
            public static List<BestmixFormulaMaterialConstraintType> GetTranslatedFormulaMaterialConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            /// <summary>
            /// The update function ignores the old value, so registering again under a key replaces
            /// the whole inner set in one step instead of merging. Names missing from the new list
            /// are then gone for that key.
            /// </summary>
            public static void RegisterTranslatedMaterialConstraintEnums(string tokenKey, List<BestmixFormulaMaterialConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Filled by the consolidated registrations, keyed by an instance Token.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaConsolidatedMaterialConstraintType>> TranslatedConsolidatedMaterialConstraintTypes { get; }

            public static BestmixFormulaConsolidatedMaterialConstraintType GetTranslatedConsolidatedMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedConsolidatedMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixFormulaConsolidatedMaterialConstraintType> GetTranslatedConsolidatedMaterialConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedConsolidatedMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            public static void RegisterTranslatedConsolidatedMaterialConstraintEnums(string tokenKey, List<BestmixFormulaConsolidatedMaterialConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedConsolidatedMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Filled by the internal registrations under the Sum, Ratio or nutrient-contribution
            /// key, or under that key with an underscore and a formula id appended.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaExtraMaterialConstraintType>> TranslatedInternalMaterialConstraintTypes { get; }

            public static BestmixFormulaExtraMaterialConstraintType GetTranslatedInternalMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedInternalMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            /// <summary>
            /// Appends an underscore and formulaId exactly as the batch register does, so the
            /// caller must pass the same base key that was used for registration.
            /// </summary>
            public static BestmixFormulaExtraMaterialConstraintType GetTranslatedInternalMaterialConstraintTypeForBatchProcessing(string tokenKey, string constraintTypeName, int formulaId)
            {
                var dictionary = TranslatedInternalMaterialConstraintTypes.GetValueForKey(tokenKey + "_" + formulaId);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixFormulaExtraMaterialConstraintType> GetTranslatedInternalMaterialConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedInternalMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            public static List<BestmixFormulaExtraMaterialConstraintType> GetTranslatedInternalMaterialConstraintTypesForBatchProcessing(string tokenKey, int formulaId)
            {
                var dictionary = TranslatedInternalMaterialConstraintTypes.GetValueForKey(tokenKey + "_" + formulaId);

                return dictionary?.Values.ToList();
            }

            public static void RegisterTranslatedInternalMaterialConstraintEnums(string tokenKey, List<BestmixFormulaExtraMaterialConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedInternalMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// tokenKey is a by-value parameter, so the += changes only the local key that is used
            /// for storage.
            /// </summary>
            public static void RegisterTranslatedInternalMaterialConstraintEnumsForBatchProcessing(string tokenKey, int formulaId, List<BestmixFormulaExtraMaterialConstraintType> types)
            {
                tokenKey += "_" + formulaId;
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedInternalMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Filled by the external registrations under the Sum or Ratio key, by batch
            /// registrations with the id suffix, and by the multiblend external method under the
            /// plain Token.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaExtraMaterialConstraintType>> TranslatedExternalMaterialConstraintTypes { get; }

            public static BestmixFormulaExtraMaterialConstraintType GetTranslatedExternalMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedExternalMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            /// <summary>
            /// Uses the same "_" + formulaId suffix as
            /// RegisterTranslatedExternalMaterialConstraintEnumsForBatchProcessing.
            /// </summary>
            public static BestmixFormulaExtraMaterialConstraintType GetTranslatedExternalMaterialConstraintTypeForBatchProcessing(string tokenKey, string constraintTypeName, int formulaId)
            {
                var dictionary = TranslatedExternalMaterialConstraintTypes.GetValueForKey(tokenKey + "_" + formulaId);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixFormulaExtraMaterialConstraintType> GetTranslatedExternalMaterialConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedExternalMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            public static List<BestmixFormulaExtraMaterialConstraintType> GetTranslatedExternalMaterialConstraintTypesForBatchProcessing(string tokenKey, int formulaId)
            {
                var dictionary = TranslatedExternalMaterialConstraintTypes.GetValueForKey(tokenKey + "_" + formulaId);

                return dictionary?.Values.ToList();
            }

            public static void RegisterTranslatedExternalMaterialConstraintEnums(string tokenKey, List<BestmixFormulaExtraMaterialConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedExternalMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Same rule as the internal batch register: the id is appended to the local copy of
            /// the key, and the whole set under that key is replaced.
            /// </summary>
            public static void RegisterTranslatedExternalMaterialConstraintEnumsForBatchProcessing(string tokenKey, int formulaId, List<BestmixFormulaExtraMaterialConstraintType> types)
            {
                tokenKey += "_" + formulaId;

                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedExternalMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Filled only by RegisterTranslatedFeedingSheetMaterialConstraintEnums, keyed by an
            /// instance Token.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaMaterialConstraintType>> TranslatedFeedingSheetMaterialConstraintTypes { get; }

            public static BestmixFormulaMaterialConstraintType GetTranslatedFeedingSheetMaterialConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedFeedingSheetMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixFormulaMaterialConstraintType> GetTranslatedFeedingSheetMaterialConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedFeedingSheetMaterialConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            public static void RegisterTranslatedFeedingSheetMaterialConstraintEnums(string tokenKey, List<BestmixFormulaMaterialConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedFeedingSheetMaterialConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }

            /// <summary>
            /// Filled only by RegisterTranslatedGeneralConstraintEnums, keyed by an instance Token.
            /// </summary>
            private static ConcurrentDictionary<string, ConcurrentDictionary<string, BestmixFormulaGeneralConstraintType>> TranslatedGeneralConstraintTypes { get; }

            public static BestmixFormulaGeneralConstraintType GetTranslatedGeneralConstraintType(string tokenKey, string constraintTypeName)
            {
                var dictionary = TranslatedGeneralConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.GetValueForKey(constraintTypeName);
            }

            public static List<BestmixFormulaGeneralConstraintType> GetTranslatedGeneralConstraintTypes(string tokenKey)
            {
                var dictionary = TranslatedGeneralConstraintTypes.GetValueForKey(tokenKey);

                return dictionary?.Values.ToList();
            }

            /// <summary>
            /// Like the other registers, it replaces any set already stored under the key rather
            /// than adding to it.
            /// </summary>
            public static void RegisterTranslatedGeneralConstraintEnums(string tokenKey, List<BestmixFormulaGeneralConstraintType> types)
            {
                var typesDictionary = types.ToConcurrentDictionary(i => i.Name, i => i, StringComparer.InvariantCultureIgnoreCase);
                TranslatedGeneralConstraintTypes.AddOrUpdate(tokenKey, typesDictionary, (id, dictionary) => typesDictionary);
            }
            /// <summary>
            /// Removes one key from all six maps, whichever category it was registered in. A
            /// batch-processing key is removed here only if it is passed with its "_" + formulaId
            /// suffix.
            /// </summary>
            public static void UnRegister(string tokenKey)
            {
                TranslatedMaterialConstraintTypes.TryRemove(tokenKey, out _);
                TranslatedConsolidatedMaterialConstraintTypes.TryRemove(tokenKey, out _);
                TranslatedInternalMaterialConstraintTypes.TryRemove(tokenKey, out _);
                TranslatedExternalMaterialConstraintTypes.TryRemove(tokenKey, out _);
                TranslatedFeedingSheetMaterialConstraintTypes.TryRemove(tokenKey, out _);
                TranslatedGeneralConstraintTypes.TryRemove(tokenKey, out _);
            }
        }
    }
}
