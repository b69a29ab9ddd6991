using Newtonsoft.Json;
using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs.RationTemplate;
using Norrorel.Framework.Blobs;
using Bestmix.Domain.DomainObjects.Ingredients;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class RationTemplateRowModel : IFullRowModel
    {
        #region IHasDomainType Members

        /// <summary>
        /// Kept out of serialized JSON. Having only a getter, this value is the same for every
        /// instance.
        /// </summary>
        [JsonIgnore]
        public Norrorel.Framework.NorrorelEnums.NorrorelDomainType DomainType
        {
            // Returns the same RationTemplate domain type whatever the row holds.
            get { return BestmixDomainType.RationTemplate; }
        }

        #region IHasDomainTypeName Members

        [JsonIgnore]
        public string DomainTypeName
        {
            // Derived from DomainType on each read, so it always matches the fixed type above and
            // is likewise left out of JSON.
            get { return this.DomainType.Name; }
        }


        #endregion

        #endregion

        #region IHasId Members

        public int Id { get; set; }

        #endregion

        #region IHasTs Members

        public byte[] Timestamp { get; set; }

        #endregion

        #region IHasAuditFields Members

        public DateTime CreatedOn { get; set; }

        public string CreatedBy { get; set; }

        public DateTime ModifiedOn { get; set; }

        public string ModifiedBy { get; set; }

        #endregion

        #region Properties

        public string Code { get; set; }
        public string DescriptionJson { get; set; }
        public string ExtendedDescriptionJson { get; set; }
        /// <summary>
        /// Non-nullable, so a row whose folder was never set reads as 0 here rather than null.
        /// </summary>
        public int FolderId { get; set; }
        public string DomainSubTypeName { get; set; }
        /// <summary>
        /// Nullable ids and values stay null when unset and are copied to the domain object
        /// unchanged, with no default substituted.
        /// </summary>
        public int? AnimalTypeId { get; set; }
        public int? IngredientPricelistId { get; set; }
        public double? BatchWeight { get; set; }
        public int? ReferenceNutrientId { get; set; }
        public double? ReferenceNutrientValue { get; set; }
        /// <summary>
        /// Non-nullable flags default to false when unset and are copied straight across.
        /// </summary>
        public bool OptimizeMinPricePerRefNutr { get; set; }
        public string ModelAnimalGroupName { get; set; }
        public int? ConstraintsParameterId { get; set; }
        public int? UndefinedParameterValueFormulaId { get; set; }
        public int? RequirementsEquationId { get; set; }
        public int? EvaluationEquationId { get; set; }
        public int? FinancialEquationId { get; set; }
        public int? OptimizationEquationId { get; set; }
        public string NutrientSelectionTableJson { get; set; }
        public string ParameterSelectionsJson { get; set; }
        public string ParameterConstraintsJson { get; set; }
        public string SettingsJson { get; set; }
        public int? FeedingSheetEquationId { get; set; }
        /// <summary>
        /// Nullable short, copied unchanged; counts beyond the short range cannot be held here.
        /// </summary>
        public short? FeedingSheetMaxComplementMaterials { get; set; }
        public bool FormulateRationsAsConcentrates { get; set; }
        public string CompositionViewName { get; set; }
        public string OptimizationOnName { get; set; }
        public bool ApplyFactor100ToComposition { get; set; }
        public string AnalysisViewName { get; set; }
        public bool SetReferenceWhenOpeningFormula { get; set; }
        public bool AutocorrectHighestAmount { get; set; }
        public string ExtraParameterInformationValuesJson { get; set; }
        public string ExtraGeneralParameterInformationValuesJson { get; set; }
        public string ExtraNutrientInformationValuesJson { get; set; }
        public string NutritionalInfoSettingsJson { get; set; }
        /// <summary>
        /// The minimum, the maximum and the constraint type name below are copied as given. This
        /// class enforces no ordering between the two limits.
        /// </summary>
        public double? TotalBalancedMinimum { get; set; }
        public double? TotalBalancedMaximum { get; set; }
        public string TotalBalancedConstraintTypeName { get; set; }
        public string NutrientSelectionFeedingSheetJson { get; set; }
        public string ParameterSelectionFeedingSheetJson { get; set; }
        public bool UseProduct { get; set; }
        public bool ShowDisplayUnitOnTop { get; set; }
        public int? UserSettingsTableId { get; set; }
        public bool MandatoryNST { get; set; }
        public string LibraryValuesJson { get; set; }
        public string NstSelectionTypeName { get; set; }
        public string NutrientSelectionTableFolderJson { get; set; }
        public int? DefaultNutrientSelectionTableId { get; set; }
        public string NutrientSelectionTypeName { get; set; }
        public string NutrientSelectionValuesJson { get; set; }
        /// <summary>
        /// The four robot feeding limits are passed through unchanged as nullable doubles.
        /// </summary>
        public double? RobotFeedingMinimum { get; set; }
        public double? RobotFeedingMaximum { get; set; }
        public double? RobotFeedingTotalMinimum { get; set; }
        public double? RobotFeedingTotalMaximum { get; set; }
        public string PriceDifferenceName { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Builds a new RationTemplate on each call without changing the row. Two calls give two
        /// separate objects, each with its own freshly parsed JSON members.
        /// </summary>
        public RationTemplate ToDomainObject()
        {
            // For example, a row with DescriptionJson null and SettingsJson holding a settings
            // object yields Description as a new MultiLanguageText and TemplateSettings as the
            // object parsed from SettingsJson. NutrientSelectionTableJson feeds
            // NutrientSelectionTables, and NutrientSelectionTableFolderJson feeds
            // NutrientSelectionTableFolders. An exception thrown by FromJson is not caught here,
            // so the call ends without a result.
            return new RationTemplate
            {
                Id = Id,
                Ts = null,
                CreatedOn = CreatedOn,
                CreatedBy = CreatedBy,
                ModifiedOn = ModifiedOn,
                ModifiedBy = ModifiedBy,
                Code = Code,
                Description = DescriptionJson != null ? DescriptionJson.FromJson<MultiLanguageText>() : new MultiLanguageText(),
                ExtendedDescription = ExtendedDescriptionJson != null ? ExtendedDescriptionJson.FromJson<MultiLanguageText>() : new MultiLanguageText(),
                FolderId = FolderId,
                DomainSubTypeName = DomainSubTypeName,
                AnimalTypeId = AnimalTypeId,
                IngredientPricelistId = IngredientPricelistId,
                BatchWeight = BatchWeight,
                ReferenceNutrientId = ReferenceNutrientId,
                ReferenceNutrientValue = ReferenceNutrientValue,
                OptimizeMinPricePerRefNutr = OptimizeMinPricePerRefNutr,
                ModelAnimalGroupName = ModelAnimalGroupName,
                ConstraintsParameterId = ConstraintsParameterId,
                UndefinedParameterValueFormulaId = UndefinedParameterValueFormulaId,
                RequirementsEquationId = RequirementsEquationId,
                EvaluationEquationId = EvaluationEquationId,
                FinancialEquationId = FinancialEquationId,
                OptimizationEquationId = OptimizationEquationId,
                NutrientSelectionTypeName = NutrientSelectionTypeName,
                NutrientSelectionValues = NutrientSelectionValuesJson != null ? NutrientSelectionValuesJson.FromJson<NutrientSelectionValueCollection>() : new NutrientSelectionValueCollection(),
                NutrientSelectionTables = NutrientSelectionTableJson != null ? NutrientSelectionTableJson.FromJson<NutrientSelectionTableSelectionValueCollection>() : new NutrientSelectionTableSelectionValueCollection(),
                ParameterSelections = ParameterSelectionsJson != null ? ParameterSelectionsJson.FromJson<ParameterSelectionValueCollection>() : new ParameterSelectionValueCollection(),
                ParameterConstraints = ParameterConstraintsJson != null ? ParameterConstraintsJson.FromJson<ParameterRecipeTemplateConstraintValueCollection>() : new ParameterRecipeTemplateConstraintValueCollection(),
                TemplateSettings = SettingsJson != null ? SettingsJson.FromJson<FormulaTemplateSettings>() : new FormulaTemplateSettings(),
                FeedingSheetEquationId = FeedingSheetEquationId,
                FeedingSheetMaxComplementMaterials = FeedingSheetMaxComplementMaterials,
                FormulateRationsAsConcentrates = FormulateRationsAsConcentrates,
                CompositionViewName = CompositionViewName,
                OptimizationOnName = OptimizationOnName,
                ApplyFactor100ToComposition = ApplyFactor100ToComposition,
                AnalysisViewName = AnalysisViewName,
                SetReferenceWhenOpeningFormula = SetReferenceWhenOpeningFormula,
                AutocorrectHighestAmount = AutocorrectHighestAmount,
                ExtraParameterInformationValues = ExtraParameterInformationValuesJson != null ? ExtraParameterInformationValuesJson.FromJson<ExtraParameterInformationValueCollection>() : new ExtraParameterInformationValueCollection(),
                ExtraGeneralParameterInformationValues = ExtraGeneralParameterInformationValuesJson != null ? ExtraGeneralParameterInformationValuesJson.FromJson<ExtraGeneralParameterInformationValueCollection>() : new ExtraGeneralParameterInformationValueCollection(),
                ExtraNutrientInformationValues = ExtraNutrientInformationValuesJson != null ? ExtraNutrientInformationValuesJson.FromJson<ExtraNutrientInformationValueCollection>() : new ExtraNutrientInformationValueCollection(),
                NutritionalInfoSettings = NutritionalInfoSettingsJson != null ? NutritionalInfoSettingsJson.FromJson<FormulaTemplateNutritionalInfoSettings>() : new FormulaTemplateNutritionalInfoSettings(),
                TotalBalancedMinimum = TotalBalancedMinimum,
                TotalBalancedMaximum = TotalBalancedMaximum,
                TotalBalancedConstraintTypeName = TotalBalancedConstraintTypeName,
                NutrientSelectionFeedingSheet = NutrientSelectionFeedingSheetJson != null ? NutrientSelectionFeedingSheetJson.FromJson<NutrientSelectionFeedingSheetValueCollection>() : new NutrientSelectionFeedingSheetValueCollection(),
                ParameterSelectionFeedingSheet = ParameterSelectionFeedingSheetJson != null ? ParameterSelectionFeedingSheetJson.FromJson<ParameterSelectionFeedingSheetValueCollection>() : new ParameterSelectionFeedingSheetValueCollection(),
                UseProduct = UseProduct,
                ShowDisplayUnitOnTop = ShowDisplayUnitOnTop,
                UserSettingsTableId = UserSettingsTableId,
                MandatoryNST = MandatoryNST,
                LibraryValues = LibraryValuesJson != null ? LibraryValuesJson.FromJson<LibraryValueCollection>() : new LibraryValueCollection(),
                NstSelectionTypeName = NstSelectionTypeName,
                NutrientSelectionTableFolders = NutrientSelectionTableFolderJson != null ? NutrientSelectionTableFolderJson.FromJson<EntityIdBlobCollection>() : new EntityIdBlobCollection(),
                DefaultNutrientSelectionTableId = DefaultNutrientSelectionTableId,
                RobotFeedingMinimum = RobotFeedingMinimum,
                RobotFeedingMaximum = RobotFeedingMaximum,
                RobotFeedingTotalMinimum = RobotFeedingTotalMinimum,
                RobotFeedingTotalMaximum = RobotFeedingTotalMaximum,
                PriceDifferenceName = PriceDifferenceName
            };
        }
        
        #endregion
    }
}
