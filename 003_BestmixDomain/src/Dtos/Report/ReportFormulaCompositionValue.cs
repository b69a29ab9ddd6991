/*
 * Wraps one composition line of a formula for reporting: a CompositionValue supplies the raw
 * amounts, and settable factors, flags and overlays turn them into the many report columns, which
 * are exposed as computed read-only properties. Every setter compares with the stored value and
 * returns early when nothing changed. Otherwise it raises change notifications for each computed
 * property that reads the value, and then for its own name. IsConsolidated blanks most
 * recipe-level and constraint columns, DisplayTypeName picks percentage or batch scaling for the
 * Option columns, and the material comes from a concentrate recipe, a product or the composition
 * value. Assign CompositionValue before reading, since most getters dereference it directly.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Security;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Norrorel.Framework.Extensions;

namespace Bestmix.Domain.Dtos.Report
{
    /// <summary>
    /// A blob value that also implements IHasDisplaySequence. Almost all of its state is a handful
    /// of stored inputs. Everything else is recomputed on every read from those inputs, so nothing
    /// is cached that could go stale. The notification lists in the setters are the only thing that
    /// keeps bound views in step with those recomputations.
    /// </summary>
    public class ReportFormulaCompositionValue: BlobValue, IHasDisplaySequence
    {
        /// <summary>
        /// The constructor assigns nothing. PercentageFactor and BatchFactor start at 1, the
        /// subrecipe factors start null, and every reference such as CompositionValue,
        /// MaterialConstraint and Product starts null until a caller sets it.
        /// </summary>
        public ReportFormulaCompositionValue()
        {
        }

        #region Properties

        #region DomainKey

        /// <summary>
        /// This is a key that can be used unique identify something. It will be created using
        /// all the [DomainKeyField(x)] properties that are not equal to NULL. These fields
        /// have to be in a sequence.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate, ParentIndex);

        /// <summary>
        /// This is built by the same CreateDomainKey helper as DomainKey, but without ParentIndex.
        /// Example: one ingredient with MaterialId 7 placed under parents with ParentIndex 0 and 3
        /// yields two different DomainKeys but a single MaterialDomainKey, so this key groups rows
        /// by material across parents.
        /// </summary>
        [JsonIgnore]
        public string MaterialDomainKey => CreateDomainKey(MaterialId, MaterialTypeName, IsConcentrate);

        /// <summary>
        /// When the composition value carries Id -1, is a concentrate and ConcentrateRecipeId has a
        /// value, the concentrate recipe id is used instead. Example: Id -1, IsConcentrate true,
        /// ConcentrateRecipeId 42 gives 42. With Id 15, or with ConcentrateRecipeId null, the
        /// result is the composition Id itself. Reading this throws while CompositionValue is still
        /// null.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(1)]
        public int MaterialId => CompositionValue.Id == -1 && IsConcentrate && ConcentrateRecipeId != null ? ConcentrateRecipeId.Value : CompositionValue.Id;

        /// <summary>
        /// This is read straight from CompositionValue and serves as key field 2. MaterialType,
        /// IsIngredient and IsRecipeBase are all derived from this string, so they change together
        /// whenever CompositionValue is replaced.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(2)]
        [EnumNameField(nameof(MaterialType))]
        public string MaterialTypeName => CompositionValue.MaterialTypeName;

        /// <summary>
        /// These are classified by type name through DomainTypeHelper on every read. The
        /// CompositionValue setter notifies both, because swapping the composition value can change
        /// the type name.
        /// </summary>
        [JsonIgnore]
        public bool IsIngredient => DomainTypeHelper.IsIngredient(MaterialTypeName);

        [JsonIgnore]
        public bool IsRecipeBase => DomainTypeHelper.IsRecipeBase(MaterialTypeName);

        /// <summary>
        /// This is key field 3, and it is also one of the three conditions in MaterialId that allow
        /// the concentrate recipe id to replace the composition Id.
        /// </summary>
        [JsonIgnore]
        [DomainKeyField(3)]
        public bool IsConcentrate => CompositionValue.IsConcentrate;

        #endregion

        /// <summary>
        /// The backing store for Index. Index is not a DomainKeyField, so changing it never alters
        /// either key.
        /// </summary>
        private int _index;

        /// <summary>
        /// Unlike ParentIndex, this does not take part in any key and no computed property reads
        /// it, so its setter notifies only itself.
        /// </summary>
        public int Index
        {
            get => _index;
            set
            {
                // This early return is the common guard used by every setter here. Assigning an
                // equal value raises no notifications at all, which keeps repeated bulk
                // assignments from refreshing the whole row.
                if (_index == value) return;

                _index = value;
                NotifyOfPropertyChange(() => Index);
            }
        }

        /// <summary>
        /// The backing store for ParentIndex. It defaults to 0, which is still a valid key
        /// component.
        /// </summary>
        private int _parentIndex;

        /// <summary>
        /// This is key field 4, the last field. The setter notifies DomainKey before ParentIndex so
        /// that key-based listeners see the new key. MaterialDomainKey is left alone, because it
        /// omits this field.
        /// </summary>
        [DomainKeyField(4)]
        public int ParentIndex
        {
            get => _parentIndex;
            set
            {
                if (_parentIndex == value) return;

                _parentIndex = value;
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => ParentIndex);
            }
        }

        /// <summary>
        /// The backing store for the consolidation flag. Most recipe-level, constraint, price and
        /// difference getters test it first and return null, or false for the flags, when it is
        /// set.
        /// </summary>
        private bool _isConsolidated;

        /// <summary>
        /// Toggling consolidation changes the result of every getter that tests IsConsolidated, so
        /// the setter notifies that whole set. Columns that ignore the flag, such as Amount, Batch
        /// or ReferenceAmount, are not in the list, because their values do not move.
        /// </summary>
        public bool IsConsolidated
        {
            get => _isConsolidated;
            set
            {
                if (_isConsolidated == value) return;

                _isConsolidated = value;
                // Version is included because its getter returns null while consolidated and the
                // material version otherwise.
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => WeightInSubrecipe);
                NotifyOfPropertyChange(() => AmountRecipe);
                NotifyOfPropertyChange(() => BatchRecipe);
                NotifyOfPropertyChange(() => AmountRecipeOption);
                NotifyOfPropertyChange(() => AmountDMRecipe);
                NotifyOfPropertyChange(() => BatchDMRecipe);
                NotifyOfPropertyChange(() => AmountDMRecipeOption);
                NotifyOfPropertyChange(() => AmountRefRecipe);
                NotifyOfPropertyChange(() => BatchRefRecipe);
                NotifyOfPropertyChange(() => AmountRefRecipeOption);
                NotifyOfPropertyChange(() => DMMaterial);
                NotifyOfPropertyChange(() => Minimum);
                NotifyOfPropertyChange(() => MinimumBatch);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => Maximum);
                NotifyOfPropertyChange(() => MaximumBatch);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimit);
                NotifyOfPropertyChange(() => LowerLimitBatch);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimit);
                NotifyOfPropertyChange(() => UpperLimitBatch);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualBatchOnType);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => MaterialDMValueUnformatted);
                NotifyOfPropertyChange(() => MaterialDMValueFormatted);
                NotifyOfPropertyChange(() => IngredientPriceOnDM);
                NotifyOfPropertyChange(() => IngredientPriceOnPercentageDM);
                NotifyOfPropertyChange(() => CostPerUnit);
                NotifyOfPropertyChange(() => CostPerUnitStd);
                NotifyOfPropertyChange(() => From);
                NotifyOfPropertyChange(() => Till);
                NotifyOfPropertyChange(() => LowerPrice);
                NotifyOfPropertyChange(() => UpperPrice);
                NotifyOfPropertyChange(() => NewPercentage);
                NotifyOfPropertyChange(() => ReferenceAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRefRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmount);
                NotifyOfPropertyChange(() => ReferenceDiffBatch);
                NotifyOfPropertyChange(() => ReferenceDiffAmountOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDM);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtDM);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRef);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRef);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmount);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatch);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchtDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipOption);
                // RoundedWeightInSubrecipe and IsFloater also depend on the flag: the first
                // becomes null and the second becomes false while consolidated.
                NotifyOfPropertyChange(() => RoundedWeightInSubrecipe);
                NotifyOfPropertyChange(() => IsFloater);
                NotifyOfPropertyChange(() => ProductionMinimum);
                NotifyOfPropertyChange(() => Capacity);
                NotifyOfPropertyChange(() => StepValue);
                NotifyOfPropertyChange(() => IngredientHasSiteCustomerOverlays);
                NotifyOfPropertyChange(() => ReferenceDiffAbsolute);
                NotifyOfPropertyChange(() => ReferenceDiffAbsoluteIngoing);
                NotifyOfPropertyChange(() => ReferenceDiffOnDM);
                NotifyOfPropertyChange(() => ReferenceDiffOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffOnDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionWeightInSubrecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffWeightInSubrecipe);
                // The flag's own notification comes last, after all the properties derived from
                // it, which is the same order every setter in this class follows.
                NotifyOfPropertyChange(() => IsConsolidated);
            }
        }

        private bool _consolidatedToHigherLevel;

        public bool ConsolidatedToHigherLevel
        {
            get => _consolidatedToHigherLevel;
            set
            {
                if (_consolidatedToHigherLevel == value) return;

                _consolidatedToHigherLevel = value;
                NotifyOfPropertyChange(() => ConsolidatedToHigherLevel);
            }
        }

        #region Menu options overlays
        #region Price1

        /// <summary>
        /// The backing store for Price1. MaterialPrice reads this only when
        /// HasReportPricelistAssigned is true. Otherwise MaterialPrice falls back to
        /// CompositionValue.VisualPrice.
        /// </summary>
        private double? _price1;

        public double? Price1
        {
            get => _price1;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null versus a number as unequal.
                // Setting null over null is therefore silent, while clearing a stored price does
                // notify.
                if (Nullable.Equals(_price1, value)) return;

                _price1 = value;
                NotifyOfPropertyChange(() => MaterialPrice);
                NotifyOfPropertyChange(() => Price1);
            }
        }
        #endregion

        #region Price2
        /// <summary>
        /// Price2 and Price3 reach MaterialPrice2 and MaterialPrice3 directly. Only the ShowPrices
        /// permission gates them, and the pricelist flag plays no part.
        /// </summary>
        private double? _price2;

        public double? Price2
        {
            get => _price2;
            set
            {
                if (Nullable.Equals(_price2, value)) return;

                _price2 = value;
                NotifyOfPropertyChange(() => MaterialPrice2);
                NotifyOfPropertyChange(() => Price2);
            }
        }
        #endregion

        #region Price3
        private double? _price3;

        public double? Price3
        {
            get => _price3;
            set
            {
                if (Nullable.Equals(_price3, value)) return;

                _price3 = value;
                NotifyOfPropertyChange(() => MaterialPrice3);
                NotifyOfPropertyChange(() => Price3);
            }
        }
        #endregion

        #region PriceContribution1
        /// <summary>
        /// Each PriceContribution value maps one to one onto the matching MaterialPriceContribution
        /// getter, which hides it when prices may not be shown.
        /// </summary>
        private double? _priceContribution1;

        public double? PriceContribution1
        {
            get => _priceContribution1;
            set
            {
                if (Nullable.Equals(_priceContribution1, value)) return;

                _priceContribution1 = value;
                NotifyOfPropertyChange(() => MaterialPriceContribution);
                NotifyOfPropertyChange(() => PriceContribution1);
            }
        }
        #endregion

        #region PriceContribution2
        private double? _priceContribution2;

        public double? PriceContribution2
        {
            get => _priceContribution2;
            set
            {
                if (Nullable.Equals(_priceContribution2, value)) return;

                _priceContribution2 = value;
                NotifyOfPropertyChange(() => MaterialPriceContribution2);
                NotifyOfPropertyChange(() => PriceContribution2);
            }
        }
        #endregion

        #region PriceContribution3
        private double? _priceContribution3;

        public double? PriceContribution3
        {
            get => _priceContribution3;
            set
            {
                if (Nullable.Equals(_priceContribution3, value)) return;

                _priceContribution3 = value;
                NotifyOfPropertyChange(() => MaterialPriceContribution3);
                NotifyOfPropertyChange(() => PriceContribution3);
            }
        }
        #endregion

        #region HasReportPricelistAssigned

        /// <summary>
        /// This switches MaterialPrice between the overlay Price1 and the composition's own
        /// VisualPrice. That is why only MaterialPrice is notified besides the flag itself.
        /// </summary>
        private bool _hasReportPricelistAssigned;

        public bool HasReportPricelistAssigned
        {
            get => _hasReportPricelistAssigned;
            set
            {
                if (_hasReportPricelistAssigned == value) return;

                _hasReportPricelistAssigned = value;
                NotifyOfPropertyChange(() => MaterialPrice);
                NotifyOfPropertyChange(() => HasReportPricelistAssigned);
            }
        }
        #endregion

        #region ListObjectOverlays

        /// <summary>
        /// The language id passed to every GetText call in this class, namely for the material
        /// descriptions, quantity unit and measure, and also passed into constraint type
        /// translation.
        /// </summary>
        private int _reportLanguageId;

        public int ReportLanguageId
        {
            get => _reportLanguageId;
            set
            {
                if (_reportLanguageId == value) return;

                _reportLanguageId = value;
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => QuantityUnit);
                NotifyOfPropertyChange(() => Measure);
                NotifyOfPropertyChange(() => ReportLanguageId);
            }
        }

        /// <summary>
        /// This selects the ListUnitSystem list object. That object feeds UnitSystem, the
        /// constraint type translations and the dry-matter formatter, and through the formatter the
        /// decimals of MaterialDMValueFormatted.
        /// </summary>
        private int _unitSystemId;

        public int UnitSystemId
        {
            get => _unitSystemId;
            set
            {
                if (_unitSystemId == value) return;

                _unitSystemId = value;
                NotifyOfPropertyChange(() => UnitSystem);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => DryMatterNutrientDisplayFormatter);
                NotifyOfPropertyChange(() => MaterialDMValueFormatted);
                NotifyOfPropertyChange(() => UnitSystemId);
            }
        }

        /// <summary>
        /// The nutrient id handed to the unit system's GetFormatter. A change therefore alters the
        /// decimals used by MaterialDMValueFormatted.
        /// </summary>
        private int? _dryMatterNutrientId;

        public int? DryMatterNutrientId
        {
            get => _dryMatterNutrientId;
            set
            {
                if (Nullable.Equals(_dryMatterNutrientId, value)) return;

                _dryMatterNutrientId = value;
                NotifyOfPropertyChange(() => DryMatterNutrientDisplayFormatter);
                NotifyOfPropertyChange(() => MaterialDMValueFormatted);
                NotifyOfPropertyChange(() => DryMatterNutrientId);
            }
        }

        /// <summary>
        /// The default of 1 leaves percentages unscaled. For example, VisualAmountPercentageMain
        /// 12.5 gives an Amount of 12.5 until a caller assigns another factor.
        /// </summary>
        private double _percentageFactor = 1;

        /// <summary>
        /// OptionFactor resolves to this value unless the display type is batch weight. The setter
        /// therefore refreshes both the Option columns and the plain percentage columns.
        /// </summary>
        public double PercentageFactor
        {
            get => _percentageFactor;
            set
            {
                // This is an exact double comparison. A recomputed factor that differs only in the
                // last bit still counts as a change and triggers every notification below.
                if (_percentageFactor == value) return;

                _percentageFactor = value;
                // This first block covers the Option-based columns and ConstraintOptionFactor,
                // which follow this factor whenever OptionFactor picks PercentageFactor.
                NotifyOfPropertyChange(() => OptionFactor);
                NotifyOfPropertyChange(() => ConstraintOptionFactor);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => AmountOption);
                NotifyOfPropertyChange(() => AmountDMOption);
                NotifyOfPropertyChange(() => AmountRefOption);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => ReferenceAmountOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefOption);
                NotifyOfPropertyChange(() => AmountEvaporatedOption);

                // This second block covers the percentage columns, including the constraint
                // limits, which are scaled through ConstraintPercentageFactor.
                NotifyOfPropertyChange(() => ConstraintPercentageFactor);
                NotifyOfPropertyChange(() => Minimum);
                NotifyOfPropertyChange(() => Maximum);
                NotifyOfPropertyChange(() => LowerLimit);
                NotifyOfPropertyChange(() => UpperLimit);
                NotifyOfPropertyChange(() => Amount);
                NotifyOfPropertyChange(() => AmountDM);
                NotifyOfPropertyChange(() => AmountRef);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => ReferenceAmount);
                NotifyOfPropertyChange(() => ReferenceAmountDM);
                NotifyOfPropertyChange(() => ReferenceAmountRef);
                NotifyOfPropertyChange(() => ReferenceDiffAmount);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDM);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRef);
                NotifyOfPropertyChange(() => PreviousSolutionAmount);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDM);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmount);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRef);
                NotifyOfPropertyChange(() => AmountPercentageEvaporated);
                NotifyOfPropertyChange(() => PercentageFactor);
            }
        }

        /// <summary>
        /// This mirrors PercentageFactor for batch columns. The default 1 leaves Batch equal to the
        /// raw percentage. OptionFactor picks it when DisplayTypeName matches the batch-weight
        /// display type.
        /// </summary>
        private double _batchFactor = 1;

        public double BatchFactor
        {
            get => _batchFactor;
            set
            {
                if (_batchFactor == value) return;

                _batchFactor = value;
                NotifyOfPropertyChange(() => OptionFactor);
                NotifyOfPropertyChange(() => ConstraintOptionFactor);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => AmountOption);
                NotifyOfPropertyChange(() => AmountDMOption);
                NotifyOfPropertyChange(() => AmountRefOption);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => ReferenceAmountOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefOption);
                NotifyOfPropertyChange(() => AmountEvaporatedOption);

                // These are the batch counterparts of the percentage columns, scaled by
                // BatchFactor or ConstraintBatchFactor.
                NotifyOfPropertyChange(() => ConstraintBatchFactor);
                NotifyOfPropertyChange(() => MinimumBatch);
                NotifyOfPropertyChange(() => MaximumBatch);
                NotifyOfPropertyChange(() => LowerLimitBatch);
                NotifyOfPropertyChange(() => UpperLimitBatch);
                NotifyOfPropertyChange(() => Batch);
                NotifyOfPropertyChange(() => BatchDM);
                NotifyOfPropertyChange(() => BatchRef);
                NotifyOfPropertyChange(() => VisualBatchOnType);
                NotifyOfPropertyChange(() => ReferenceBatch);
                NotifyOfPropertyChange(() => ReferenceBatchDM);
                NotifyOfPropertyChange(() => ReferenceBatchRef);
                NotifyOfPropertyChange(() => ReferenceDiffBatch);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtDM);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRef);
                NotifyOfPropertyChange(() => PreviousSolutionBatch);
                NotifyOfPropertyChange(() => PreviousSolutionBatchDM);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatch);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchtDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRef);
                NotifyOfPropertyChange(() => AmountBatchEvaporated);
                NotifyOfPropertyChange(() => BatchFactor);
            }
        }

        /// <summary>
        /// This is nullable and null by default. Because multiplying a double? by null gives null,
        /// every recipe-level percentage column stays null until this factor is set.
        /// </summary>
        private double? _percentageFactorInSubrecipe;

        /// <summary>
        /// OptionFactorInSubrecipe may resolve to this value, so the recipe Option columns are
        /// refreshed before the plain recipe percentage columns.
        /// </summary>
        public double? PercentageFactorInSubrecipe
        {
            get => _percentageFactorInSubrecipe;
            set
            {
                if (Nullable.Equals(_percentageFactorInSubrecipe, value)) return;

                _percentageFactorInSubrecipe = value;
                NotifyOfPropertyChange(() => OptionFactorInSubrecipe);
                NotifyOfPropertyChange(() => AmountRecipeOption);
                NotifyOfPropertyChange(() => AmountDMRecipeOption);
                NotifyOfPropertyChange(() => AmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipOption);

                NotifyOfPropertyChange(() => AmountRecipe);
                NotifyOfPropertyChange(() => AmountDMRecipe);
                NotifyOfPropertyChange(() => AmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => PercentageFactorInSubrecipe);
            }
        }

        private double? _batchFactorInSubrecipe;

        /// <summary>
        /// This also drives RoundedWeightInSubrecipe, which multiplies the subrecipe percentage by
        /// this factor. A null factor therefore blanks that weight as well.
        /// </summary>
        public double? BatchFactorInSubrecipe
        {
            get => _batchFactorInSubrecipe;
            set
            {
                if (Nullable.Equals(_batchFactorInSubrecipe, value)) return;

                _batchFactorInSubrecipe = value;
                NotifyOfPropertyChange(() => OptionFactorInSubrecipe);
                NotifyOfPropertyChange(() => AmountRecipeOption);
                NotifyOfPropertyChange(() => AmountDMRecipeOption);
                NotifyOfPropertyChange(() => AmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipOption);

                NotifyOfPropertyChange(() => BatchRecipe);
                NotifyOfPropertyChange(() => BatchDMRecipe);
                NotifyOfPropertyChange(() => BatchRefRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRefRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => RoundedWeightInSubrecipe);
                NotifyOfPropertyChange(() => BatchFactorInSubrecipe);
            }
        }

        /// <summary>
        /// The backing store for DisplayTypeName. It decides which factor the Option getters use.
        /// </summary>
        private string _displayTypeName;

        /// <summary>
        /// Changing the display type can swap both OptionFactor and OptionFactorInSubrecipe between
        /// their percentage and batch sources, and it changes the flag passed by
        /// ConstraintTypeBatch. Comparison is ordinal and case-sensitive, matching the plain ==
        /// test in the getters.
        /// </summary>
        public string DisplayTypeName
        {
            get => _displayTypeName;
            set
            {
                if (string.Equals(_displayTypeName, value, StringComparison.Ordinal)) return;

                _displayTypeName = value;
                NotifyOfPropertyChange(() => OptionFactor);
                NotifyOfPropertyChange(() => ConstraintOptionFactor);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => AmountOption);
                NotifyOfPropertyChange(() => AmountDMOption);
                NotifyOfPropertyChange(() => AmountRefOption);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => ReferenceAmountOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefOption);
                NotifyOfPropertyChange(() => AmountEvaporatedOption);

                NotifyOfPropertyChange(() => OptionFactorInSubrecipe);
                NotifyOfPropertyChange(() => AmountRecipeOption);
                NotifyOfPropertyChange(() => AmountDMRecipeOption);
                NotifyOfPropertyChange(() => AmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => DisplayTypeName);
            }
        }

        private string _referenceExternalConstraintName;

        /// <summary>
        /// This name is one input to the constraint type translation, so a change refreshes the
        /// three translated constraint type strings.
        /// </summary>
        public string ReferenceExternalConstraintName
        {
            get => _referenceExternalConstraintName;
            set
            {
                if (string.Equals(_referenceExternalConstraintName, value, StringComparison.Ordinal)) return;

                _referenceExternalConstraintName = value;
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => ReferenceExternalConstraintName);
            }
        }

        private bool _isMainFormulaAsRecipeBase;

        /// <summary>
        /// This flag is passed into the constraint type translation, so only the three
        /// ConstraintType strings and the flag itself are notified.
        /// </summary>
        public bool IsMainFormulaAsRecipeBase
        {
            get => _isMainFormulaAsRecipeBase;
            set
            {
                if (_isMainFormulaAsRecipeBase == value) return;

                _isMainFormulaAsRecipeBase = value;
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => IsMainFormulaAsRecipeBase);
            }
        }

        private int? _siteId;

        public int? siteId
        {
            get => _siteId;
            set
            {
                if (Nullable.Equals(_siteId, value)) return;

                _siteId = value;
                NotifyOfPropertyChange(() => siteId);
            }
        }

        private int _level;

        /// <summary>
        /// A Level of 0 suppresses the subrecipe weights. WeightInSubrecipe and the two
        /// previous-solution weights return a value only when Level is non-zero and the row is not
        /// consolidated.
        /// </summary>
        public int Level
        {
            get => _level;
            set
            {
                if (_level == value) return;

                _level = value;
                NotifyOfPropertyChange(() => WeightInSubrecipe);
                NotifyOfPropertyChange(() => PreviousSolutionWeightInSubrecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffWeightInSubrecipe);
                NotifyOfPropertyChange(() => Level);
            }
        }

        /// <summary>
        /// Depending on the batch setting one of the factors is returned
        /// </summary>
        [JsonIgnore]
        public double OptionFactor => DisplayTypeName == NorrorelEnums.BestmixCompositionDisplayType.OnBatchWeight.Name ? BatchFactor : PercentageFactor;

        /// <summary>
        /// Depending on the batch setting one of the factors is returned
        /// </summary>
        [JsonIgnore]
        public double? OptionFactorInSubrecipe => DisplayTypeName == NorrorelEnums.BestmixCompositionDisplayType.OnBatchWeight.Name ? BatchFactorInSubrecipe : PercentageFactorInSubrecipe;

        #endregion

        #endregion

        #endregion

        #region Overlays
        #region Constraint

        /// <summary>
        /// The percentage factor is adjusted for the report constraint type by
        /// GetConstraintTypeFactor. It scales the constraint limits rather than the amounts.
        /// </summary>
        [JsonIgnore]
        public double ConstraintPercentageFactor => BestmixFormulaMaterialConstraintType.GetConstraintTypeFactor(ReportConstraintType, PercentageFactor);

        /// <summary>
        /// This is the batch counterpart. It uses the same constraint type but starts from
        /// BatchFactor.
        /// </summary>
        [JsonIgnore]
        public double ConstraintBatchFactor => BestmixFormulaMaterialConstraintType.GetConstraintTypeFactor(ReportConstraintType, BatchFactor);

        /// <summary>
        /// This follows OptionFactor, so it inherits the display-type choice between batch and
        /// percentage before the constraint-type adjustment is applied.
        /// </summary>
        [JsonIgnore]
        public double ConstraintOptionFactor => BestmixFormulaMaterialConstraintType.GetConstraintTypeFactor(ReportConstraintType, OptionFactor);

        #endregion

        /// <summary>
        /// The type name is looked up on every read. A name that GetByName cannot resolve is passed
        /// through as whatever that lookup returns.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// This is taken directly from the composition value, independent of any Product or
        /// ConcentrateRecipeId overrides that affect Material.
        /// </summary>
        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => CompositionValue.MaterialTypedId;

        /// <summary>
        /// The null-conditional makes this null when no MaterialScrapValue is assigned, rather than
        /// failing.
        /// </summary>
        [JsonIgnore]
        public double? MaterialScrapPercentage => MaterialScrapValue?.VisualScrapValue;

        /// <summary>
        /// The code is read from the resolved Material without a null check, so Material must
        /// resolve to an object before this is read.
        /// </summary>
        [JsonIgnore]
        public string MaterialCode => Material.Code;

        /// <summary>
        /// For ingredients with a non-blank overlay description, the overlay wins. Otherwise the
        /// material description is translated into ReportLanguageId. Because ?. short-circuits the
        /// whole chain, a missing Material yields null instead of failing. Example: an ingredient
        /// whose overlay is only spaces still shows the material's own description.
        /// </summary>
        [JsonIgnore]
        public string MaterialDescription => MaterialTypeName != BestmixDomainType.Ingredient.Name || string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? Material?.Description.GetText(ReportLanguageId) : IngredientOverlayDescription;

        /// <summary>
        /// This translates the extended description into ReportLanguageId. It reads Material
        /// without ?., so Material must resolve.
        /// </summary>
        [JsonIgnore]
        public string MaterialExtendedDescription => Material.ExtendedDescription.GetText(ReportLanguageId);

        /// <summary>
        /// This makes the same choice as MaterialDescription but returns the untranslated text
        /// object. The overlay string is wrapped in LanguageIndependentMultiLanguageTextRead, so
        /// callers always receive an IMultiLanguageTextRead.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialDescription => MaterialTypeName != BestmixDomainType.Ingredient.Name || string.IsNullOrWhiteSpace(IngredientOverlayDescription) ? Material?.Description : new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription);

        /// <summary>
        /// This returns the raw multi-language extended description, leaving the choice of language
        /// to the caller.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead ReportMaterialExtendedDescription => Material.ExtendedDescription;

        /// <summary>
        /// The as-cast yields null for materials that lack the interface, and ?. carries that null
        /// through as the id given to GetListObject. MaterialSite, MaterialArticle and
        /// MaterialFolder below use the same cast-and-lookup pattern with their own interfaces.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// This one returns a customer list object for this ingredient. 
        /// Will be null if not found or when its the wrong type (for recipe bases).
        /// </summary>
        public ListCustomer MaterialCustomer => GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId);

        [JsonIgnore]
        /// <summary>
        /// This one returns a site list object for this ingredient. 
        /// Will be null if not found or when its the wrong type (for recipe bases).
        /// </summary>
        public ListSite MaterialSite => GetListObject<ListSite>((Material as IHasSite)?.SiteId);

        [JsonIgnore]
        /// <summary>
        /// This one returns an article list object for this ingredient. 
        /// Will be null if not found or when its the wrong type (for recipe bases).
        /// </summary>
        public ListArticle MaterialArticle => GetListObject<ListArticle>((Material as IHasArticle)?.ArticleId);

        [JsonIgnore]
        /// <summary>
        /// This one returns folder object for this recipe base. 
        /// Will be null if not found or when its the wrong type.
        /// </summary>
        public ListFolder MaterialFolder => GetListObject<ListFolder>((Material as IHasFolder)?.FolderId);

        /// <summary>
        /// This is hidden while consolidated. It is also null when the resolved material does not
        /// implement IHasVersion.
        /// </summary>
        [JsonIgnore]
        public int? Version => IsConsolidated ? null : (Material as IHasVersion)?.Version;

        /// <summary>
        /// The material is resolved in a fixed order. Without a ConcentrateRecipeId it is the
        /// Product when one is set, else the composition's own material. With a
        /// ConcentrateRecipeId, the recipe list object of that id is fetched and cast, and a result
        /// that is not an IMaterial becomes null.
        /// </summary>
        [JsonIgnore]
        /// <summary>
        /// This material could either be an ingredient or a recipe.
        /// </summary>
        public IMaterial Material => ConcentrateRecipeId == null ? (IMaterial)Product ?? CompositionValue.Material : GetListObject(BestmixDomainType.Recipe.ListObjectType, ConcentrateRecipeId) as IMaterial;

        #region Product
        /// <summary>
        /// The backing store for Product. When set, Product takes precedence over
        /// CompositionValue.Material in Material, unless a ConcentrateRecipeId is present.
        /// </summary>
        private ListProduct _product;

        // Ignored when diff patching, because ListProduct contains recursive objects and properties.
        [IgnoreWhenDiffPatching]
        public ListProduct Product
        {
            get => _product;
            set
            {
                // The static Equals first compares references, then falls back to the instance
                // Equals. Assigning the same product twice is silent, as is assigning null over
                // null.
                if (Equals(_product, value)) return;

                _product = value;
                // Every property that reads Material is refreshed here, because replacing the
                // product can change the resolved material and therefore its code, texts, list
                // objects, version and sequence.
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => MaterialCode);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => ReportMaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterialExtendedDescription);
                NotifyOfPropertyChange(() => MaterialCustomer);
                NotifyOfPropertyChange(() => MaterialSite);
                NotifyOfPropertyChange(() => MaterialArticle);
                NotifyOfPropertyChange(() => MaterialFolder);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialSequence);
                NotifyOfPropertyChange(() => DisplaySequence);
                NotifyOfPropertyChange(() => ReportSequenceValue);
                // The explicitly implemented IHasDisplaySequence.DisplaySequence is notified under
                // its interface-qualified name. Listeners bound through the interface refresh as
                // well as those bound to the public DisplaySequence.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange(() => Product);
            }
        }
        #endregion

        #region ConcentrateRecipeId
        /// <summary>
        /// The backing store for ConcentrateRecipeId. A non-null value redirects Material to a
        /// recipe list object, and MaterialId can also switch to it.
        /// </summary>
        private int? _concentrateRecipeId;

        public int? ConcentrateRecipeId
        {
            get => _concentrateRecipeId;
            set
            {
                if (Nullable.Equals(_concentrateRecipeId, value)) return;

                _concentrateRecipeId = value;
                // MaterialId and both keys are notified because, with a composition Id of -1 on a
                // concentrate, this id becomes the key's first field.
                NotifyOfPropertyChange(() => MaterialId);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialDomainKey);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => MaterialCode);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => ReportMaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterialExtendedDescription);
                NotifyOfPropertyChange(() => MaterialCustomer);
                NotifyOfPropertyChange(() => MaterialSite);
                NotifyOfPropertyChange(() => MaterialArticle);
                NotifyOfPropertyChange(() => MaterialFolder);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialSequence);
                NotifyOfPropertyChange(() => DisplaySequence);
                NotifyOfPropertyChange(() => ReportSequenceValue);
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange(() => ConcentrateRecipeId);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// This returns false, not null, when no MaterialConstraint is assigned.
        /// </summary>
        [JsonIgnore]
        public bool Use => MaterialConstraint?.Use ?? false;

        /// <summary>
        /// Absolute and OnDM pass the composition's main absolute values through unchanged.
        /// RationAbsolute and RationOnDM repeat them under other names.
        /// </summary>
        [JsonIgnore]
        public double? Absolute => CompositionValue.VisualAmountAbsoluteMain;

        [JsonIgnore]
        public double? OnDM => CompositionValue.VisualAmountAbsoluteDMMain;

        /// <summary>
        /// This is the composition's absolute amount, but only for rows below the top level that
        /// are not consolidated. Example: Level 2 and not consolidated gives
        /// VisualAmountAbsoluteFE, while Level 0 gives null.
        /// </summary>
        [JsonIgnore]
        public double? WeightInSubrecipe => Level != 0 && IsConsolidated == false ? CompositionValue.VisualAmountAbsoluteFE : null;


        #region CompositionValue

        /// <summary>
        /// The central input of the class. Nearly every getter dereferences it, so it must be
        /// assigned before the row is read.
        /// </summary>
        private CompositionValue _compositionValue;

        /// <summary>
        /// Replacing the composition value affects almost every computed column, so the setter
        /// notifies identifiers, texts, list objects, amounts, references, previous solutions,
        /// evaporation, feeding rates, quantity and sequence, and itself last.
        /// </summary>
        public CompositionValue CompositionValue
        {
            get => _compositionValue;
            set
            {
                if (Equals(_compositionValue, value)) return;

                _compositionValue = value;
                NotifyOfPropertyChange(() => MaterialId);
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => MaterialDomainKey);
                NotifyOfPropertyChange(() => MaterialTypeName);
                NotifyOfPropertyChange(() => IsIngredient);
                NotifyOfPropertyChange(() => IsRecipeBase);
                NotifyOfPropertyChange(() => MaterialType);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterialDescription);
                NotifyOfPropertyChange(() => IsConcentrate);
                NotifyOfPropertyChange(() => MaterialTypedId);
                NotifyOfPropertyChange(() => Material);
                NotifyOfPropertyChange(() => MaterialCode);
                NotifyOfPropertyChange(() => MaterialExtendedDescription);
                NotifyOfPropertyChange(() => ReportMaterialExtendedDescription);
                NotifyOfPropertyChange(() => MaterialCustomer);
                NotifyOfPropertyChange(() => MaterialSite);
                NotifyOfPropertyChange(() => MaterialArticle);
                NotifyOfPropertyChange(() => MaterialFolder);
                NotifyOfPropertyChange(() => Version);
                NotifyOfPropertyChange(() => MaterialSequence);
                NotifyOfPropertyChange(() => DisplaySequence);
                NotifyOfPropertyChange(() => ReportSequenceValue);
                // As in the Product setter, the interface-qualified display sequence name is
                // raised, because Sequence comes from this value.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
                NotifyOfPropertyChange(() => Absolute);
                NotifyOfPropertyChange(() => RationAbsolute);
                NotifyOfPropertyChange(() => OnDM);
                NotifyOfPropertyChange(() => RationOnDM);
                NotifyOfPropertyChange(() => WeightInSubrecipe);
                NotifyOfPropertyChange(() => Amount);
                NotifyOfPropertyChange(() => Batch);
                NotifyOfPropertyChange(() => AmountOption);
                NotifyOfPropertyChange(() => AmountRecipe);
                NotifyOfPropertyChange(() => BatchRecipe);
                NotifyOfPropertyChange(() => AmountRecipeOption);
                NotifyOfPropertyChange(() => AmountDM);
                NotifyOfPropertyChange(() => BatchDM);
                NotifyOfPropertyChange(() => AmountDMOption);
                NotifyOfPropertyChange(() => AmountRef);
                NotifyOfPropertyChange(() => BatchRef);
                NotifyOfPropertyChange(() => AmountRefOption);
                NotifyOfPropertyChange(() => AmountDMRecipe);
                NotifyOfPropertyChange(() => BatchDMRecipe);
                NotifyOfPropertyChange(() => AmountDMRecipeOption);
                NotifyOfPropertyChange(() => AmountRefRecipe);
                NotifyOfPropertyChange(() => BatchRefRecipe);
                NotifyOfPropertyChange(() => AmountRefRecipeOption);
                NotifyOfPropertyChange(() => FeedingRate);
                NotifyOfPropertyChange(() => FeedingRateDM);
                NotifyOfPropertyChange(() => DMMaterial);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualBatchOnType);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => MaterialPrice);
                NotifyOfPropertyChange(() => IngredientPriceOnDM);
                NotifyOfPropertyChange(() => IngredientPriceOnPercentageDM);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
                NotifyOfPropertyChange(() => ReferenceAmount);
                NotifyOfPropertyChange(() => ReferenceBatch);
                NotifyOfPropertyChange(() => ReferenceAmountOption);
                NotifyOfPropertyChange(() => ReferenceAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountDM);
                NotifyOfPropertyChange(() => ReferenceBatchDM);
                NotifyOfPropertyChange(() => ReferenceAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceAmountRef);
                NotifyOfPropertyChange(() => ReferenceBatchRef);
                NotifyOfPropertyChange(() => ReferenceAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceBatchRefRecipe);
                NotifyOfPropertyChange(() => ReferenceAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmount);
                NotifyOfPropertyChange(() => ReferenceDiffBatch);
                NotifyOfPropertyChange(() => ReferenceDiffAmountOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDM);
                NotifyOfPropertyChange(() => ReferenceDiffBatchtDM);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRef);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRef);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffBatchRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => ReferenceIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => ReferenceDiffIngoingWeightSubRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmount);
                NotifyOfPropertyChange(() => PreviousSolutionBatch);
                NotifyOfPropertyChange(() => PreviousSolutionAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDM);
                NotifyOfPropertyChange(() => PreviousSolutionBatchDM);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRef);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRef);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionBatchRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmount);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatch);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchtDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffBatchDMRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountDMRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipeOption);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAmountRefRecipOption);
                NotifyOfPropertyChange(() => RoundedWeight);
                NotifyOfPropertyChange(() => RoundedWeightInSubrecipe);
                NotifyOfPropertyChange(() => IngredientHasSiteCustomerOverlays);
                NotifyOfPropertyChange(() => OnRef);
                NotifyOfPropertyChange(() => ReferenceAbsolute);
                NotifyOfPropertyChange(() => ReferenceAbsoluteIngoing);
                NotifyOfPropertyChange(() => ReferenceOnDM);
                NotifyOfPropertyChange(() => ReferenceOnRef);
                NotifyOfPropertyChange(() => ReferenceDiffAbsolute);
                NotifyOfPropertyChange(() => ReferenceDiffAbsoluteIngoing);
                NotifyOfPropertyChange(() => ReferenceDiffOnDM);
                NotifyOfPropertyChange(() => ReferenceDiffOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionAbsolute);
                NotifyOfPropertyChange(() => PreviousSolutionAbsoluteIngoing);
                NotifyOfPropertyChange(() => PreviousSolutionOnDM);
                NotifyOfPropertyChange(() => PreviousSolutionOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAbsolute);
                NotifyOfPropertyChange(() => PreviousSolutionDiffAbsoluteIngoing);
                NotifyOfPropertyChange(() => PreviousSolutionDiffOnDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionWeightInSubrecipe);
                NotifyOfPropertyChange(() => PreviousSolutionDiffWeightInSubrecipe);
                NotifyOfPropertyChange(() => AmountPercentageEvaporated);
                NotifyOfPropertyChange(() => AmountBatchEvaporated);
                NotifyOfPropertyChange(() => AmountEvaporatedOption);
                NotifyOfPropertyChange(() => Evaporate);
                NotifyOfPropertyChange(() => ReferenceVisualFeedingRate);
                NotifyOfPropertyChange(() => ReferenceVisualFeedingRateDM);
                NotifyOfPropertyChange(() => ReferenceDiffVisualFeedingRate);
                NotifyOfPropertyChange(() => ReferenceDiffVisualFeedingRateDM);
                NotifyOfPropertyChange(() => PreviousSolutionVisualFeedingRate);
                NotifyOfPropertyChange(() => PreviousSolutionVisualFeedingRateDM);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualFeedingRate);
                NotifyOfPropertyChange(() => PreviousSolutionDiffVisualFeedingRateDM);
                NotifyOfPropertyChange(() => Quantity);
                NotifyOfPropertyChange(() => QuantityUnit);
                NotifyOfPropertyChange(() => Measure);
                NotifyOfPropertyChange(() => Sequence);
                NotifyOfPropertyChange(() => MaterialConsumption);
                // The notification for CompositionValue itself fires after all its dependents.
                NotifyOfPropertyChange(() => CompositionValue);
            }
        }

        /// <summary>
        /// The backing store for the remark source. Remark reads its Value directly, so it must be
        /// set before Remark is read.
        /// </summary>
        private CompositionRemarkValue _compositionRemarkValue;

        public CompositionRemarkValue CompositionRemarkValue
        {
            get => _compositionRemarkValue;
            set
            {
                if (Equals(_compositionRemarkValue, value)) return;

                _compositionRemarkValue = value;
                NotifyOfPropertyChange(() => Remark);
                NotifyOfPropertyChange(() => CompositionRemarkValue);
            }
        }

        private ProductCompositionValue _productCompositionValue;

        public ProductCompositionValue ProductCompositionValue
        {
            get => _productCompositionValue;
            set
            {
                if (Equals(_productCompositionValue, value)) return;

                _productCompositionValue = value;
                NotifyOfPropertyChange(() => ProductCompositionValue);
            }
        }

        private MaterialConstraint _materialConstraint;

        /// <summary>
        /// The constraint supplies the limits, costs, prices, availability, floater and production
        /// settings, and an overlay description. The setter refreshes all of those together with
        /// the description columns, because IngredientOverlayDescription falls back to the
        /// constraint.
        /// </summary>
        public MaterialConstraint MaterialConstraint
        {
            get => _materialConstraint;
            set
            {
                if (Equals(_materialConstraint, value)) return;

                // Nearly every constraint getter uses ?., so a null constraint turns them into
                // null, or false for the flags, instead of failing.
                _materialConstraint = value;

                NotifyOfPropertyChange(() => Use);
                NotifyOfPropertyChange(() => Minimum);
                NotifyOfPropertyChange(() => MinimumBatch);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => Maximum);
                NotifyOfPropertyChange(() => MaximumBatch);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimit);
                NotifyOfPropertyChange(() => LowerLimitBatch);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimit);
                NotifyOfPropertyChange(() => UpperLimitBatch);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => Available);
                NotifyOfPropertyChange(() => IngredientOverlayDescription);
                NotifyOfPropertyChange(() => MaterialDescription);
                NotifyOfPropertyChange(() => ReportMaterialDescription);
                NotifyOfPropertyChange(() => CostPerUnit);
                NotifyOfPropertyChange(() => CostPerUnitStd);
                NotifyOfPropertyChange(() => From);
                NotifyOfPropertyChange(() => Till);
                NotifyOfPropertyChange(() => LowerPrice);
                NotifyOfPropertyChange(() => UpperPrice);
                NotifyOfPropertyChange(() => NewPercentage);
                NotifyOfPropertyChange(() => IsFloater);
                NotifyOfPropertyChange(() => ProductionMinimum);
                NotifyOfPropertyChange(() => Capacity);
                NotifyOfPropertyChange(() => StepValue);
                NotifyOfPropertyChange(() => MaterialConstraint);
            }
        }

        private MaterialScrapValue _materialScrapValue;

        /// <summary>
        /// Only MaterialScrapPercentage reads this, through a null-conditional access.
        /// </summary>
        public MaterialScrapValue MaterialScrapValue
        {
            get => _materialScrapValue;
            set
            {
                if (Equals(_materialScrapValue, value)) return;

                _materialScrapValue = value;
                NotifyOfPropertyChange(() => MaterialScrapPercentage);
                NotifyOfPropertyChange(() => MaterialScrapValue);
            }
        }

        #endregion

        #region Options

        [JsonIgnore]
        public double? RationAbsolute => Absolute;

        [JsonIgnore]
        public double? RationOnDM => OnDM;

        /// <summary>
        /// This is the main percentage scaled by PercentageFactor. Example: 12.5 with a factor of
        /// 10 gives 125, and with the default of 1 it stays 12.5. A null percentage stays null
        /// whatever the factor. IsConsolidated is not consulted here.
        /// </summary>
        [JsonIgnore]
        public double? Amount => CompositionValue.VisualAmountPercentageMain * PercentageFactor;

        /// <summary>
        /// This uses the same main percentage as Amount, scaled by BatchFactor instead. Example:
        /// 12.5 with a BatchFactor of 40 gives 500.
        /// </summary>
        [JsonIgnore]
        public double? Batch => CompositionValue.VisualAmountPercentageMain * BatchFactor;

        /// <summary>
        /// This scales by OptionFactor, so it equals Batch under the batch-weight display type and
        /// Amount otherwise.
        /// </summary>
        [JsonIgnore]
        public double? AmountOption => CompositionValue.VisualAmountPercentageMain * OptionFactor;

        /// <summary>
        /// This uses the subrecipe-level VisualAmountPercentage rather than the Main one, scaled by
        /// the nullable subrecipe factor. Example: 30 with a factor of 0.5 gives 15. The result is
        /// null when consolidated or when PercentageFactorInSubrecipe is unset.
        /// </summary>
        [JsonIgnore]
        public double? AmountRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentage * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? BatchRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentage * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? AmountRecipeOption => IsConsolidated ? null : CompositionValue.VisualAmountPercentage * OptionFactorInSubrecipe;

        /// <summary>
        /// The DM and Ref variants repeat the same three scalings on the composition's DM and Ref
        /// main percentages.
        /// </summary>
        [JsonIgnore]
        public double? AmountDM => CompositionValue.VisualAmountPercentageDMMain * PercentageFactor;

        [JsonIgnore]
        public double? BatchDM => CompositionValue.VisualAmountPercentageDMMain * BatchFactor;

        [JsonIgnore]
        public double? AmountDMOption => CompositionValue.VisualAmountPercentageDMMain * OptionFactor;

        [JsonIgnore]
        public double? AmountRef => CompositionValue.VisualAmountPercentageRefMain * PercentageFactor;

        [JsonIgnore]
        public double? BatchRef => CompositionValue.VisualAmountPercentageRefMain * BatchFactor;

        [JsonIgnore]
        public double? AmountRefOption => CompositionValue.VisualAmountPercentageRefMain * OptionFactor;

        /// <summary>
        /// The DM and Ref recipe variants follow AmountRecipe. They use the subrecipe-level
        /// percentage times the matching nullable subrecipe factor, and are blank when
        /// consolidated.
        /// </summary>
        [JsonIgnore]
        public double? AmountDMRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentageDM * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? BatchDMRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentageDM * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? AmountDMRecipeOption => IsConsolidated ? null : CompositionValue.VisualAmountPercentageDM * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? AmountRefRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentageRef * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? BatchRefRecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentageRef * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? AmountRefRecipeOption => IsConsolidated ? null : CompositionValue.VisualAmountPercentageRef * OptionFactorInSubrecipe;

        /// <summary>
        /// The feeding rates are passed through from the composition value without scaling and
        /// without a consolidation check.
        /// </summary>
        [JsonIgnore]
        public double? FeedingRate => CompositionValue.VisualFeedingRate;

        [JsonIgnore]
        public double? FeedingRateDM => CompositionValue.VisualFeedingRateDM;

        /// <summary>
        /// The composition's dry-matter value of the material, hidden while consolidated.
        /// </summary>
        [JsonIgnore]
        public double? DMMaterial => IsConsolidated ? null : CompositionValue.VisualDMMaterial;

        #endregion

        #region Constraint options overlay

        /// <summary>
        /// This is the constraint minimum times ConstraintPercentageFactor. Example: VisualMinimum
        /// 5 with a factor of 10 gives 50. A missing constraint or a null minimum gives null, as
        /// does consolidation. The Batch and Option variants differ only in the factor they use.
        /// </summary>
        [JsonIgnore]
        public double? Minimum => IsConsolidated ? null : MaterialConstraint?.VisualMinimum * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? MinimumBatch => IsConsolidated ? null : MaterialConstraint?.VisualMinimum * ConstraintBatchFactor;

        [JsonIgnore]
        public double? MinimumOption => IsConsolidated ? null : MaterialConstraint?.VisualMinimum * ConstraintOptionFactor;

        /// <summary>
        /// Maximum, LowerLimit and UpperLimit follow the same pattern as Minimum, each reading its
        /// own constraint value.
        /// </summary>
        [JsonIgnore]
        public double? Maximum => IsConsolidated ? null : MaterialConstraint?.VisualMaximum * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? MaximumBatch => IsConsolidated ? null : MaterialConstraint?.VisualMaximum * ConstraintBatchFactor;

        [JsonIgnore]
        public double? MaximumOption => IsConsolidated ? null : MaterialConstraint?.VisualMaximum * ConstraintOptionFactor;

        [JsonIgnore]
        public double? LowerLimit => IsConsolidated ? null : MaterialConstraint?.VisualLowerLimit * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? LowerLimitBatch => IsConsolidated ? null : MaterialConstraint?.VisualLowerLimit * ConstraintBatchFactor;

        [JsonIgnore]
        public double? LowerLimitOption => IsConsolidated ? null : MaterialConstraint?.VisualLowerLimit * ConstraintOptionFactor;

        [JsonIgnore]
        public double? UpperLimit => IsConsolidated ? null : MaterialConstraint?.VisualUpperLimit * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? UpperLimitBatch => IsConsolidated ? null : MaterialConstraint?.VisualUpperLimit * ConstraintBatchFactor;

        [JsonIgnore]
        public double? UpperLimitOption => IsConsolidated ? null : MaterialConstraint?.VisualUpperLimit * ConstraintOptionFactor;

        /// <summary>
        /// This is the translated constraint type with the batch-weight flag false.
        /// ConstraintTypeOption passes true, and both are null while consolidated.
        /// </summary>
        [JsonIgnore]
        public string ConstraintType => IsConsolidated ? null : TranslateConstraintType(false);

        [JsonIgnore]
        public string ConstraintTypeOption => IsConsolidated ? null : TranslateConstraintType(true);

        /// <summary>
        /// This passes true only when DisplayTypeName matches the batch-weight display type, so it
        /// follows the display setting, whereas the other two translations use fixed flags.
        /// </summary>
        [JsonIgnore]
        public string ConstraintTypeBatch => IsConsolidated ? null : TranslateConstraintType(DisplayTypeName == NorrorelEnums.BestmixCompositionDisplayType.OnBatchWeight.Name);

        #region TranslateConstraintType

        /// <summary>
        /// The stored name of the report constraint type. ReportConstraintType resolves it by name,
        /// and both the constraint factors and the OnType columns depend on that result.
        /// </summary>
        private string _reportConstraintTypeName;

        /// <summary>
        /// A new constraint type name changes all three constraint factors, every limit scaled by
        /// them, the translated type strings and the three OnType amounts, so each of them is
        /// refreshed.
        /// </summary>
        [EnumNameField(nameof(ReportConstraintType))]
        public string ReportConstraintTypeName
        {
            get => _reportConstraintTypeName;
            set
            {
                if (string.Equals(_reportConstraintTypeName, value, StringComparison.Ordinal)) return;

                _reportConstraintTypeName = value;
                NotifyOfPropertyChange(() => ReportConstraintType);
                NotifyOfPropertyChange(() => ConstraintPercentageFactor);
                NotifyOfPropertyChange(() => Minimum);
                NotifyOfPropertyChange(() => Maximum);
                NotifyOfPropertyChange(() => LowerLimit);
                NotifyOfPropertyChange(() => UpperLimit);
                NotifyOfPropertyChange(() => ConstraintBatchFactor);
                NotifyOfPropertyChange(() => MinimumBatch);
                NotifyOfPropertyChange(() => MaximumBatch);
                NotifyOfPropertyChange(() => LowerLimitBatch);
                NotifyOfPropertyChange(() => UpperLimitBatch);
                NotifyOfPropertyChange(() => ConstraintOptionFactor);
                NotifyOfPropertyChange(() => MinimumOption);
                NotifyOfPropertyChange(() => MaximumOption);
                NotifyOfPropertyChange(() => LowerLimitOption);
                NotifyOfPropertyChange(() => UpperLimitOption);
                NotifyOfPropertyChange(() => ConstraintType);
                NotifyOfPropertyChange(() => ConstraintTypeOption);
                NotifyOfPropertyChange(() => ConstraintTypeBatch);
                NotifyOfPropertyChange(() => VisualAmountOnType);
                NotifyOfPropertyChange(() => VisualBatchOnType);
                NotifyOfPropertyChange(() => VisualOnTypeOption);
                NotifyOfPropertyChange(() => ReportConstraintTypeName);
            }
        }

        /// <summary>
        /// The stored name is resolved on every read. The constraint factors, VisualAmountOnType
        /// and TranslateConstraintType all read it.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ReportConstraintType => BestmixFormulaMaterialConstraintType.GetByName(ReportConstraintTypeName);

        /// <summary>
        /// All inputs of the translation are gathered from this row: the batch flag chosen by the
        /// caller, the recipe-base flag, the constraint type, the external constraint name, the
        /// unit system and the report language.
        /// </summary>
        private string TranslateConstraintType(bool toBatchWeight) => DomainReportHelper.TranslateFormulaMaterialConstraintType(toBatchWeight, IsMainFormulaAsRecipeBase, ReportConstraintType, ReferenceExternalConstraintName, UnitSystem, ReportLanguageId);

        #endregion

        /// <summary>
        /// This is fetched by UnitSystemId on every read, so it follows that id without any
        /// caching.
        /// </summary>
        [JsonIgnore]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(UnitSystemId);

        /// <summary>
        /// This scales the composition's on-type amount by PercentageFactor only for
        /// percent-or-batch constraint types, and by 1 otherwise. Example: 20 with a factor of 10
        /// gives 200 under a percent constraint, and 20 under any other type. It is null while
        /// consolidated.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType => IsConsolidated ? null : CompositionValue.VisualAmountOnType * (ReportConstraintType.IsPercentOrBatchConstraint() ? PercentageFactor : 1);

        [JsonIgnore]
        public double? VisualBatchOnType => IsConsolidated ? null : CompositionValue.VisualAmountOnType * (ReportConstraintType.IsPercentOrBatchConstraint() ? BatchFactor : 1);

        [JsonIgnore]
        public double? VisualOnTypeOption => IsConsolidated ? null : CompositionValue.VisualAmountOnType * (ReportConstraintType.IsPercentOrBatchConstraint() ? OptionFactor : 1);

        /// <summary>
        /// The price is shown only under the ShowPrices permission, which is read on every access.
        /// With a pricelist assigned it is Price1. Otherwise it is the composition's VisualPrice.
        /// Example: ShowPrices true, pricelist assigned, Price1 3.2 gives 3.2 even if VisualPrice
        /// is 2.9.
        /// </summary>
        [JsonIgnore]
        public double? MaterialPrice => PermissionSet.Current.ShowPrices ? HasReportPricelistAssigned ? Price1 : CompositionValue.VisualPrice : null;

        /// <summary>
        /// The remaining price and contribution columns apply the same permission gate to their
        /// overlay values, with no fallback.
        /// </summary>
        [JsonIgnore]
        public double? MaterialPrice2 => PermissionSet.Current.ShowPrices ? Price2 : null;

        [JsonIgnore]
        public double? MaterialPrice3 => PermissionSet.Current.ShowPrices ? Price3 : null;

        [JsonIgnore]
        public double? MaterialPriceContribution => PermissionSet.Current.ShowPrices ? PriceContribution1 : null;

        [JsonIgnore]
        public double? MaterialPriceContribution2 => PermissionSet.Current.ShowPrices ? PriceContribution2 : null;

        [JsonIgnore]
        public double? MaterialPriceContribution3 => PermissionSet.Current.ShowPrices ? PriceContribution3 : null;

        /// <summary>
        /// The stored dry-matter value, blanked while consolidated.
        /// </summary>
        [JsonIgnore]
        public double? MaterialDMValueUnformatted => IsConsolidated ? null : MaterialDMValue;

        /// <summary>
        /// The backing store for the dry-matter value. Its setter refreshes both the raw and the
        /// formatted column.
        /// </summary>
        private double? _materialDmValue;

        public double? MaterialDMValue
        {
            get => _materialDmValue;
            set
            {
                if (Nullable.Equals(_materialDmValue, value)) return;

                _materialDmValue = value;
                NotifyOfPropertyChange(() => MaterialDMValueUnformatted);
                NotifyOfPropertyChange(() => MaterialDMValueFormatted);
                NotifyOfPropertyChange(() => MaterialDMValue);
            }
        }

        /// <summary>
        /// The value is formatted with the number of report decimals taken from the dry-matter
        /// formatter. That count is null when no formatter is found, and FormatWithNumberOfDecimals
        /// then receives null. The result is null while consolidated.
        /// </summary>
        [JsonIgnore]
        public string MaterialDMValueFormatted => IsConsolidated ? null : MaterialDMValue.FormatWithNumberOfDecimals(DryMatterNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);

        /// <summary>
        /// This calls GetFormatter on the unit system fetched by UnitSystemId, passing
        /// DryMatterNutrientId. The unit system lookup must succeed, because the result is used
        /// without a null check.
        /// </summary>
        [JsonIgnore]
        public NutrientDisplayFormatter DryMatterNutrientDisplayFormatter => GetListObject<ListUnitSystem>(UnitSystemId).GetFormatter(DryMatterNutrientId);

        /// <summary>
        /// This is false when no constraint is assigned, matching the behaviour of Use.
        /// </summary>
        [JsonIgnore]
        public bool Available => MaterialConstraint?.AvailableForOptimizer ?? false;

        /// <summary>
        /// There are two gates. Without ShowPrices the result is null. With ShowPrices it is still
        /// null while consolidated, and otherwise it is the composition's price on dry matter.
        /// </summary>
        [JsonIgnore]
        public double? IngredientPriceOnDM => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : CompositionValue.VisualPriceOnDM : (double?)null;

        [JsonIgnore]
        public double? IngredientPriceOnPercentageDM => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : CompositionValue.VisualPriceOnPercentDM : (double?)null;

        /// <summary>
        /// Takes the overlay description of the composition value,
        /// or else the one of the constraint (if present).
        /// </summary>
        [JsonIgnore]
        public string IngredientOverlayDescription => CompositionValue.IngredientOverlayDescription ?? MaterialConstraint?.IngredientOverlayDescription;

        private bool _isOwnMaterial;

        public bool IsOwnMaterial
        {
            get => _isOwnMaterial;
            set
            {
                if (_isOwnMaterial == value) return;

                _isOwnMaterial = value;
                NotifyOfPropertyChange(() => IsOwnMaterial);
            }
        }

        /// <summary>
        /// The cost and price limit columns use the same two gates: the ShowPrices permission
        /// first, then consolidation, then the constraint value through ?.
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnit => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : MaterialConstraint?.VisualCostUnit : null;

        [JsonIgnore]
        public double? CostPerUnitStd => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : MaterialConstraint?.VisualStdCostPerUnit : null;

        /// <summary>
        /// From and Till are not gated by ShowPrices. Only consolidation or a missing constraint
        /// blanks them.
        /// </summary>
        [JsonIgnore]
        public double? From => IsConsolidated ? null : MaterialConstraint?.VisualCostFrom;

        [JsonIgnore]
        public double? Till => IsConsolidated ? null : MaterialConstraint?.VisualCostTill;

        [JsonIgnore]
        public double? LowerPrice => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : MaterialConstraint?.VisualLowerPrice : null;

        [JsonIgnore]
        public double? UpperPrice => PermissionSet.Current.ShowPrices ? IsConsolidated ? null : MaterialConstraint?.VisualUpperPrice : null;

        /// <summary>
        /// This is the constraint's VisualFromValue, passed through without any factor scaling.
        /// </summary>
        [JsonIgnore]
        public double? NewPercentage => IsConsolidated ? null : MaterialConstraint?.VisualFromValue;
        #endregion

        #region Commentaar

        /// <summary>
        /// This reads the remark value directly, so it requires CompositionRemarkValue to be set.
        /// </summary>
        [JsonIgnore]
        public string Remark => CompositionRemarkValue.Value;

        /// <summary>
        /// The reference columns mirror the current-solution columns on the composition's reference
        /// percentages, with the same three factors. Like Amount, these Main-based reference
        /// amounts ignore IsConsolidated.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceAmount => CompositionValue.ReferenceVisualAmountPercentageMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceBatch => CompositionValue.ReferenceVisualAmountPercentageMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceAmountOption => CompositionValue.ReferenceVisualAmountPercentageMain * OptionFactor;

        /// <summary>
        /// Reference recipe columns multiply the subrecipe-level reference percentage by the
        /// nullable subrecipe factors, and they are null when consolidated or when the factor is
        /// unset.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceAmountRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentage * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceBatchRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentage * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceAmountRecipeOption => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentage * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceAmountDM => CompositionValue.ReferenceVisualAmountPercentageDMMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceBatchDM => CompositionValue.ReferenceVisualAmountPercentageDMMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceAmountDMOption => CompositionValue.ReferenceVisualAmountPercentageDMMain * OptionFactor;

        [JsonIgnore]
        public double? ReferenceAmountRef => CompositionValue.ReferenceVisualAmountPercentageRefMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceBatchRef => CompositionValue.ReferenceVisualAmountPercentageRefMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceAmountRefOption => CompositionValue.ReferenceVisualAmountPercentageRefMain * OptionFactor;

        [JsonIgnore]
        public double? ReferenceAmountDMRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageDM * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceBatchDMRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageDM * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceAmountDMRecipeOption => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageDM * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceAmountRefRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageRef * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceBatchRefRecipe => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageRef * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceAmountRefRecipeOption => IsConsolidated ? null : CompositionValue.ReferenceVisualAmountPercentageRef * OptionFactorInSubrecipe;

        /// <summary>
        /// Difference columns are blanked while consolidated, even where the matching plain
        /// reference column is not. Example: DiffVisualAmountPercentageMain -1.5 with a factor of
        /// 10 gives -15.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceDiffAmount => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceDiffBatch => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageMain * OptionFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountRecipe => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentage * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffBatchtRecipe => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentage * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffAmountRecipeOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentage * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffAmountDM => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDMMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceDiffBatchtDM => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDMMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountDMOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDMMain * OptionFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountRef => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRefMain * PercentageFactor;

        [JsonIgnore]
        public double? ReferenceDiffBatchRef => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRefMain * BatchFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountRefOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRefMain * OptionFactor;

        [JsonIgnore]
        public double? ReferenceDiffAmountDMRecipe => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDM * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffBatchDMRecipe => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDM * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffAmountDMRecipeOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageDM * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffAmountRefRecipe => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRef * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffBatchRefRecipeOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRef * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? ReferenceDiffAmountRefRecipeOption => IsConsolidated ? null : CompositionValue.DiffVisualAmountPercentageRef * OptionFactorInSubrecipe;

        /// <summary>
        /// This reads through CompositionValue?. so it is also null when no composition value is
        /// assigned, and it is null while consolidated.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceIngoingWeightSubRecipe => IsConsolidated ? null : CompositionValue?.ReferenceVisualIngoingWeightSubRecipe;

        [JsonIgnore]
        public double? ReferenceDiffIngoingWeightSubRecipe => IsConsolidated ? null : CompositionValue?.ReferenceDiffIngoingWeightSubRecipe;

        /// <summary>
        /// The previous-solution columns follow the same scheme as the reference columns, using the
        /// composition's previous-solution percentages.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionAmount => CompositionValue.PreviousSolutionVisualAmountPercentageMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionBatch => CompositionValue.PreviousSolutionVisualAmountPercentageMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountOption => CompositionValue.PreviousSolutionVisualAmountPercentageMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentage * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionBatchRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentage * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionAmountRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentage * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionAmountDM => CompositionValue.PreviousSolutionVisualAmountPercentageDMMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionBatchDM => CompositionValue.PreviousSolutionVisualAmountPercentageDMMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountDMOption => CompositionValue.PreviousSolutionVisualAmountPercentageDMMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountRef => CompositionValue.PreviousSolutionVisualAmountPercentageRefMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionBatchRef => CompositionValue.PreviousSolutionVisualAmountPercentageRefMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountRefOption => CompositionValue.PreviousSolutionVisualAmountPercentageRefMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionAmountDMRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageDM * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionBatchDMRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageDM * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionAmountDMRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageDM * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionAmountRefRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageRef * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionBatchRefRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageRef * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionAmountRefRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionVisualAmountPercentageRef * OptionFactorInSubrecipe;

        /// <summary>
        /// Previous-solution differences are blanked while consolidated, as the reference
        /// differences are.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionDiffAmount => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatch => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentage * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatchRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentage * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentage * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountDM => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDMMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatchtDM => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDMMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountDMOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDMMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRef => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRefMain * PercentageFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatchRef => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRefMain * BatchFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRefOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRefMain * OptionFactor;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountDMRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDM * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffBatchDMRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDM * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountDMRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageDM * OptionFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRefRecipe => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRef * PercentageFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRefRecipeOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRef * BatchFactorInSubrecipe;

        [JsonIgnore]
        public double? PreviousSolutionDiffAmountRefRecipOption => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountPercentageRef * OptionFactorInSubrecipe;

        /// <summary>
        /// The composition's rounded weight, passed through with no factor and no consolidation
        /// check.
        /// </summary>
        [JsonIgnore]
        public double? RoundedWeight => CompositionValue.VisualRoundedWeight;

        /// <summary>
        /// This is the subrecipe-level percentage times BatchFactorInSubrecipe. Example: 30 with a
        /// factor of 2 gives 60. It is null while consolidated or while that factor is unset.
        /// </summary>
        [JsonIgnore]
        public double? RoundedWeightInSubrecipe => IsConsolidated ? null : CompositionValue.VisualAmountPercentage * BatchFactorInSubrecipe;

        /// <summary>
        /// Consolidation forces false. Otherwise the constraint's floater flag is used, and a
        /// missing constraint counts as false.
        /// </summary>
        [JsonIgnore]
        public bool IsFloater => IsConsolidated ? false : MaterialConstraint?.IsFloater ?? false;

        /// <summary>
        /// ProductionMinimum, Capacity and StepValue pass constraint values through and are null
        /// while consolidated or without a constraint.
        /// </summary>
        [JsonIgnore]
        public double? ProductionMinimum => IsConsolidated ? null : MaterialConstraint?.VisualProductionMinimum;

        [JsonIgnore]
        public double? Capacity => IsConsolidated ? null : MaterialConstraint?.VisualCapacity;

        [JsonIgnore]
        public double? StepValue => IsConsolidated ? null : MaterialConstraint?.VisualStepValue;

        /// <summary>
        /// This is true when the row is not consolidated and the composition carries an analysis
        /// customer id or an analysis site id. Example: site id 4 with no customer gives true,
        /// unless the row is consolidated.
        /// </summary>
        [JsonIgnore]
        public bool IngredientHasSiteCustomerOverlays => !IsConsolidated && (CompositionValue?.IngredientAnalysisCustomerId != null || CompositionValue?.IngredientAnalysisSiteId != null);

        /// <summary>
        /// This formats the composition's main Ref absolute amount as text with the reference
        /// formatter's report decimals. A missing amount yields null rather than an empty string.
        /// </summary>
        [JsonIgnore]
        public string OnRef 
        { 
            get
            {
                var value = CompositionValue.VisualAmountAbsoluteRefMain;

                return !value.HasValue ? null : value.Value.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// The reference absolute amount is a plain pass-through. ReferenceAbsoluteIngoing returns
        /// the same value.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceAbsolute => CompositionValue.ReferenceVisualAmountAbsoluteMain;

        [JsonIgnore]
        public double? ReferenceAbsoluteIngoing => ReferenceAbsolute;

        /// <summary>
        /// The reference dry-matter absolute amount, passed through without a consolidation check.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceOnDM => CompositionValue.ReferenceVisualAmountAbsoluteDMMain;

        /// <summary>
        /// This is formatted like OnRef, but from the reference Ref absolute amount.
        /// </summary>
        [JsonIgnore]
        public string ReferenceOnRef
        {
            get
            {
                var value = CompositionValue.ReferenceVisualAmountAbsoluteRefMain;

                return !value.HasValue ? null : value.Value.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// The reference absolute differences return null while consolidated.
        /// ReferenceDiffAbsoluteIngoing simply repeats ReferenceDiffAbsolute.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceDiffAbsolute => IsConsolidated ? null : CompositionValue.DiffVisualAmountAbsoluteMain;

        [JsonIgnore]
        public double? ReferenceDiffAbsoluteIngoing => ReferenceDiffAbsolute;

        [JsonIgnore]
        public double? ReferenceDiffOnDM => IsConsolidated ? null : CompositionValue.DiffVisualAmountAbsoluteDMMain;

        [JsonIgnore]
        public string ReferenceDiffOnRef
        {
            get
            {
                // The consolidation check comes before the value is read, so a consolidated row
                // returns null without touching the composition value.
                if (IsConsolidated)
                    return null;

                var value = CompositionValue.DiffVisualAmountAbsoluteRefMain;

                return !value.HasValue ? null : value.Value.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// The previous-solution absolute, DM and Ref columns repeat the reference pattern on the
        /// composition's previous-solution values.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionAbsolute => CompositionValue.PreviousSolutionVisualAmountAbsoluteMain;

        [JsonIgnore]
        public double? PreviousSolutionAbsoluteIngoing => PreviousSolutionAbsolute;

        [JsonIgnore]
        public double? PreviousSolutionOnDM => CompositionValue.PreviousSolutionVisualAmountAbsoluteDMMain;

        [JsonIgnore]
        public string PreviousSolutionOnRef
        {
            get
            {
                var value = CompositionValue.PreviousSolutionVisualAmountAbsoluteRefMain;

                return !value.HasValue ? null : value.Value.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// The previous-solution absolute difference ignores consolidation, while the DM and Ref
        /// differences below return null for consolidated rows.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionDiffAbsolute => CompositionValue.PreviousSolutionDiffVisualAmountAbsoluteMain;

        [JsonIgnore]
        public double? PreviousSolutionDiffAbsoluteIngoing => PreviousSolutionDiffAbsolute;

        [JsonIgnore]
        public double? PreviousSolutionDiffOnDM => IsConsolidated ? null : CompositionValue.PreviousSolutionDiffVisualAmountAbsoluteDMMain;

        [JsonIgnore]
        public string PreviousSolutionDiffOnRef
        {
            get
            {
                if (IsConsolidated)
                    return null;

                var value = CompositionValue.PreviousSolutionDiffVisualAmountAbsoluteRefMain;

                return !value.HasValue ? null : value.Value.FormatWithNumberOfDecimals(ReferenceNutrientDisplayFormatter?.AbsoluteNumberOfDecimalsOnReport);
            }
        }

        /// <summary>
        /// The backing store for the reference formatter. The five Ref text columns take their
        /// decimal count from it.
        /// </summary>
        private NutrientDisplayFormatter _referenceNutrientDisplayFormatter;

        /// <summary>
        /// Assigning a formatter re-renders every Ref text column, so each of them is notified. A
        /// null formatter passes a null decimal count to the formatting call.
        /// </summary>
        public NutrientDisplayFormatter ReferenceNutrientDisplayFormatter
        {
            get => _referenceNutrientDisplayFormatter;
            set
            {
                if (Equals(_referenceNutrientDisplayFormatter, value)) return;

                _referenceNutrientDisplayFormatter = value;
                NotifyOfPropertyChange(() => OnRef);
                NotifyOfPropertyChange(() => ReferenceOnRef);
                NotifyOfPropertyChange(() => ReferenceDiffOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionOnRef);
                NotifyOfPropertyChange(() => PreviousSolutionDiffOnRef);
                NotifyOfPropertyChange(() => ReferenceNutrientDisplayFormatter);
            }
        }

        /// <summary>
        /// The previous-solution weights follow the WeightInSubrecipe rule. They need a non-zero
        /// Level and no consolidation, and otherwise return null.
        /// </summary>
        [JsonIgnore]
        public double? PreviousSolutionWeightInSubrecipe => Level != 0 && IsConsolidated == false ? CompositionValue.PreviousSolutionVisualAmountAbsolute : null;

        [JsonIgnore]
        public double? PreviousSolutionDiffWeightInSubrecipe => Level != 0 && IsConsolidated == false ? CompositionValue.PreviousSolutionDiffVisualAmountAbsolute : null;
        
        /// <summary>
        /// The evaporated main percentage is scaled by the percentage, batch or option factor, in
        /// the same way as Amount, Batch and AmountOption.
        /// </summary>
        [JsonIgnore]
        public double? AmountPercentageEvaporated => CompositionValue.VisualAmountPercentageEvaporatedMain * PercentageFactor;

        [JsonIgnore]
        public double? AmountBatchEvaporated => CompositionValue.VisualAmountPercentageEvaporatedMain * BatchFactor;

        [JsonIgnore]
        public double? AmountEvaporatedOption => CompositionValue.VisualAmountPercentageEvaporatedMain * OptionFactor;

        /// <summary>
        /// This is true only for ingredient rows whose composition material is a ListIngredient
        /// with Evaporate set. Any other material type gives false.
        /// </summary>
        [JsonIgnore]
        public bool Evaporate => CompositionValue.IsIngredient && (CompositionValue.Material as ListIngredient)?.Evaporate == true;

        /// <summary>
        /// The reference and previous-solution feeding rates, and their differences, are passed
        /// through unchanged from the composition value.
        /// </summary>
        [JsonIgnore]
        public double? ReferenceVisualFeedingRate => CompositionValue.ReferenceVisualFeedingRate;

        [JsonIgnore]
        public double? ReferenceVisualFeedingRateDM => CompositionValue.ReferenceVisualFeedingRateDM;

        [JsonIgnore]
        public double? ReferenceDiffVisualFeedingRate => CompositionValue.ReferenceDiffVisualFeedingRate;

        [JsonIgnore]
        public double? ReferenceDiffVisualFeedingRateDM => CompositionValue.ReferenceDiffVisualFeedingRateDM;

        [JsonIgnore]
        public double? PreviousSolutionVisualFeedingRate => CompositionValue.PreviousSolutionVisualFeedingRate;

        [JsonIgnore]
        public double? PreviousSolutionVisualFeedingRateDM => CompositionValue.PreviousSolutionVisualFeedingRateDM;

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualFeedingRate => CompositionValue.PreviousSolutionDiffVisualFeedingRate;

        [JsonIgnore]
        public double? PreviousSolutionDiffVisualFeedingRateDM => CompositionValue.PreviousSolutionDiffVisualFeedingRateDM;

        #region ProductionProperties
        /// <summary>
        /// The backing store for the production properties, assigned and notified as a whole
        /// object.
        /// </summary>
        private ReportFormulaMaterialProductionProperty _productionProperties;

        [JsonIgnore]
        [ReportDataSourceCategory("MaterialProductionParameters")]
        public ReportFormulaMaterialProductionProperty ProductionProperties
        {
            get => _productionProperties;
            set
            {
                if (Equals(_productionProperties, value)) return;

                _productionProperties = value;
                NotifyOfPropertyChange(() => ProductionProperties);
            }
        }
        #endregion

        /// <summary>
        /// The composition's quantity, passed through unscaled.
        /// </summary>
        [JsonIgnore]
        public double? Quantity => CompositionValue.VisualQuantity;

        /// <summary>
        /// Unit and measure descriptions are translated into ReportLanguageId, and they are null
        /// when the composition has no unit or measure.
        /// </summary>
        [JsonIgnore]
        public string QuantityUnit => CompositionValue.QuantityUnit?.Description.GetText(ReportLanguageId);

        [JsonIgnore]
        public string Measure => CompositionValue.Measure?.Description.GetText(ReportLanguageId);

        /// <summary>
        /// The composition's own sequence wins, and the material's sequence is the fallback.
        /// Example: Sequence null with a material sequence of 5 gives 5, and Sequence 2 gives 2
        /// regardless of the material.
        /// </summary>
        [JsonIgnore]
        public int? DisplaySequence => Sequence ?? MaterialSequence;

        /// <summary>
        /// This exposes the same value as DisplaySequence under a report-facing name.
        /// </summary>
        [JsonIgnore]
        public int? ReportSequenceValue => DisplaySequence;

        /// <summary>
        /// The interface exposes the sequence as double?, and the getter widens the int?
        /// DisplaySequence to fit that type.
        /// </summary>
        double? IHasDisplaySequence.DisplaySequence
        {
            get => DisplaySequence;
            set
            {
                if (Nullable.Equals<double>(DisplaySequence, value))
                    return;

                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDisplaySequence.DisplaySequence");
            }
        }

        /// <summary>
        /// This is read from the composition value. In DisplaySequence it takes precedence over
        /// MaterialSequence.
        /// </summary>
        [JsonProperty("CS")]
        [JsonIgnore]
        public int? Sequence => CompositionValue.Sequence;

        /// <summary>
        /// The resolved material's sequence, or null when Material resolves to null.
        /// </summary>
        [JsonIgnore]
        public int? MaterialSequence => Material?.Sequence;

        /// <summary>
        /// The composition's material consumption, passed through without factors or a
        /// consolidation check.
        /// </summary>
        [JsonIgnore]
        public double? MaterialConsumption => CompositionValue.MaterialConsumption;
        #endregion
    }
}
