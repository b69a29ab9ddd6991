/*
 * Holds the per-dimension data of a formula as an abstract domain object: an integer dimension
 * key, a set of collection-valued properties marked as database fields, floater details,
 * sensitivity data and a few runtime flags about saving read-table entities. Every setter follows
 * one pattern: it compares the incoming value with the stored one and returns with no effect when
 * they match; otherwise it stores the value and raises a property-change notification through the
 * base class. The protected constructor leaves all reference fields null, so a new object must go
 * through InitializeFormulaDimension before its collections can be used. Lookup properties such as
 * Dimension and LoadingSheetFloater keep no state of their own and resolve list objects from the
 * stored ids on every read. Derived types supply the formula link through FormulaId and Formula.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using System;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    /// <summary>
    /// Implements IHasFloater; the floater state is held in FloaterId, FloaterTypeName and
    /// FloaterIsConcentrate below.
    /// </summary>
    public abstract class FormulaDimension : DomainObject, IHasFloater
    {
        #region Fields

        /// <summary>
        /// Backing field for DimensionId; it stays 0 until set, because InitializeFormulaDimension
        /// does not touch it.
        /// </summary>
        private int dimensionId;
        private AnalysisValueCollection analysis;
        private CompositionValueCollection composition;
        private MaterialConstraintCollection materialConstraints;
        private MainMaterialConstraintCollection mainMaterialConstraints;
        private NutrientConstraintCollection nutrientConstraints;
        private ConsolidatedMaterialConstraintCollection consolidatedMaterialConstraints;
        private ExternalMaterialConstraintCollection externalMaterialConstraints;
        private ExternalMaterialValueCollection externalMaterialValues;
        private InternalMaterialConstraintCollection internalMaterialConstraints;
        private EntityIngredientOverlaysCollection ingredientOverlays;
        private ParameterValueCollection parameterValues;
        private FormulaReferenceValuesOnTop referenceValuesOnTop;
        /// <summary>
        /// Not marked as a database field and ignored by JSON, so it is only set at runtime. The
        /// data object it holds copies four values from a Formula when it is constructed and
        /// exposes them read-only, so it is a snapshot that does not follow later changes to that
        /// formula.
        /// </summary>
        private FormulaDimensionReadTableEntityData formulaDimensionReadTableEntityData;
        /// <summary>
        /// InitializeFormulaDimension leaves this null, unlike the collection fields, so readers
        /// must handle a missing consolidated composition.
        /// </summary>
        private ConsolidatedComposition consolidatedComposition;
        private AnalysisRemarkValueCollection analysisRemark;
        private CompositionRemarkValueCollection compositionRemark;
        /// <summary>
        /// Nullable, so an object can exist without a floater id; InitializeFormulaDimension leaves
        /// it null.
        /// </summary>
        private int? floaterId;
        private string floaterTypeName;
        private bool floaterIsConcentrate;
        /// <summary>
        /// The two skip flags carry no DatabaseField attribute, so they live only in memory and
        /// start as false on every new instance.
        /// </summary>
        private bool skipAnalysisReadTableEntitySave;
        private bool skipAllReadTableEntitiesSave;
        private SensitivityData sensitivityData;
        private bool swingUseConstraints;

        #endregion

        #region Initialization

        #region Rule 6: Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="FormulaDimension"/> class.
        /// </summary>
        protected FormulaDimension()
        {
        }

        #endregion

        #region InitializeFormulaDimension

        /// <summary>
        /// Initializes a newly created object with default values.
        /// </summary>
        /// <remarks>
        /// In this method the collection properties are set to a new instance, value types to initialization value, reference types to null.
        /// </remarks>
        public void InitializeFormulaDimension()
        {
            #region Initialize fields
            // Each assignment goes through the property setter. Because the field is either null
            // or a different instance, every line replaces the value and raises a change
            // notification. Calling this on an object that already holds data swaps every listed
            // collection for a new empty one and discards its contents.
            Analysis = new AnalysisValueCollection();
            Composition = new CompositionValueCollection();
            MaterialConstraints = new MaterialConstraintCollection();
            MainMaterialConstraints = new MainMaterialConstraintCollection();
            NutrientConstraints = new NutrientConstraintCollection();
            ConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection();
            ExternalMaterialConstraints = new ExternalMaterialConstraintCollection();
            ExternalMaterialValues = new ExternalMaterialValueCollection();
            InternalMaterialConstraints = new InternalMaterialConstraintCollection();
            IngredientOverlays = new EntityIngredientOverlaysCollection();
            ParameterValues = new ParameterValueCollection();
            ReferenceValuesOnTop = new FormulaReferenceValuesOnTop();
            // SensitivityData is created here too, although its property is excluded from the
            // reference map. ConsolidatedComposition and FormulaDimensionReadTableEntityData are
            // not created and stay null.
            SensitivityData = new SensitivityData();
            AnalysisRemark = new AnalysisRemarkValueCollection();
            CompositionRemark = new CompositionRemarkValueCollection();
            #endregion
        }

        #endregion

        #endregion

        #region Properties

        #region Abstract Properties

        /// <summary>
        /// Gets or sets the formula id.
        /// </summary>
        public abstract int FormulaId { get; set; }

        /// <summary>
        /// Gets the formula.
        /// </summary>
        [JsonIgnore]
        public abstract IListFormula Formula { get; }

        #endregion

        #region Field based Properties

        #region DimensionId

        /// <summary>
        /// Gets or sets the dimension id.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        [DomainKeyField(1)]
        [RequiredField]
        [AlwaysAvailableField]
        [FieldToken("Field_Dimension")]
        public int DimensionId
        {
            // Marked as a required domain key field (DomainKeyField(1)); the Dimension property
            // below is derived from it.
            get
            {
                return dimensionId;
            }
            set
            {
                // Plain integer comparison, so assigning the same id again raises no notification.
                if (dimensionId == value)
                    return;
                dimensionId = value;
                // Dimension is computed from DimensionId, so listeners are told about it as well.
                // Without this, anything bound to Dimension would keep showing the previous list
                // object after the id changes.
                NotifyOfPropertyChange("Dimension");
                NotifyOfPropertyChange("DimensionId");
            }
        }

        #endregion Dimension

        #region Dimension

        /// <summary>
        /// Gets the dimension.
        /// </summary>
        [JsonIgnore]
        public ListDimension Dimension
        {
            get
            {
                // Resolves the list object from the current id on every read instead of caching
                // it, so the result always matches DimensionId.
                return GetListObject<ListDimension>(DimensionId, true);
            }
        }

        #endregion

        #region Analysis

        /// <summary>
        /// Gets or sets the analysis (blobvalues).
        /// </summary>
        [DatabaseField]
        [RefMapId(7)]
        public AnalysisValueCollection Analysis
        {
            get
            {
                return analysis;
            }
            set
            {
                // The two-argument Equals returns true for the same reference or when both sides
                // are null, and otherwise uses the stored collection's own Equals. In those cases
                // the setter neither stores nor notifies. The same check guards every
                // reference-typed setter below.
                if (Equals(analysis, value))
                    return;
                analysis = value;
                NotifyOfPropertyChange("Analysis");
            }
        }

        #endregion

        #region Composition

        /// <summary>
        /// Gets or sets the composition (blobvalues).
        /// </summary>
        [DatabaseField]
        [RefMapId(8)]
        public CompositionValueCollection Composition
        {
            get
            {
                return composition;
            }
            set
            {
                if (Equals(composition, value))
                    return;
                // Replacing the collection raises one notification for the property itself;
                // changes made inside the collection object do not pass through this setter.
                composition = value;
                NotifyOfPropertyChange("Composition");
            }
        }

        #endregion

        #region MaterialConstraints

        /// <summary>
        /// Gets or sets the material constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(9)]
        public MaterialConstraintCollection MaterialConstraints
        {
            get
            {
                return materialConstraints;
            }
            set
            {
                if (Equals(materialConstraints, value))
                    return;
                materialConstraints = value;
                NotifyOfPropertyChange("MaterialConstraints");
            }
        }

        #endregion

        #region MainMaterialConstraints

        /// <summary>
        /// Gets or sets the main material constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(10)]
        public MainMaterialConstraintCollection MainMaterialConstraints
        {
            get
            {
                return mainMaterialConstraints;
            }
            set
            {
                if (Equals(mainMaterialConstraints, value))
                    return;
                mainMaterialConstraints = value;
                NotifyOfPropertyChange("MainMaterialConstraints");
            }
        }

        #endregion

        #region NutrientConstraints

        /// <summary>
        /// Gets or sets the nutrient constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(11)]
        public NutrientConstraintCollection NutrientConstraints
        {
            get
            {
                return nutrientConstraints;
            }
            set
            {
                if (Equals(nutrientConstraints, value))
                    return;
                nutrientConstraints = value;
                NotifyOfPropertyChange("NutrientConstraints");
            }
        }

        #endregion

        #region ConsolidatedMaterialConstraints

        /// <summary>
        /// Gets or sets the consolidated material constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(12)]
        public ConsolidatedMaterialConstraintCollection ConsolidatedMaterialConstraints
        {
            get
            {
                return consolidatedMaterialConstraints;
            }
            set
            {
                if (Equals(consolidatedMaterialConstraints, value))
                    return;
                consolidatedMaterialConstraints = value;
                NotifyOfPropertyChange("ConsolidatedMaterialConstraints");
            }
        }

        #endregion

        #region ExternalMaterialConstraints

        /// <summary>
        /// Gets or sets the external material constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(13)]
        public ExternalMaterialConstraintCollection ExternalMaterialConstraints
        {
            get
            {
                return externalMaterialConstraints;
            }
            set
            {
                if (Equals(externalMaterialConstraints, value))
                    return;
                externalMaterialConstraints = value;
                NotifyOfPropertyChange("ExternalMaterialConstraints");
            }
        }

        #endregion

        #region ExternalMaterialValues

        /// <summary>
        /// Gets or sets the external material values (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(236)]
        public ExternalMaterialValueCollection ExternalMaterialValues
        {
            get
            {
                return externalMaterialValues;
            }
            set
            {
                if (Equals(externalMaterialValues, value))
                    return;
                externalMaterialValues = value;
                NotifyOfPropertyChange("ExternalMaterialValues");
            }
        }

        #endregion

        #region InternalMaterialConstraints

        /// <summary>
        /// Gets or sets the internal material constraints (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(14)]
        public InternalMaterialConstraintCollection InternalMaterialConstraints
        {
            get
            {
                return internalMaterialConstraints;
            }
            set
            {
                if (Equals(internalMaterialConstraints, value))
                    return;
                internalMaterialConstraints = value;
                NotifyOfPropertyChange("InternalMaterialConstraints");
            }
        }

        #endregion

        #region IngredientOverlays

        /// <summary>
        /// Gets or sets the ingredient overlays (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(15)]
        public EntityIngredientOverlaysCollection IngredientOverlays
        {
            get
            {
                return ingredientOverlays;
            }
            set
            {
                if (Equals(ingredientOverlays, value))
                    return;
                ingredientOverlays = value;
                NotifyOfPropertyChange("IngredientOverlays");
            }
        }

        #endregion

        #region ParameterValues

        /// <summary>
        /// Gets or sets the parameter values (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(16)]
        public ParameterValueCollection ParameterValues
        {
            get
            {
                return parameterValues;
            }
            set
            {
                if (Equals(parameterValues, value))
                    return;
                parameterValues = value;
                NotifyOfPropertyChange("ParameterValues");
            }
        }

        #endregion

        #region ReferenceValuesOnTop

        /// <summary>
        /// Gets or sets the reference values on top formula (blobvalue).
        /// </summary>
        [DatabaseField]
        [RefMapId(17)]
        public FormulaReferenceValuesOnTop ReferenceValuesOnTop
        {
            get
            {
                return referenceValuesOnTop;
            }
            set
            {
                if (Equals(referenceValuesOnTop, value))
                    return;
                referenceValuesOnTop = value;
                NotifyOfPropertyChange("ReferenceValuesOnTop");
            }
        }

        #endregion

        #region FormulaDimensionReadTableEntityData

        /// <summary>
        /// Gets or sets the formula dimension read table entity data.
        /// </summary>
        [JsonIgnore]
        public FormulaDimensionReadTableEntityData
            FormulaDimensionReadTableEntityData
        {
            // The getter has no side effects; it returns whatever was assigned last, or null if
            // nothing was.
            get { return formulaDimensionReadTableEntityData; }
            set
            {
                if (Equals(formulaDimensionReadTableEntityData, value))
                    return;
                formulaDimensionReadTableEntityData = value;
                NotifyOfPropertyChange("FormulaDimensionReadTableEntityData");
            }
        }

        #endregion

        #region ConsolidatedComposition

        /// <summary>
        /// Gets or sets the consolidated composition of the main material. (blobvalue)
        /// </summary>
        [DatabaseField]
        [RefMapIgnore]
        public ConsolidatedComposition ConsolidatedComposition
        {
            // Carries DatabaseField but is excluded from the reference map by RefMapIgnore, and
            // initialization does not create it.
            get
            {
                return consolidatedComposition;
            }
            set
            {
                if (Equals(consolidatedComposition, value))
                    return;
                consolidatedComposition = value;
                NotifyOfPropertyChange("ConsolidatedComposition");
            }
        }

        #endregion

        #region AnalysisRemark

        /// <summary>
        /// Gets or sets the analysis remark values.
        /// </summary>
        [DatabaseField]
        [RefMapId(194)]
        public AnalysisRemarkValueCollection AnalysisRemark
        {
            // The analysis and composition remarks are collections separate from the values in
            // Analysis and Composition, and initialization creates each one empty.
            get { return analysisRemark; }
            set
            {
                if (Equals(analysisRemark, value))
                    return;
                analysisRemark = value;
                NotifyOfPropertyChange("AnalysisRemark");
            }
        }

        #endregion

        #region CompositionRemark

        /// <summary>
        /// Gets or sets the Composition remark values.
        /// </summary>
        [DatabaseField]
        [RefMapId(196)]
        public CompositionRemarkValueCollection CompositionRemark
        {
            get { return compositionRemark; }
            set
            {
                if (Equals(compositionRemark, value))
                    return;
                
                compositionRemark = value;
                NotifyOfPropertyChange("CompositionRemark");
            }
        }

        #endregion

        #region FloaterId

        /// <summary>
        /// Gets or sets the floater id.
        /// </summary>
        [DatabaseField]
        [ProtectedField]
        public int? FloaterId
        {
            get { return floaterId; }
            set
            {
                // Nullable comparison: null against null counts as equal and raises nothing.
                // Switching between null and a number, or between two numbers such as 3 and 5,
                // stores the value and notifies.
                if (floaterId == value)
                    return;
                floaterId = value;
                NotifyOfPropertyChange("FloaterId");
            }
        }

        #endregion

        #region FloaterTypeName

        /// <summary>
        /// Gets or sets the floater type name.
        /// </summary>
        /// <remarks>
        /// This name refers to the based on domain defintion of the material
        /// </remarks>
        
        [DatabaseField]
        public string FloaterTypeName
        {
            get { return floaterTypeName; }
            set
            {
                // Ordinal comparison is case-sensitive, so changing "Premix" to "premix" counts as
                // a change and notifies; two null values count as equal.
                if (string.Equals(floaterTypeName, value, StringComparison.Ordinal))
                    return;
                floaterTypeName = value;
                // LoadingSheetFloaterType and LoadingSheetFloater are both computed from this
                // name, so their notifications are raised along with the name's own. This keeps
                // bound views in step with the new type.
                NotifyOfPropertyChange("LoadingSheetFloaterType");
                NotifyOfPropertyChange("LoadingSheetFloater");
                NotifyOfPropertyChange("FloaterTypeName");
            }
        }

        #endregion

        #region FloaterIsConcentrate

        /// <summary>
        /// Gets or sets a value indicating whether [floater type name] [is concentrate].
        /// </summary>
        [DatabaseField]
        public bool FloaterIsConcentrate
        {
            get { return floaterIsConcentrate; }
            set
            {
                // Plain boolean comparison; only a real change from false to true, or back, raises
                // a notification.
                if (floaterIsConcentrate == value)
                    return;
                floaterIsConcentrate = value;
                NotifyOfPropertyChange("FloaterIsConcentrate");
            }
        }
        #endregion

        #region LoadingSheetFloaterType
        /// <summary>
        /// Gets the norrorel domain type of the floater.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType LoadingSheetFloaterType
        {
            // Looks up the domain type by the stored name on each read, so it follows
            // FloaterTypeName with no cached copy.
            get { return NorrorelDomainType.GetByName(FloaterTypeName); }
        }
        #endregion

        #region LoadingSheetFloater

        /// <summary>
        /// Gets the loading sheet floater.
        /// </summary>
        /// <remarks>
        /// In this method, a specific norrorel domain type is searched. If possible, the object is returned.
        /// </remarks>
        [JsonIgnore]
        public IMaterial LoadingSheetFloater
        {
            get
            {
                // Combines the type derived from FloaterTypeName with FloaterId to fetch the list
                // object. The as cast yields null when the fetched object is null or does not
                // implement IMaterial, so callers get either a material or null.
                var dobj = GetListObject(LoadingSheetFloaterType, FloaterId) as IMaterial;
                return dobj;
            }
        }

        #endregion

        #region SkipAnalysisReadTableEntitySave

        /// <summary>
        /// Gets or sets a value indicating whether [skip analysis read table entity save].
        /// </summary>
        public bool SkipAnalysisReadTableEntitySave
        {
            get { return skipAnalysisReadTableEntitySave; }
            set
            {
                // Runtime-only state. Nothing in this class reads the flag; it is kept for the
                // code that performs the save.
                if (skipAnalysisReadTableEntitySave == value)
                    return;
                skipAnalysisReadTableEntitySave = value;
                NotifyOfPropertyChange("SkipAnalysisReadTableEntitySave");
            }
        }

        #endregion

        #region SkipAllReadTableEntitiesSave

        /// <summary>
        /// Gets or sets a value indicating whether [skip save all read table entities].
        /// </summary>
        public bool SkipAllReadTableEntitiesSave
        {
            get
            {
                return skipAllReadTableEntitiesSave;
            }
            set
            {
                // Follows the same pattern as the analysis flag. The two flags are independent,
                // and this class does not make one imply the other.
                if (skipAllReadTableEntitiesSave == value)
                    return;
                skipAllReadTableEntitiesSave = value;
                NotifyOfPropertyChange("SkipAllReadTableEntitiesSave");
            }
        }

        #endregion

        #region SensitivityData

        /// <summary>
        /// Gets or sets the sensitivity data.
        /// </summary>
        [DatabaseField, FieldToken("Field_SensitivityData"), RefMapIgnore, RowModelIgnore]
        public SensitivityData SensitivityData
        {
            get { return sensitivityData; }
            set
            {
                // InitializeFormulaDimension creates this as an empty instance. It carries
                // DatabaseField but is marked to be ignored by the reference map and the row
                // model.
                if (Equals(sensitivityData, value))
                    return;
                sensitivityData = value;
                NotifyOfPropertyChange("SensitivityData");
            }
        }

        #endregion

        #region SwingUseConstraints
/// <summary>
/// Gets or sets a value indicating whether to use constraints or not when making calculation examples during swings..
/// </summary>
public virtual bool SwingUseConstraints
{
    // Virtual, so a derived type may override it; an override that does not call this setter also
    // skips the change notification raised here.
    get { return swingUseConstraints; }
    set
    {
        if (swingUseConstraints == value)
            return;
        swingUseConstraints = value;
        NotifyOfPropertyChange("SwingUseConstraints");
    }
}
#endregion

        #endregion

        #endregion

        #region Methods

        #region Public Methods

        #region Method Clone

        /// <summary>
        /// Creates new root entity
        /// </summary>
        public virtual FormulaDimension CloneWithoutRelatedData()
        {
            // Delegates to the generic CloneWithoutRelatedData with FormulaDimension as the type
            // argument and returns its result. Because the method is virtual, derived types can
            // override it to return their own type.
            return this.CloneWithoutRelatedData<FormulaDimension>();
        }

        #endregion

        #endregion

        #endregion
    }
}
