/*
 * Holds one dimension's data for a single recipe and is persisted as a domain object. It stores
 * recipe-specific constraint collections, label and declaration settings, an evaporation factor,
 * swing settings and a reason for change. Its identity is built from the dimension id and
 * FormulaId, and the Recipe, Formula and DisplayValue getters all resolve that same id on each
 * read. Each setter compares the old and new value first and raises change notifications only when
 * they differ, so assigning an unchanged value has no visible effect.
 */
using System;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.TranslateTokens;
using Newtonsoft.Json;
using Norrorel.Framework;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// ReasonForChange below is the member that satisfies IHasReasonForChange.
    /// </summary>
    public sealed class RecipeDimension : FormulaDimension, IHasReasonForChange
    {
        private int formulaId;
        private ConcentrateRatioConstraintCollection concentrateRatioConstraints;
        private CalculatedMinMaxNutrientConstraintCollection calculatedMinMaxNutrientConstraints;
        private CalculatedMinMaxConcentrateRatioConstraintCollection calculatedMinMaxConcentrateRatioConstraints;
        private UsedMainMaterialConstraintCollection usedMainMaterialConstraints;
        private Blobs.Labels.ListIngredientsSettings listIngredientsSettings;
        private RecipeDeclarationSettings recipeDeclarationSettings;
        private string reasonForChange;
        private double evaporationFactor;
        private bool swingUseConstraints;
        private Blobs.Swing.Deviations.SwingDeviations swingDeviations;
        private IngoingNutrientConstraintCollection ingoingNutrientConstraints;

        /// <summary>
        /// Assigns through the properties rather than the fields, so each assignment also raises
        /// its change notification. ReasonForChange and SwingDeviations are not assigned here and
        /// start as null, so callers reading them must handle null.
        /// </summary>
        public RecipeDimension()
        {
            InitializeFormulaDimension();
            CalculatedMinMaxNutrientConstraints = new CalculatedMinMaxNutrientConstraintCollection();
            CalculatedMinMaxConcentrateRatioConstraints = new CalculatedMinMaxConcentrateRatioConstraintCollection();
            ConcentrateRatioConstraints = new ConcentrateRatioConstraintCollection();
            UsedMainMaterialConstraints = new UsedMainMaterialConstraintCollection();
            IngoingNutrientConstraints = new IngoingNutrientConstraintCollection();
            ListIngredientsSettings = new Blobs.Labels.ListIngredientsSettings();
            RecipeDeclarationSettings = new RecipeDeclarationSettings();
            // Starts at 1 rather than the default double value of 0.
            EvaporationFactor = 1;
        }

        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key combines DimensionId and FormulaId. Changing FormulaId therefore changes
                // the key, which is why the FormulaId setter also notifies DomainKey.
                return CreateDomainKey(DimensionId, FormulaId);
            }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // Returns the shared no-key constant, so this object has no security key of its
                // own.
                return Constants.SECURITYKEYNONE;
            }
        }

        /// <summary>
        /// Second component of the domain key, after the dimension id used in DomainKey.
        /// </summary>
        [DomainKeyField(2)]
        [RequiredField, DatabaseField, ProtectedField]
        [FieldToken("Field_Recipe")]
        [AlwaysAvailableField]
        public override int FormulaId
        {
            get
            {
                return formulaId;
            }
            set
            {
                // The early return keeps the five notifications below from firing when the same id
                // is assigned again.
                if (formulaId == value)
                    return;
                formulaId = value;
                // DomainKey, Recipe, Formula and DisplayValue all derive from FormulaId in their
                // getters, so they are announced as changed along with FormulaId itself.
                NotifyOfPropertyChange("DomainKey");
                NotifyOfPropertyChange("Recipe");
                NotifyOfPropertyChange("Formula");
                NotifyOfPropertyChange("DisplayValue");
                NotifyOfPropertyChange("FormulaId");
            }
        }

        [JsonIgnore]
        public ListRecipe Recipe
        {
            get
            {
                // Looked up again on every read instead of being cached in a field, so it follows
                // FormulaId as soon as that changes.
                return GetListObject<ListRecipe>(FormulaId, true);
            }
        }

        [JsonIgnore]
        public override IListFormula Formula
        {
            get
            {
                // Exposes the same lookup as Recipe through the base class's IListFormula type.
                return Recipe;
            }
        }

        [DatabaseField, RefMapId(4)]
        public ConcentrateRatioConstraintCollection ConcentrateRatioConstraints
        {
            get
            {
                return concentrateRatioConstraints;
            }
            set
            {
                // The static Equals is null-safe and uses the collection's own equality. Assigning
                // the same instance, or an equal one, does nothing.
                if (Equals(concentrateRatioConstraints, value))
                    return;
                concentrateRatioConstraints = value;
                NotifyOfPropertyChange("ConcentrateRatioConstraints");
            }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            get
            {
                // The null-conditional operators turn a missing Dimension or Recipe into empty
                // text rather than an exception. For example, Dimension "D1"/"Dry" with recipe
                // "Feed A" gives "D1 - Dry - <translated token> Feed A". With both missing it
                // gives " -  - <translated token> ".
                return $"{Dimension?.Code} - {Dimension?.DescriptionOrNoDescription} - {BestmixToken.Field_Recipe.TokenTranslatedValue} {Recipe?.DescriptionOrNoDescription}";
            }
        }

        [DatabaseField, RefMapId(5)]
        public CalculatedMinMaxNutrientConstraintCollection CalculatedMinMaxNutrientConstraints
        {
            get
            {
                return calculatedMinMaxNutrientConstraints;
            }
            set
            {
                // Same change guard as ConcentrateRatioConstraints. A new collection that compares
                // equal to the current one is not stored.
                if (Equals(calculatedMinMaxNutrientConstraints, value))
                    return;
                calculatedMinMaxNutrientConstraints = value;
                NotifyOfPropertyChange("CalculatedMinMaxNutrientConstraints");
            }
        }

        [DatabaseField, RefMapId(6)]
        public CalculatedMinMaxConcentrateRatioConstraintCollection CalculatedMinMaxConcentrateRatioConstraints
        {
            get
            {
                return calculatedMinMaxConcentrateRatioConstraints;
            }
            set
            {
                if (Equals(calculatedMinMaxConcentrateRatioConstraints, value))
                    return;
                calculatedMinMaxConcentrateRatioConstraints = value;
                NotifyOfPropertyChange("CalculatedMinMaxConcentrateRatioConstraints");
            }
        }

        [DatabaseField, RefMapId(144)]
        public UsedMainMaterialConstraintCollection UsedMainMaterialConstraints
        {
            get
            {
                return usedMainMaterialConstraints;
            }
            set
            {
                if (Equals(usedMainMaterialConstraints, value))
                    return;
                usedMainMaterialConstraints = value;
                NotifyOfPropertyChange("UsedMainMaterialConstraints");
            }
        }

        [DatabaseField, RefMapId(175)]
        public Blobs.Labels.ListIngredientsSettings ListIngredientsSettings
        {
            get
            {
                return listIngredientsSettings;
            }
            set
            {
                // Same change guard as ConcentrateRatioConstraints. A settings object that
                // compares equal to the current one is not stored.
                if (Equals(listIngredientsSettings, value))
                    return;
                listIngredientsSettings = value;
                NotifyOfPropertyChange("ListIngredientsSettings");
            }
        }

        [DatabaseField, RefMapId(176)]
        public RecipeDeclarationSettings RecipeDeclarationSettings
        {
            get
            {
                return recipeDeclarationSettings;
            }
            set
            {
                if (Equals(recipeDeclarationSettings, value))
                    return;
                recipeDeclarationSettings = value;
                NotifyOfPropertyChange("RecipeDeclarationSettings");
            }
        }

        [DatabaseField]
        [FieldToken("Field_ReasonForChange")]
        public string ReasonForChange
        {
            get
            {
                return reasonForChange;
            }
            set
            {
                // Uses an ordinal comparison, so values differing only in letter case still count
                // as a change. Null to null is treated as unchanged.
                if (String.Equals(reasonForChange, value, StringComparison.Ordinal))
                    return;
                reasonForChange = value;
                NotifyOfPropertyChange("ReasonForChange");
            }
        }

        [DatabaseField]
        public double EvaporationFactor
        {
            get
            {
                return evaporationFactor;
            }
            set
            {
                // Uses exact floating-point comparison, so even a tiny difference such as 1 to
                // 1.0000001 is stored and notified.
                if (evaporationFactor == value)
                    return;
                evaporationFactor = value;
                NotifyOfPropertyChange("EvaporationFactor");
            }
        }

        [DatabaseField]
        public override bool SwingUseConstraints
        {
            get
            {
                return swingUseConstraints;
            }
            set
            {
                // The change guard applies to this override just as it does to the other setters.
                if (swingUseConstraints == value)
                    return;
                swingUseConstraints = value;
                NotifyOfPropertyChange("SwingUseConstraints");
            }
        }

        /// <summary>
        /// Stored as a database field, but unlike the other complex properties it has no RefMapId
        /// and is marked RefMapIgnore.
        /// </summary>
        [DatabaseField, RefMapIgnore]
        public Blobs.Swing.Deviations.SwingDeviations SwingDeviations
        {
            get
            {
                return swingDeviations;
            }
            set
            {
                if (Equals(swingDeviations, value))
                    return;
                swingDeviations = value;
                NotifyOfPropertyChange("SwingDeviations");
            }
        }

        [DatabaseField, RefMapId(217)]
        public IngoingNutrientConstraintCollection IngoingNutrientConstraints
        {
            get
            {
                return ingoingNutrientConstraints;
            }
            set
            {
                // Same change guard as the other collection setters.
                if (Equals(ingoingNutrientConstraints, value))
                    return;
                ingoingNutrientConstraints = value;
                NotifyOfPropertyChange("IngoingNutrientConstraints");
            }
        }

        public override RecipeDimension CloneWithoutRelatedData()
        {
            // Delegates to the generic base helper with the concrete type, so callers receive a
            // RecipeDimension without casting.
            return CloneWithoutRelatedData<RecipeDimension>();
        }
    }
}
