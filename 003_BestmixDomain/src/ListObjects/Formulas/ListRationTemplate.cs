using System;
using System.Linq;
using Bestmix.Domain.DomainObjects.Formulas;
using Newtonsoft.Json;
using Norrorel.Framework.Core;
using Norrorel.Framework.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.ListObjects.Formulas
{
    /// <summary>
    /// Class for Formulerings mall.
    /// </summary>
    public sealed class ListRationTemplate : ListObjectWithCodeDescFolder<Bestmix.Domain.DomainObjects.Formulas.RationTemplate>, Norrorel.Framework.DomainObjectInterfaces.IHasDomainSubType<Bestmix.Domain.NorrorelEnums.BestmixRationSubType>, IListFormulaTemplate
    {
        #region Properties

        /// <summary>
        /// The key of the specific domainObject for identification.
        /// </summary>
        [JsonIgnore()]
        public override string DomainKey
        {
            // The key is built from Code alone, so changing Code changes the identity used for
            // lookups.
            get { return OverwritableObject.CreateDomainKey(this.Code); }
        }

        /// <summary>
        /// The key of the specific SecurityItem for identification when applying access-rights.
        /// </summary>
        [JsonIgnore()]
        public override string SecurityKey
        {
            // The key is built from FolderId only, so every template in the same folder gets the
            // same security key and the same access rights. Moving a template to another folder
            // changes its rights.
            get { return OverwritableObject.CreateSecurityKey(this.FolderId); }
        }

        /// <summary>
        /// Represents the value of the DomainSubTypeName-property as a specific NorrorelDomainSubType. If no value is applied  
        /// a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is applied to the 
        /// DomainSubType-property (i.e. from the database), NorrorelDomainSubType.None is retrieved. If NorrorelDomainSubType.None is 
        /// assigned to this property, the DomainSubTypeName-property will be null.
        /// </summary>
        [JsonIgnore()]
        public NorrorelDomainSubType DomainSubType
        {
            // The subtype is computed from DomainSubTypeName on every read and is never stored.
            // JsonIgnore keeps it out of JSON, so only the name is written and read back.
            get { return NorrorelDomainSubType.GetByName(this.DomainSubTypeName); }
        }

        private int? _FeedingSheetEquationId;
        /// <summary>
        /// Hämtar eller ställer in[FeedingSheetEquationId]
        /// </summary>
        public int? FeedingSheetEquationId
        {
            get { return _FeedingSheetEquationId; }
            set
            {
                // The lifted == on int? treats null and 0 as different. Clearing a 0 to null, or
                // setting null to 0, is stored and notified.
                if (_FeedingSheetEquationId == value) return;
                _FeedingSheetEquationId = value;
                NotifyOfPropertyChange("FeedingSheetEquationId");
            }
        }

        private Bestmix.Domain.Blobs.RationTemplate.NutrientSelectionFeedingSheetValueCollection _NutrientSelectionFeedingSheet;
        /// <summary>
        /// Hämtar eller ställer in[NutrientSelectionFeedingSheet]
        /// </summary>
        public Bestmix.Domain.Blobs.RationTemplate.NutrientSelectionFeedingSheetValueCollection NutrientSelectionFeedingSheet
        {
            get { return _NutrientSelectionFeedingSheet; }
            set
            {
                // object.Equals uses the collection's own Equals, which falls back to reference
                // equality unless it is overridden. In that case a new instance with the same
                // content still notifies, while items changed inside the same instance raise no
                // notification here.
                if (object.Equals(_NutrientSelectionFeedingSheet, value)) return;
                _NutrientSelectionFeedingSheet = value;
                NotifyOfPropertyChange("NutrientSelectionFeedingSheet");
            }
        }
        private Bestmix.Domain.Blobs.RationTemplate.ParameterSelectionFeedingSheetValueCollection _ParameterSelectionFeedingSheet;
        /// <summary>
        /// Hämtar eller ställer in[ParameterSelectionFeedingSheet]
        /// </summary>
        public Bestmix.Domain.Blobs.RationTemplate.ParameterSelectionFeedingSheetValueCollection ParameterSelectionFeedingSheet
        {
            get { return _ParameterSelectionFeedingSheet; }
            set
            {
                // object.Equals uses the collection's own Equals, which falls back to reference
                // equality unless it is overridden. Editing the existing instance in place
                // therefore raises no change for this property; assign a new instance to get one.
                if (object.Equals(_ParameterSelectionFeedingSheet, value)) return;
                _ParameterSelectionFeedingSheet = value;
                NotifyOfPropertyChange("ParameterSelectionFeedingSheet");
            }
        }

        // The fields RationTemplate names always available (class-level [AlwaysAvailableField]); the meta model
        // requires each of them on the list object.

        private double? _TotalBalancedMinimum;
        public double? TotalBalancedMinimum
        {
            get { return _TotalBalancedMinimum; }
            set
            {
                if (_TotalBalancedMinimum == value) return;
                _TotalBalancedMinimum = value;
                NotifyOfPropertyChange("TotalBalancedMinimum");
            }
        }

        private double? _TotalBalancedMaximum;
        public double? TotalBalancedMaximum
        {
            get { return _TotalBalancedMaximum; }
            set
            {
                if (_TotalBalancedMaximum == value) return;
                _TotalBalancedMaximum = value;
                NotifyOfPropertyChange("TotalBalancedMaximum");
            }
        }

        private string _TotalBalancedConstraintTypeName;
        public string TotalBalancedConstraintTypeName
        {
            get { return _TotalBalancedConstraintTypeName; }
            set
            {
                if (_TotalBalancedConstraintTypeName == value) return;
                _TotalBalancedConstraintTypeName = value;
                NotifyOfPropertyChange("TotalBalancedConstraintTypeName");
            }
        }

        private double? _RobotFeedingMinimum;
        public double? RobotFeedingMinimum
        {
            get { return _RobotFeedingMinimum; }
            set
            {
                if (_RobotFeedingMinimum == value) return;
                _RobotFeedingMinimum = value;
                NotifyOfPropertyChange("RobotFeedingMinimum");
            }
        }

        private double? _RobotFeedingMaximum;
        public double? RobotFeedingMaximum
        {
            get { return _RobotFeedingMaximum; }
            set
            {
                if (_RobotFeedingMaximum == value) return;
                _RobotFeedingMaximum = value;
                NotifyOfPropertyChange("RobotFeedingMaximum");
            }
        }

        private double? _RobotFeedingTotalMinimum;
        public double? RobotFeedingTotalMinimum
        {
            get { return _RobotFeedingTotalMinimum; }
            set
            {
                if (_RobotFeedingTotalMinimum == value) return;
                _RobotFeedingTotalMinimum = value;
                NotifyOfPropertyChange("RobotFeedingTotalMinimum");
            }
        }

        private double? _RobotFeedingTotalMaximum;
        public double? RobotFeedingTotalMaximum
        {
            get { return _RobotFeedingTotalMaximum; }
            set
            {
                if (_RobotFeedingTotalMaximum == value) return;
                _RobotFeedingTotalMaximum = value;
                NotifyOfPropertyChange("RobotFeedingTotalMaximum");
            }
        }

        private string _AnalysisViewName;
        public string AnalysisViewName
        {
            get { return _AnalysisViewName; }
            set
            {
                if (_AnalysisViewName == value) return;
                _AnalysisViewName = value;
                NotifyOfPropertyChange("AnalysisViewName");
            }
        }

        private string _OptimizationOnName;
        public string OptimizationOnName
        {
            get { return _OptimizationOnName; }
            set
            {
                if (_OptimizationOnName == value) return;
                _OptimizationOnName = value;
                NotifyOfPropertyChange("OptimizationOnName");
            }
        }

        /// <summary>
        /// This limit is a short? and ranges from -32768 to 32767.
        /// VisualFeedingSheetMaxComplementMaterials is an Int32?, so a value such as 40000 fits in
        /// the visual field but not in this one.
        /// </summary>
        private short? _FeedingSheetMaxComplementMaterials;
        /// <summary>
        /// Hämtar eller ställer in[FeedingSheetMaxComplementMaterials]
        /// </summary>
        public short? FeedingSheetMaxComplementMaterials
        {
            get { return _FeedingSheetMaxComplementMaterials; }
            set
            {
                // The lifted == on short? treats null and 0 as different. Clearing a limit of 0 to
                // null is therefore stored and notified.
                if (_FeedingSheetMaxComplementMaterials == value) return;
                _FeedingSheetMaxComplementMaterials = value;
                NotifyOfPropertyChange("FeedingSheetMaxComplementMaterials");
            }
        }

        private Int32? _VisualFeedingSheetMaxComplementMaterials;
        /// <summary>
        /// Hämtar eller ställer in[VisualFeedingSheetMaxComplementMaterials]
        /// </summary>
        public Int32? VisualFeedingSheetMaxComplementMaterials
        {
            get { return _VisualFeedingSheetMaxComplementMaterials; }
            set
            {
                if (_VisualFeedingSheetMaxComplementMaterials == value) return;
                _VisualFeedingSheetMaxComplementMaterials = value;
                NotifyOfPropertyChange("VisualFeedingSheetMaxComplementMaterials");
            }
        }

        private bool _FormulateRationsAsConcentrates;
        /// <summary>
        /// Hämtar eller ställer in[FormulateRationsAsConcentrates]
        /// </summary>
        public bool FormulateRationsAsConcentrates
        {
            get { return _FormulateRationsAsConcentrates; }
            set
            {
                // A change is raised only when the value actually flips. Assigning the current
                // value again is silent, so listeners never see a repeated notification.
                if (_FormulateRationsAsConcentrates == value) return;
                _FormulateRationsAsConcentrates = value;
                NotifyOfPropertyChange("FormulateRationsAsConcentrates");
            }
        }

        private bool _UseProduct;
        /// <summary>
        /// Hämtar eller ställer in[UseProduct]
        /// </summary>
        public bool UseProduct
        {
            get { return _UseProduct; }
            set
            {
                if (_UseProduct == value) return;
                _UseProduct = value;
                NotifyOfPropertyChange("UseProduct");
            }
        }

        private Int32? _UndefinedParameterValueFormulaId;
        /// <summary>
        /// Hämtar eller ställer in[UndefinedParameterValueFormulaId]
        /// </summary>
        public Int32? UndefinedParameterValueFormulaId
        {
            get { return _UndefinedParameterValueFormulaId; }
            set
            {
                // The lifted == on int? treats null and 0 as different, so both directions between
                // them are stored and notified.
                if (_UndefinedParameterValueFormulaId == value) return;
                _UndefinedParameterValueFormulaId = value;
                NotifyOfPropertyChange("UndefinedParameterValueFormulaId");
            }
        }

        private String _DomainSubTypeName;
        /// <summary>
        /// Hämtar eller ställer in[DomainSubType]
        /// </summary>
        /// <remarks>
        /// Represents the value of the DomainSubTypeName-property as a specific NorrorelDomainSubType. If no value is applied  
        /// a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is applied to the 
        /// DomainSubType-property (i.e. from the database), NorrorelDomainSubType.None is retrieved. If NorrorelDomainSubType.None is 
        /// assigned to this property, the DomainSubTypeName-property will be null.
        /// </remarks>
        public String DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // The comparison is ordinal, so a name that differs only in letter case counts as
                // a change. It is stored and announced, and GetByName then receives the new
                // spelling. A null and an empty string are treated as different values.
                if (String.Equals(_DomainSubTypeName, value, StringComparison.Ordinal)) return;
                _DomainSubTypeName = value;
                // DomainSubType has no setter or field of its own and is computed from this name,
                // so this setter is the only place its change can be announced. Without this
                // notification, listeners bound to DomainSubType would keep showing the old
                // subtype. Both names are raised, the derived one first.
                NotifyOfPropertyChange("DomainSubType");
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        private Int32? _AnimalTypeId;
        /// <summary>
        /// Hämtar eller ställer in
        /// </summary>
        public Int32? AnimalTypeId
        {
            get { return _AnimalTypeId; }
            set
            {
                // The lifted == on int? treats null and 0 as different, so both directions between
                // them are stored and notified.
                if (_AnimalTypeId == value) return;
                _AnimalTypeId = value;
                NotifyOfPropertyChange("AnimalTypeId");
            }
        }

        private Int32? _IngredientPricelistId;
        /// <summary>
        /// Hämtar eller ställer in[IngredientPricelistId]
        /// </summary>
        public Int32? IngredientPricelistId
        {
            get { return _IngredientPricelistId; }
            set
            {
                if (_IngredientPricelistId == value) return;
                _IngredientPricelistId = value;
                NotifyOfPropertyChange("IngredientPricelistId");
            }
        }

        private Int32? _ReferenceNutrientId;
        /// <summary>
        /// Hämtar eller ställer in[ReferenceNutrientId]
        /// </summary>
        public Int32? ReferenceNutrientId
        {
            get { return _ReferenceNutrientId; }
            set
            {
                if (_ReferenceNutrientId == value) return;
                _ReferenceNutrientId = value;
                NotifyOfPropertyChange("ReferenceNutrientId");
            }
        }

        private Double? _ReferenceNutrientValue;
        /// <summary>
        /// Hämtar eller ställer in[ReferenceNutrientValue]
        /// </summary>
        public Double? ReferenceNutrientValue
        {
            get { return _ReferenceNutrientValue; }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares the values with
                // Double.Equals. Unlike ==, that counts NaN as equal to NaN, so assigning NaN a
                // second time raises no notification.
                if (Nullable.Equals(_ReferenceNutrientValue, value)) return;
                _ReferenceNutrientValue = value;
                NotifyOfPropertyChange("ReferenceNutrientValue");
            }
        }

        private Double? _BatchWeight;
        /// <summary>
        /// Hämtar eller ställer in[BatchWeight]
        /// </summary>
        public Double? BatchWeight
        {
            get { return _BatchWeight; }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares the values with
                // Double.Equals, so NaN counts as equal to NaN. Repeating a null or NaN assignment
                // therefore raises nothing.
                if (Nullable.Equals(_BatchWeight, value)) return;
                _BatchWeight = value;
                NotifyOfPropertyChange("BatchWeight");
            }
        }

        private bool _OptimizeMinPricePerRefNutr;
        /// <summary>
        /// Hämtar eller ställer in[OptimizeMinPricePerRefNutr]
        /// </summary>
        public bool OptimizeMinPricePerRefNutr
        {
            get { return _OptimizeMinPricePerRefNutr; }
            set
            {
                if (_OptimizeMinPricePerRefNutr == value) return;
                _OptimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange("OptimizeMinPricePerRefNutr");
            }
        }

        private bool _SetReferenceWhenOpeningFormula;
        /// <summary>
        /// Hämtar eller ställer in[SetReferenceWhenOpeningFormula]
        /// </summary>
        public bool SetReferenceWhenOpeningFormula
        {
            get { return _SetReferenceWhenOpeningFormula; }
            set
            {
                if (_SetReferenceWhenOpeningFormula == value) return;
                _SetReferenceWhenOpeningFormula = value;
                NotifyOfPropertyChange("SetReferenceWhenOpeningFormula");
            }
        }

        private Int32? _ConstraintsParameterId;
        /// <summary>
        /// Hämtar eller ställer in[ConstraintsParameterId]
        /// </summary>
        public Int32? ConstraintsParameterId
        {
            get { return _ConstraintsParameterId; }
            set
            {
                if (_ConstraintsParameterId == value) return;
                _ConstraintsParameterId = value;
                NotifyOfPropertyChange("ConstraintsParameterId");
            }
        }

        private Int32? _RequirementsEquationId;
        /// <summary>
        /// Hämtar eller ställer in[RequirementsEquationId]
        /// </summary>
        public Int32? RequirementsEquationId
        {
            get { return _RequirementsEquationId; }
            set
            {
                if (_RequirementsEquationId == value) return;
                _RequirementsEquationId = value;
                NotifyOfPropertyChange("RequirementsEquationId");
            }
        }

        private Int32? _EvaluationEquationId;
        /// <summary>
        /// Hämtar eller ställer in[EvaluationEquationId]
        /// </summary>
        public Int32? EvaluationEquationId
        {
            get { return _EvaluationEquationId; }
            set
            {
                if (_EvaluationEquationId == value) return;
                _EvaluationEquationId = value;
                NotifyOfPropertyChange("EvaluationEquationId");
            }
        }

        private Int32? _FinancialEquationId;
        /// <summary>
        /// Hämtar eller ställer in[FinancialEquationId]
        /// </summary>
        public Int32? FinancialEquationId
        {
            get { return _FinancialEquationId; }
            set
            {
                if (_FinancialEquationId == value) return;
                _FinancialEquationId = value;
                NotifyOfPropertyChange("FinancialEquationId");
            }
        }

        private Int32? _OptimizationEquationId;
        /// <summary>
        /// Hämtar eller ställer in[OptimizationEquationId]
        /// </summary>
        public Int32? OptimizationEquationId
        {
            get { return _OptimizationEquationId; }
            set
            {
                if (_OptimizationEquationId == value) return;
                _OptimizationEquationId = value;
                NotifyOfPropertyChange("OptimizationEquationId");
            }
        }

        private String _ModelAnimalGroupName;
        /// <summary>
        /// Hämtar eller ställer in[ModelAnimalGroup]
        /// </summary>
        /// <remarks>
        /// Represents the value of the ModelAnimalGroupName-property as a specific BestmixModelAnimalGroup. If no value is applied  
        /// a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is applied to the 
        /// ModelAnimalGroup-property (i.e. from the database), BestmixModelAnimalGroup.None is retrieved. If 
        /// BestmixModelAnimalGroup.None is assigned to this property, the ModelAnimalGroupName-property will be null.
        /// </remarks>
        public String ModelAnimalGroupName
        {
            get { return _ModelAnimalGroupName; }
            set
            {
                if (String.Equals(_ModelAnimalGroupName, value, StringComparison.Ordinal)) return;
                _ModelAnimalGroupName = value;
                // ModelAnimalGroup is derived from this name on every read and has no setter, so
                // its change has to be raised here or bindings to it go stale.
                NotifyOfPropertyChange("ModelAnimalGroup");
                NotifyOfPropertyChange("ModelAnimalGroupName");
            }
        }

        private String _CompositionViewName;
        /// <summary>
        /// Hämtar eller ställer in[CompositionView]
        /// </summary>
        /// <remarks>
        /// Represents the value of the CompositionViewName-property as a specific BestmixFormulaCompositionView. If no value is applied  
        /// a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is applied to the 
        /// CompositionView-property (i.e. from the database), BestmixFormulaCompositionView.None is retrieved. If 
        /// BestmixFormulaCompositionView.None is assigned to this property, the CompositionViewName-property will be null.
        /// </remarks>
        public String CompositionViewName
        {
            get { return _CompositionViewName; }
            set
            {
                if (String.Equals(_CompositionViewName, value, StringComparison.Ordinal)) return;
                _CompositionViewName = value;
                // CompositionView is derived from this name on every read and has no setter, so
                // its change has to be raised here or bindings to it go stale.
                NotifyOfPropertyChange("CompositionView");
                NotifyOfPropertyChange("CompositionViewName");
            }
        }

        private bool _ApplyFactor100ToComposition;
        /// <summary>
        /// Hämtar eller ställer in[ApplyFactor100ToComposition]
        /// </summary>
        public bool ApplyFactor100ToComposition
        {
            get { return _ApplyFactor100ToComposition; }
            set
            {
                if (_ApplyFactor100ToComposition == value) return;
                _ApplyFactor100ToComposition = value;
                NotifyOfPropertyChange("ApplyFactor100ToComposition");
            }
        }

        private bool _AutocorrectHighestAmount;
        /// <summary>
        /// Hämtar eller ställer in[AutocorrectHighestAmount]
        /// </summary>
        public bool AutocorrectHighestAmount
        {
            get { return _AutocorrectHighestAmount; }
            set
            {
                if (_AutocorrectHighestAmount == value) return;
                _AutocorrectHighestAmount = value;
                NotifyOfPropertyChange("AutocorrectHighestAmount");
            }
        }

        /// <summary>
        /// Represents the value of the ModelAnimalGroupName-property as a specific BestmixModelAnimalGroup. If no value is applied  
        /// a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is applied to the 
        /// ModelAnimalGroup-property (i.e. from the database), BestmixModelAnimalGroup.None is retrieved. If 
        /// BestmixModelAnimalGroup.None is assigned to this property, the ModelAnimalGroupName-property will be null.
        /// </summary>
        [JsonIgnore()]
        public BestmixModelAnimalGroup ModelAnimalGroup
        {
            // The group is computed from ModelAnimalGroupName on every read and is never stored.
            // Only the name is serialized.
            get { return BestmixModelAnimalGroup.GetByName(this.ModelAnimalGroupName); }
        }
        /// <summary>
        /// Represents the value of the CompositionViewName-property as a specific BestmixFormulaCompositionView. If no value is 
        /// applied  a .NET- ArgumentOutOfRangeException or InvalidCastException might be thrown. If an unexpected value is 
        /// applied to the CompositionView-property (i.e. from the database), BestmixFormulaCompositionView.None is retrieved. 
        /// If BestmixFormulaCompositionView.None is assigned to this property, the CompositionViewName-property will be null.
        /// </summary>
        [JsonIgnore()]
        public BestmixFormulaCompositionView CompositionView
        {
            // The view is computed from CompositionViewName on every read and is never stored.
            // Only the name is serialized.
            get { return BestmixFormulaCompositionView.GetByName(this.CompositionViewName); }
        }

        private Int32? _UserSettingsTableId;
        /// <summary>
        /// Hämtar eller ställer in
        /// </summary>
        public Int32? UserSettingsTableId
        {
            get { return _UserSettingsTableId; }
            set
            {
                if (_UserSettingsTableId == value) return;
                _UserSettingsTableId = value;
                // UserSettingsTable is resolved from this id on each read, so a new id also means
                // a different linked object. That property is notified as well so listeners read
                // it again.
                NotifyOfPropertyChange("UserSettingsTable");
                NotifyOfPropertyChange("UserSettingsTableId");
            }
        }

        /// <summary>
        /// Lazy-loads a ListUserSettingsTable-object connected to this domain-object.
        /// </summary>
        /// <returns>A ListUserSettingsTable-object connected to this domain-object.</returns>
        [JsonIgnore()]
        public ListUserSettingsTable UserSettingsTable
        {
            // The lookup runs on every read and is keyed on UserSettingsTableId. It is
            // JsonIgnore'd, so only the id is serialized and the object is found again from it.
            get { return this.GetListObject<ListUserSettingsTable>(this.UserSettingsTableId, true); }
        }

        #endregion
    }
}
