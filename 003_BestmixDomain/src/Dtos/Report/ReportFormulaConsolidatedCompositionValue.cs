/*
 * Presents one consolidated composition row as a report value, deriving every printed figure on
 * demand from two inputs: the row and the report argument. Amounts are the row's visual
 * percentages multiplied by a percentage, batch or display-dependent option factor from the
 * argument, while limits use a factor chosen through the row's constraint type. Both inputs must
 * be set before a derived property is read, since most getters dereference them without null
 * checks. Each setter raises change notifications for the derived properties that depend on it, so
 * bound reports refresh.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.Reporting;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportFormulaConsolidatedCompositionValue : BlobValue
    {
        /// <summary>
        /// These backing properties are the only public members not marked JsonIgnore; every other
        /// value is recomputed from them after deserialization.
        /// </summary>
        private ReportFormulaConsolidatedCompositionArg arg;
        private ConsolidatedCompositionRow consolidatedCompositionRow;

        public ReportFormulaConsolidatedCompositionArg Arg
        {
            get => arg;
            set
            {
                // Skips all notifications when the same argument is assigned again; the argument
                // type has no Equals override, so a new instance with equal values still notifies.
                if (Equals(arg, value))
                {
                    return;
                }
                arg = value;
                // The list covers each property whose getter reads Arg, directly or through
                // OptionFactor and the constraint factors; a new Arg-dependent property must be
                // added here or bound views keep its stale value.
                NotifyOfPropertyChange(nameof(Amount));
                NotifyOfPropertyChange(nameof(AmountDM));
                NotifyOfPropertyChange(nameof(AmountRef));
                NotifyOfPropertyChange(nameof(Batch));
                NotifyOfPropertyChange(nameof(BatchDM));
                NotifyOfPropertyChange(nameof(BatchRef));
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeOption));
                NotifyOfPropertyChange(nameof(ConstraintTypeBatch));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange(nameof(OptionFactor));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(ConstraintOptionFactor));
                NotifyOfPropertyChange(nameof(MinimumOption));
                NotifyOfPropertyChange(nameof(MaximumOption));
                NotifyOfPropertyChange(nameof(LowerLimitOption));
                NotifyOfPropertyChange(nameof(UpperLimitOption));
                NotifyOfPropertyChange(nameof(ConstraintPercentageFactor));
                NotifyOfPropertyChange(nameof(Minimum));
                NotifyOfPropertyChange(nameof(Maximum));
                NotifyOfPropertyChange(nameof(LowerLimit));
                NotifyOfPropertyChange(nameof(UpperLimit));
                NotifyOfPropertyChange(nameof(ConstraintBatchFactor));
                NotifyOfPropertyChange(nameof(MinimumBatch));
                NotifyOfPropertyChange(nameof(MaximumBatch));
                NotifyOfPropertyChange(nameof(LowerLimitBatch));
                NotifyOfPropertyChange(nameof(UpperLimitBatch));
                NotifyOfPropertyChange(nameof(UnitSystem));
                NotifyOfPropertyChange(nameof(UnitDescription));
                NotifyOfPropertyChange(nameof(Arg));
            }
        }

        public ConsolidatedCompositionRow ConsolidatedCompositionRow
        {
            get => consolidatedCompositionRow;
            set
            {
                // The equality check avoids a burst of notifications when the same row is
                // reassigned.
                if (Equals(consolidatedCompositionRow, value))
                {
                    return;
                }
                consolidatedCompositionRow = value;
                // Notifies the properties derived from the row, including material lookups and the
                // constraint-based factors; UnitSystem, UnitDescription and OptionFactor are left
                // out because they read only Arg.
                NotifyOfPropertyChange(nameof(Amount));
                NotifyOfPropertyChange(nameof(AmountDM));
                NotifyOfPropertyChange(nameof(AmountRef));
                NotifyOfPropertyChange(nameof(AmountOption));
                NotifyOfPropertyChange(nameof(AmountDMOption));
                NotifyOfPropertyChange(nameof(AmountRefOption));
                NotifyOfPropertyChange(nameof(Batch));
                NotifyOfPropertyChange(nameof(BatchDM));
                NotifyOfPropertyChange(nameof(BatchRef));
                NotifyOfPropertyChange(nameof(CostPerUnit));
                NotifyOfPropertyChange(nameof(From));
                NotifyOfPropertyChange(nameof(Till));
                NotifyOfPropertyChange(nameof(Absolute));
                NotifyOfPropertyChange(nameof(Minimum));
                NotifyOfPropertyChange(nameof(MinimumOption));
                NotifyOfPropertyChange(nameof(MinimumBatch));
                NotifyOfPropertyChange(nameof(Maximum));
                NotifyOfPropertyChange(nameof(MaximumOption));
                NotifyOfPropertyChange(nameof(MaximumBatch));
                NotifyOfPropertyChange(nameof(LowerLimit));
                NotifyOfPropertyChange(nameof(LowerLimitOption));
                NotifyOfPropertyChange(nameof(LowerLimitBatch));
                NotifyOfPropertyChange(nameof(UpperLimit));
                NotifyOfPropertyChange(nameof(UpperLimitOption));
                NotifyOfPropertyChange(nameof(UpperLimitBatch));
                NotifyOfPropertyChange(nameof(VisualAmountOnType));
                NotifyOfPropertyChange(nameof(VisualOnTypeOption));
                NotifyOfPropertyChange(nameof(VisualBatchOnType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialArticle));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(ReportConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintType));
                NotifyOfPropertyChange(nameof(ConstraintTypeOption));
                NotifyOfPropertyChange(nameof(ConstraintTypeBatch));
                NotifyOfPropertyChange(nameof(ConstraintPercentageFactor));
                NotifyOfPropertyChange(nameof(ConstraintBatchFactor));
                NotifyOfPropertyChange(nameof(ConstraintOptionFactor));
                NotifyOfPropertyChange(nameof(MaterialConsumption));
                NotifyOfPropertyChange(nameof(ConsolidatedCompositionRow));
            }
        }

        /// <summary>
        /// MaterialCode and the two description properties are null when the row has no ingredient,
        /// because Material is accessed null-conditionally.
        /// </summary>
        [JsonIgnore]
        public string MaterialCode => Material?.Code;

        [JsonIgnore]
        public IMultiLanguageTextRead MaterialDescription => Material?.Description;

        [JsonIgnore]
        public IMultiLanguageTextRead MaterialExtendedDescription => Material?.ExtendedDescription;

        /// <summary>
        /// The customer is looked up by the material's customer id and then passed through the
        /// report helper before it is exposed.
        /// </summary>
        [JsonIgnore]
        public ListCustomer MaterialCustomer =>
            DomainReportHelper.GetCustomerForReport(GetListObject<ListCustomer>(Material?.CustomerId, true));

        [JsonIgnore]
        public ListArticle MaterialArticle => GetListObject<ListArticle>(Material?.ArticleId, true);

        [JsonIgnore]
        public ListFolder MaterialFolder => GetListObject<ListFolder>(Material?.FolderId, true);

        /// <summary>
        /// Resolved by name from MaterialTypeName, which the EnumNameField attribute ties to this
        /// property.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Percentage-scaled amount; for example a VisualAmountPercentage of 12.5 with
        /// PercentageFactor 10 gives 125. Reading it throws if the row or Arg is unset.
        /// </summary>
        [JsonIgnore] public double? Amount => ConsolidatedCompositionRow.VisualAmountPercentage * Arg.PercentageFactor;

        [JsonIgnore]
        public double? AmountDM => ConsolidatedCompositionRow.VisualAmountPercentageDM * Arg.PercentageFactor;

        [JsonIgnore]
        public double? AmountRef => ConsolidatedCompositionRow.VisualAmountPercentageRef * Arg.PercentageFactor;

        /// <summary>
        /// Option variants use OptionFactor, so they follow the batch factor on batch-weight
        /// display and the percentage factor otherwise.
        /// </summary>
        [JsonIgnore] public double? AmountOption => ConsolidatedCompositionRow.VisualAmountPercentage * OptionFactor;

        [JsonIgnore]
        public double? AmountDMOption => ConsolidatedCompositionRow.VisualAmountPercentageDM * OptionFactor;

        [JsonIgnore]
        public double? AmountRefOption => ConsolidatedCompositionRow.VisualAmountPercentageRef * OptionFactor;

        /// <summary>
        /// Batch variants scale the same percentages by BatchFactor; with BatchFactor 20, a
        /// percentage of 12.5 becomes 250.
        /// </summary>
        [JsonIgnore] public double? Batch => ConsolidatedCompositionRow.VisualAmountPercentage * Arg.BatchFactor;

        [JsonIgnore]
        public double? BatchDM => ConsolidatedCompositionRow.VisualAmountPercentageDM * Arg.BatchFactor;

        [JsonIgnore]
        public double? BatchRef => ConsolidatedCompositionRow.VisualAmountPercentageRef * Arg.BatchFactor;

        /// <summary>
        /// Cost figures are null when the row has no consolidated material constraint.
        /// </summary>
        [JsonIgnore]
        public double? CostPerUnit => ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualCostUnit;

        [JsonIgnore]
        public double? From => ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualCostFrom;

        [JsonIgnore]
        public double? Till => ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualCostTill;

        /// <summary>
        /// The absolute amount is passed through unscaled.
        /// </summary>
        [JsonIgnore] public double? Absolute => ConsolidatedCompositionRow.VisualAmountAbsolute;

        /// <summary>
        /// Each limit comes in three scalings, percentage, option and batch, each using a
        /// constraint-type factor rather than the raw argument factor; a missing constraint makes
        /// all twelve limit properties null.
        /// </summary>
        [JsonIgnore]
        public double? Minimum =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMinimum * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? MinimumOption =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMinimum * ConstraintOptionFactor;

        [JsonIgnore]
        public double? MinimumBatch =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMinimum * ConstraintBatchFactor;

        [JsonIgnore]
        public double? Maximum =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMaximum * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? MaximumOption =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMaximum * ConstraintOptionFactor;

        [JsonIgnore]
        public double? MaximumBatch =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualMaximum * ConstraintBatchFactor;

        [JsonIgnore]
        public double? LowerLimit =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualLowerLimit * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? LowerLimitOption =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualLowerLimit * ConstraintOptionFactor;

        [JsonIgnore]
        public double? LowerLimitBatch =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualLowerLimit * ConstraintBatchFactor;

        [JsonIgnore]
        public double? UpperLimit =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualUpperLimit * ConstraintPercentageFactor;

        [JsonIgnore]
        public double? UpperLimitOption =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualUpperLimit * ConstraintOptionFactor;

        [JsonIgnore]
        public double? UpperLimitBatch =>
            ConsolidatedCompositionRow.ConsolidatedMaterialConstraint?.VisualUpperLimit * ConstraintBatchFactor;

        /// <summary>
        /// Label built with toBatchWeight false, so the Amount*Main constraint types read as
        /// percentage labels.
        /// </summary>
        [JsonIgnore]
        public string ConstraintType => TranslateConstraintType(false);

        /// <summary>
        /// Uses batch labels only when the display type name equals OnBatchWeight, the same test
        /// OptionFactor uses to pick the batch factor.
        /// </summary>
        [JsonIgnore]
        public string ConstraintTypeOption =>
            TranslateConstraintType(Arg.DisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name);

        [JsonIgnore]
        public string ConstraintTypeBatch => TranslateConstraintType(true);

        /// <summary>
        /// The row's on-type amount is scaled only when the constraint type reports
        /// IsPercentOrBatchConstraint; otherwise it is multiplied by 1. Example: 30 with
        /// PercentageFactor 10 gives 300 for such a type and 30 otherwise.
        /// </summary>
        [JsonIgnore]
        public double? VisualAmountOnType => ConsolidatedCompositionRow.VisualAmountOnType *
                                             (ReportConstraintType.IsPercentOrBatchConstraint()
                                                 ? Arg.PercentageFactor
                                                 : 1);

        /// <summary>
        /// Same rule as VisualAmountOnType, here with OptionFactor, and in the next property with
        /// BatchFactor.
        /// </summary>
        [JsonIgnore]
        public double? VisualOnTypeOption => ConsolidatedCompositionRow.VisualAmountOnType *
                                             (ReportConstraintType.IsPercentOrBatchConstraint()
                                                 ? OptionFactor
                                                 : 1);

        [JsonIgnore]
        public double? VisualBatchOnType => ConsolidatedCompositionRow.VisualAmountOnType *
                                            (ReportConstraintType.IsPercentOrBatchConstraint()
                                                ? Arg.BatchFactor
                                                : 1);

        /// <summary>
        /// The domain key is built from MaterialId, the only member marked DomainKeyField.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(MaterialId);

        [JsonIgnore]
        public ListIngredient Material => ConsolidatedCompositionRow.Ingredient;

        [JsonIgnore, DomainKeyField(1)]
        public int MaterialId => ConsolidatedCompositionRow.MaterialId;

        [JsonIgnore, EnumNameField("MaterialType")]
        public string MaterialTypeName => ConsolidatedCompositionRow.MaterialTypeName;

        /// <summary>
        /// Chooses BatchFactor when the display type name matches OnBatchWeight by exact string
        /// comparison, otherwise PercentageFactor; with factors 20 and 1, batch-weight display
        /// gives 20 and any other display gives 1.
        /// </summary>
        [JsonIgnore]
        public double OptionFactor => Arg.DisplayTypeName == BestmixCompositionDisplayType.OnBatchWeight.Name
            ? Arg.BatchFactor
            : Arg.PercentageFactor;

        /// <summary>
        /// Limits are not multiplied by the argument factor directly: the row's constraint type and
        /// the factor go through GetConstraintTypeFactor, and its result scales the percentage,
        /// batch and option limit variants.
        /// </summary>
        [JsonIgnore]
        public double ConstraintPercentageFactor => BestmixFormulaConsolidatedMaterialConstraintType
            .GetConstraintTypeFactor(ReportConstraintType, Arg.PercentageFactor);

        [JsonIgnore]
        public double ConstraintBatchFactor =>
            BestmixFormulaConsolidatedMaterialConstraintType.GetConstraintTypeFactor(ReportConstraintType,
                Arg.BatchFactor);

        [JsonIgnore]
        public double ConstraintOptionFactor => BestmixFormulaConsolidatedMaterialConstraintType
            .GetConstraintTypeFactor(ReportConstraintType, OptionFactor);

        /// <summary>
        /// UnitSystemId may be null; it is passed to the lookup as given.
        /// </summary>
        [JsonIgnore]
        public ListUnitSystem UnitSystem => GetListObject<ListUnitSystem>(Arg.UnitSystemId, true);

        /// <summary>
        /// Null when the unit system or its composition unit is missing; otherwise the description
        /// text is taken in the report language.
        /// </summary>
        [JsonIgnore]
        public string UnitDescription => UnitSystem?.CompositionUnit?.Description.GetText(Arg.ReportLanguageId);

        [JsonIgnore]
        public BestmixFormulaConsolidatedMaterialConstraintType ReportConstraintType =>
            ConsolidatedCompositionRow.ConstraintType;

        [JsonIgnore]
        public double? MaterialConsumption => ConsolidatedCompositionRow.MaterialConsumption;

        /// <summary>
        /// Builds the constraint label by matching the constraint type's name against fixed
        /// strings; names that match no case fall back to the type's own translate token.
        /// </summary>
        private string TranslateConstraintType(bool toBatchWeight)
        {
            // Absolute labels embed UnitDescription and, for recipe-base reports, use the
            // ingoing-weight wording; the three Amount*Main cases pick batch or percentage tokens
            // from toBatchWeight.
            string result = ReportConstraintType.Name switch
            {
                "Absolute" => Arg.IsRecipeBase
                    ? TranslateTokens.BestmixToken.Field_IngoingWeight_Unit
                        .WithParams(UnitDescription)
                    : TranslateTokens.BestmixToken.Field_Weight_Unit.WithParams(UnitDescription),
                "AbsoluteDM" => TranslateTokens.BestmixToken.Field_UnitDM.WithParams(UnitDescription)
                    .TokenTranslatedValue,
                "AmountMain" => toBatchWeight
                    ? TranslateTokens.BestmixToken.Field_Batch
                    : TranslateTokens.BestmixToken.Field_Percentage,
                "AmountDMMain" => toBatchWeight
                    ? TranslateTokens.BestmixToken.Field_BatchDM
                    : TranslateTokens.BestmixToken.Field_PercentageDM,
                "AmountRefMain" => toBatchWeight
                    ? TranslateTokens.BestmixToken.Field_BatchRef
                    : TranslateTokens.BestmixToken.Field_PercentageRef,
                _ => ReportConstraintType.TranslateToken.TokenTranslatedValue
            };
            return result;
        }
    }
}
