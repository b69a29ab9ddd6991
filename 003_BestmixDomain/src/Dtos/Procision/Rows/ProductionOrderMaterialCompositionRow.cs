/*
 * Holds one material of a production order's composition tree as a bindable, JSON-serializable
 * row. It carries the material's identity, its place in the tree, its constraint limits, its
 * composition amounts, its lot allocation and its row colors. The constructor fills identity from
 * an IMaterial and position from a tree node. SetMaterialConstraint, SetProductCompositionValues
 * and SetNumberOfBatches each return the row, so callers can chain them to add the remaining data.
 * Every setter returns early when the value is unchanged; otherwise it raises a change
 * notification for itself and for each derived property that reads it. Most derived properties are
 * JsonIgnore and are rebuilt from stored names, so JSON carries only names and raw values.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Procision.Rows
{
    /// <summary>
    /// String-valued setters compare with OrdinalIgnoreCase, so assigning a value that differs only
    /// in case is ignored. For example, setting Code from "abc" to "ABC" leaves "abc" stored and
    /// raises no notification.
    /// </summary>
    public sealed class ProductionOrderMaterialCompositionRow:OverwritableObjectWithListObjects, IHasVisualMinMaxBatchQuantity, IHierarchical, INorrorelErrorInfo, IDataErrorInfo, IHasDisplaySequence, IHasCustomRowColor
    {
        private int? productionOrderId;
        private int parentProductionOrderId;
        private int parentProductId;
        private int parentNodeId;
        private bool isReadonly;
        private bool isAddedMaterial;
        private int numberOfBatches;
        private int id;
        private string materialTypeName;
        private string code;
        private string description;
        private string extendedDescription;
        private string site;
        private int? version;
        private bool isIngredient;
        private bool isProduct;
        private string priceBaseName;
        /// <summary>
        /// Set to int.MinValue by SetMaterial when the row is not a product, so that value means no
        /// product master.
        /// </summary>
        private int productMasterId;
        private int hierarchicalId;
        private int? parentId;
        private int siblingPosition;
        private string constraintTypeName;
        private string constraintTypeText;
        private bool use;
        private double? visualMinimum;
        private double? visualMaximum;
        private double? visualMinimumQuantity;
        private double? visualMaximumQuantity;
        private double? visualMinimumBatch;
        private double? visualMaximumBatch;
        private double? visualLowerLimit;
        private double? visualUpperLimit;
        private double? visualProductionMinimum;
        private double? visualCapacity;
        private bool productionMinimumFromProductionParameters;
        private bool capacityFromProductionParameters;
        private double? visualStepValue;
        private bool stepValueFromProductionParameters;
        /// <summary>
        /// Can stay null; the EnzymeTypeName getter then reports "Unknown" instead of null.
        /// </summary>
        private string enzymeTypeName;
        private double? productVisualAmountAbsolute;
        private double? productVisualAmountPercentage;
        private double? productVisualAmountOnType;
        private double? productionOrderVisualAmountPercentageOnLevel;
        private double? productionOrderVisualAmountOnType;
        private double? previousProductionOrderVisualAmountPercentage;
        private string amountBaseName;
        private bool alwaysShow;
        private int numberOfLots;
        private int allocatedLots;
        private double? allocatedQuantity;
        private double availableQuantity;
        private string error;
        /// <summary>
        /// Not serialized, because DisplaySequence is JsonIgnore; a deserialized row starts with
        /// null here.
        /// </summary>
        private double? displaySequence;
        /// <summary>
        /// Colors are kept as names; RowColor and AlternateRowColor resolve these names to color
        /// objects on each read.
        /// </summary>
        private string rowColorName;
        private string alternateRowColorName;

        /// <summary>
        /// Used by Json.NET, which then assigns each serialized property through its setter. None
        /// of the constructor's derivations run again, so the added-material colors come back from
        /// the stored color names.
        /// </summary>
        [JsonConstructor] public ProductionOrderMaterialCompositionRow() { }

        /// <summary>
        /// Builds a row from a material and its tree node. Id and MaterialTypeName are set first
        /// because SetMaterial decides IsIngredient and IsProduct by comparing MaterialTypeName. An
        /// approved production order makes the row read-only.
        /// </summary>
        public ProductionOrderMaterialCompositionRow(IMaterial material, NorrorelTreeNode treeNode, int? productionOrderId, int parentProductionOrderId, int parentProductId, bool isApprovedPO, bool isAddedIngredient) {
            Id = material.Id;
            MaterialTypeName = material.MaterialTypeName;
            SetMaterial(material);
            SetHierarchical(treeNode);
            ProductionOrderId = productionOrderId;
            ParentProductionOrderId = parentProductionOrderId;
            ParentProductId = parentProductId;
            // Receives the same tree-node parent value that SetHierarchical also writes into
            // ParentId.
            ParentNodeId = treeNode.ParentNodeId;
            IsReadonly = isApprovedPO;
            IsAddedMaterial = isAddedIngredient;
            // Only added ingredients get the distinct colors; other rows keep null color names, so
            // their color properties resolve from null.
            if (IsAddedMaterial) {
                RowColor = BestmixColor.DratavikAddedIngredient;
                AlternateRowColor = BestmixColor.DratavikAddedIngredientAlternate;
            }
        }
        public int? ProductionOrderId
        {
            get { return productionOrderId; }
            set {
                if(productionOrderId==value)
                    return;
    
                productionOrderId = value;
            	this.NotifyOfPropertyChange("ProductionOrderId");
            }
        }

        public int ParentProductionOrderId
        {
            get { return parentProductionOrderId; }
            set {
                if(parentProductionOrderId==value)
                    return;
    
                parentProductionOrderId = value;
            	this.NotifyOfPropertyChange("ParentProductionOrderId");
            }
        }

        public int ParentProductId
        {
            get { return parentProductId; }
            set {
                if(parentProductId==value)
                    return;
    
                parentProductId = value;
            	this.NotifyOfPropertyChange("ParentProductId");
            }
        }

        public int ParentNodeId
        {
            get { return parentNodeId; }
            set {
                if(parentNodeId==value)
                    return;
    
                parentNodeId = value;
            	this.NotifyOfPropertyChange("ParentNodeId");
            }
        }

        /// <summary>
        /// A change also notifies IsReadOnlyQuantity, because that property is computed from this
        /// flag.
        /// </summary>
        public bool IsReadonly
        {
            get { return isReadonly; }
            set {
                if(isReadonly==value)
                    return;
    
                isReadonly = value;
            	this.NotifyOfPropertyChange("IsReadOnlyQuantity");
            	this.NotifyOfPropertyChange("IsReadonly");
            }
        }

        public bool IsAddedMaterial
        {
            get { return isAddedMaterial; }
            set {
                if(isAddedMaterial==value)
                    return;
    
                isAddedMaterial = value;
            	this.NotifyOfPropertyChange("IsAddedMaterial");
            }
        }
        
        
        /// <summary>
        /// A change also notifies QuantityPerBatch, which divides by this count.
        /// </summary>
        public int NumberOfBatches
        {
            get { return numberOfBatches; }
            set {
                if(numberOfBatches==value)
                    return;
    
                numberOfBatches = value;
            	this.NotifyOfPropertyChange("QuantityPerBatch");
            	this.NotifyOfPropertyChange("NumberOfBatches");
            }
        }

        /// <summary>
        /// Fluent form of the NumberOfBatches setter, for chaining after the other Set methods.
        /// </summary>
        public ProductionOrderMaterialCompositionRow SetNumberOfBatches(int numberOfBatches) {
            NumberOfBatches = numberOfBatches;
            return this;
        }
        
        /// <summary>
        /// First part of the domain key; a change also notifies MaterialTypedId and DomainKey,
        /// which are both built from it.
        /// </summary>
        [DomainKeyField(1)]
        [ProtectedField]
        public int Id
        {
            get { return id; }
            set {
                if(id==value)
                    return;
    
                id = value;
            	this.NotifyOfPropertyChange("MaterialTypedId");
            	this.NotifyOfPropertyChange("DomainKey");
            	this.NotifyOfPropertyChange("Id");
            }
        }

        /// <summary>
        /// Second part of the domain key. It also drives MaterialType, Image, IsIngredient and
        /// IsProduct, so a change notifies the derived properties that read it.
        /// </summary>
        [RequiredField]
        [DomainKeyField(2)]
        [ProtectedField]
        public string MaterialTypeName
        {
            get { return materialTypeName; }
            set {
                // The case-insensitive check here differs from SetMaterial, which compares the
                // type name with case-sensitive ==.
                if(string.Equals(materialTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                materialTypeName = value;
            	this.NotifyOfPropertyChange("MaterialType");
            	this.NotifyOfPropertyChange("Image");
            	this.NotifyOfPropertyChange("MaterialTypedId");
            	this.NotifyOfPropertyChange("DomainKey");
            	this.NotifyOfPropertyChange("MaterialTypeName");
            }
        }

        /// <summary>
        /// Resolved from the stored name on each read and never serialized.
        /// </summary>
        [JsonIgnore] public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);
        [JsonIgnore] public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);
        /// <summary>
        /// The key is produced by the base class's CreateDomainKey from Id and MaterialTypeName. It
        /// changes whenever either part changes.
        /// </summary>
        [JsonIgnore] public string DomainKey => CreateDomainKey(Id, MaterialTypeName, false);

        /// <summary>
        /// Copies display data from the material and classifies the row. MaterialTypeName must
        /// already be set, because it decides IsIngredient and IsProduct.
        /// </summary>
        private void SetMaterial(IMaterial material) {
            Code = material.Code;
            Description = material.DescriptionText;
            ExtendedDescription = material.ExtendedDescriptionText;
            // Site is null when the material does not implement IHasSite or has no site. Version
            // is null when the material does not implement IHasVersion.
            Site = (material as IHasSite)?.Site?.DescriptionOrNoDescription;
            Version = (material as IHasVersion)?.Version;
            // Exact, case-sensitive comparison with the domain type names, so at most one of
            // IsIngredient and IsProduct becomes true.
            IsIngredient = MaterialTypeName == BestmixDomainType.Ingredient.Name;
            IsProduct = MaterialTypeName == BestmixDomainType.Product.Name;
            // The casts assume the type name matches the object. A material whose type name says
            // Ingredient but that is not an Ingredient throws InvalidCastException. For
            // non-ingredients the price base is null, and for non-products the master id is
            // int.MinValue.
            PriceBaseName = IsIngredient ? ((Ingredient) material).PriceBaseName : null;
            ProductMasterId = IsProduct ? ((Product) material).ProductMasterId : int.MinValue;
        }
        public string Code
        {
            get { return code; }
            set {
                if(string.Equals(code, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                code = value;
            	this.NotifyOfPropertyChange("Code");
            }
        }

        public string Description
        {
            get { return description; }
            set {
                if(string.Equals(description, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                description = value;
            	this.NotifyOfPropertyChange("Description");
            }
        }

        public string ExtendedDescription
        {
            get { return extendedDescription; }
            set {
                if(string.Equals(extendedDescription, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                extendedDescription = value;
            	this.NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        public string Site
        {
            get { return site; }
            set {
                if(string.Equals(site, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                site = value;
            	this.NotifyOfPropertyChange("Site");
            }
        }

        public int? Version
        {
            get { return version; }
            set {
                if(version==value)
                    return;
    
                version = value;
            	this.NotifyOfPropertyChange("Version");
            }
        }

        public bool IsIngredient
        {
            get { return isIngredient; }
            set {
                if(isIngredient==value)
                    return;
    
                isIngredient = value;
            	this.NotifyOfPropertyChange("IsIngredient");
            }
        }

        public bool IsProduct
        {
            get { return isProduct; }
            set {
                if(isProduct==value)
                    return;
    
                isProduct = value;
            	this.NotifyOfPropertyChange("IsProduct");
            }
        }

        public string PriceBaseName
        {
            get { return priceBaseName; }
            set {
                if(string.Equals(priceBaseName, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                priceBaseName = value;
            	this.NotifyOfPropertyChange("PriceBaseName");
            }
        }

        public int ProductMasterId
        {
            get { return productMasterId; }
            set {
                if(productMasterId==value)
                    return;
    
                productMasterId = value;
            	this.NotifyOfPropertyChange("ProductMasterId");
            }
        }

        /// <summary>
        /// Enzyme rows show the enzyme image whatever their material type. All other rows use their
        /// material type's image, so both MaterialTypeName and EnzymeTypeName notify Image.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => IsEnzyme ? BestmixImage.Enzyme : MaterialType.Image;

        /// <summary>
        /// Takes the node id, parent id and sibling position from the tree node, which lets the row
        /// take part in IHierarchical trees.
        /// </summary>
        private void SetHierarchical(NorrorelTreeNode treeNode) {
            HierarchicalId = treeNode.NodeId;
            ParentId = treeNode.ParentNodeId;
            SiblingPosition = treeNode.SiblingPosition;
        }
        public int HierarchicalId
        {
            get { return hierarchicalId; }
            set {
                if(hierarchicalId==value)
                    return;
    
                hierarchicalId = value;
            	this.NotifyOfPropertyChange("HierarchicalId");
            }
        }

        public int? ParentId
        {
            get { return parentId; }
            set {
                if(parentId==value)
                    return;
    
                parentId = value;
            	this.NotifyOfPropertyChange("ParentId");
            }
        }

        public int SiblingPosition
        {
            get { return siblingPosition; }
            set {
                if(siblingPosition==value)
                    return;
    
                siblingPosition = value;
            	this.NotifyOfPropertyChange("SiblingPosition");
            }
        }

        /// <summary>
        /// Fills the constraint columns. Every argument except lotMaterialConstraintHelper may be
        /// null, and each field then falls back to a default: constraint type Amount, Use false,
        /// null limits, false for the three production-parameter flags and enzyme type None. The
        /// helper must not be null, because its instance methods are called.
        /// </summary>
        public ProductionOrderMaterialCompositionRow SetMaterialConstraint(MaterialConstraint materialConstraint, ExternalConstraint externalConstraint, double? visualProductionMinimum, double? visualCapacity, double? visualStepValue, MaterialInfo materialInfo, Helpers.ProductionOrderMaterialConstraintHelper lotMaterialConstraintHelper) {
            // Set before the translation below, because the translated text is looked up from this
            // name.
            ConstraintTypeName = materialConstraint?.ConstraintTypeName ?? BestmixFormulaMaterialConstraintType.Amount.Name;
            // The external constraint's description is passed along with the type name, so the
            // displayed text can depend on both.
            var translatedToken = Helpers.ProductionOrderMaterialConstraintHelper.GetTranslatedConstraintType(ConstraintTypeName, externalConstraint?.DescriptionOrNoDescription);
            ConstraintTypeText = translatedToken.TokenTranslatedValue;
            Use = materialConstraint?.Use ?? false;
            // Minimum and maximum are set through the helper with this row passed in, not assigned
            // directly like the limits below.
            lotMaterialConstraintHelper.SetVisualMinimum(materialConstraint?.VisualMinimum, this);
            lotMaterialConstraintHelper.SetVisualMaximum(materialConstraint?.VisualMaximum, this);
            
            VisualLowerLimit = materialConstraint?.VisualLowerLimit;
            VisualUpperLimit = materialConstraint?.VisualUpperLimit;
            VisualProductionMinimum = visualProductionMinimum;
            VisualCapacity = visualCapacity;
            // Each flag records whether the matching value came from production parameters. A
            // missing materialInfo gives false for all three.
            ProductionMinimumFromProductionParameters = materialInfo?.ProductionMinimumFromProductionParameters ?? default;
            CapacityFromProductionParameters = materialInfo?.CapacityFromProductionParameters ?? default;
            VisualStepValue = visualStepValue;
            StepValueFromProductionParameters = materialInfo?.StepValueFromProductionParameters ?? default;
            EnzymeTypeName = materialConstraint?.EnzymeTypeName ?? EnzymeType.None.Name;
            
            return this;
        }

        /// <summary>
        /// Copies Use and the eleven visual limit and quantity values from another row, which must
        /// not be null. The constraint type, enzyme type and production-parameter flags are left
        /// unchanged. Each assignment notifies only when its value differs.
        /// </summary>
        public void UpdateConstraintValues(ProductionOrderMaterialCompositionRow row) {
            Use = row.Use;
            VisualMinimum = row.VisualMinimum;
            VisualMinimumQuantity = row.VisualMinimumQuantity;
            VisualMinimumBatch = row.VisualMinimumBatch;
            VisualMaximum = row.VisualMaximum;
            VisualMaximumQuantity = row.VisualMaximumQuantity;
            VisualMaximumBatch = row.VisualMaximumBatch;
            VisualLowerLimit = row.VisualLowerLimit;
            VisualUpperLimit = row.VisualUpperLimit;
            VisualProductionMinimum = row.VisualProductionMinimum;
            VisualCapacity = row.VisualCapacity;
            VisualStepValue = row.VisualStepValue;
        }

        public string ConstraintTypeName
        {
            get { return constraintTypeName; }
            set {
                if(string.Equals(constraintTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                constraintTypeName = value;
            	// A change also notifies IsReadOnlyQuantity, because the AmountExternalSum type
            	// makes the quantity read-only.
            	this.NotifyOfPropertyChange("ConstraintType");
            	this.NotifyOfPropertyChange("IsReadOnlyQuantity");
            	this.NotifyOfPropertyChange("ConstraintTypeName");
            }
        }

        [JsonIgnore]
        public BestmixFormulaMaterialConstraintType ConstraintType =>
            BestmixFormulaMaterialConstraintType.GetByName(ConstraintTypeName);

        public string ConstraintTypeText
        {
            get { return constraintTypeText; }
            set {
                if(string.Equals(constraintTypeText, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                constraintTypeText = value;
            	this.NotifyOfPropertyChange("ConstraintTypeText");
            }
        }
        
        /// <summary>
        /// True when the row is read-only or its constraint type is AmountExternalSum. The name
        /// comparison uses case-sensitive ==. It has no JsonIgnore, so Json.NET writes it out; it
        /// has no setter, so it is never read back.
        /// </summary>
        public bool IsReadOnlyQuantity => IsReadonly || ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name;
        
        public bool Use
        {
            get { return use; }
            set {
                if(use==value)
                    return;
    
                use = value;
            	this.NotifyOfPropertyChange("Use");
            }
        }

        public double? VisualMinimum
        {
            get => visualMinimum;
            set {
                // Lifted == treats null as equal to null, but a NaN never equals itself, so each
                // NaN assignment is stored and notified again.
                if(visualMinimum == value)
                    return;
    
                visualMinimum = value;
            	this.NotifyOfPropertyChange("VisualMinimum");
            }
        }
        
        public double? VisualMaximum
        {
            get => visualMaximum;
            set {
                if(visualMaximum == value)
                    return;
    
                visualMaximum = value;
            	this.NotifyOfPropertyChange("VisualMaximum");
            }
        }
        
        public double? VisualMinimumQuantity
        {
            get => visualMinimumQuantity;
            set {
                // Nullable.Equals treats null as equal to null and, through double.Equals, also
                // treats a NaN as equal to NaN. Repeated NaN assignments are therefore ignored
                // here, unlike in VisualMinimum and VisualMaximum.
                if(Nullable.Equals<double>(visualMinimumQuantity, value))
                    return;
    
                visualMinimumQuantity = value;
            	this.NotifyOfPropertyChange("VisualMinimumQuantity");
            }
        }
        
        public double? VisualMaximumQuantity
        {
            get => visualMaximumQuantity;
            set {
                if(Nullable.Equals<double>(visualMaximumQuantity, value))
                    return;
    
                visualMaximumQuantity = value;
            	this.NotifyOfPropertyChange("VisualMaximumQuantity");
            }
        }
        
        public double? VisualMinimumBatch
        {
            get => visualMinimumBatch;
            set {
                if(Nullable.Equals<double>(visualMinimumBatch,value))
                    return;
    
                visualMinimumBatch = value;
            	this.NotifyOfPropertyChange("VisualMinimumBatch");
            }
        }
        
        public double? VisualMaximumBatch
        {
            get => visualMaximumBatch;
            set {
                if(Nullable.Equals<double>(visualMaximumBatch, value))
                    return;
    
                visualMaximumBatch = value;
            	this.NotifyOfPropertyChange("VisualMaximumBatch");
            }
        }

        public double? VisualLowerLimit
        {
            get { return visualLowerLimit; }
            set {
                if(Nullable.Equals<double>(visualLowerLimit, value))
                    return;
    
                visualLowerLimit = value;
            	this.NotifyOfPropertyChange("VisualLowerLimit");
            }
        }

        public double? VisualUpperLimit
        {
            get { return visualUpperLimit; }
            set {
                if(Nullable.Equals<double>(visualUpperLimit, value))
                    return;
    
                visualUpperLimit = value;
            	this.NotifyOfPropertyChange("VisualUpperLimit");
            }
        }

        public double? VisualProductionMinimum
        {
            get { return visualProductionMinimum; }
            set {
                if(Nullable.Equals<double>(visualProductionMinimum, value))
                    return;
    
                visualProductionMinimum = value;
            	this.NotifyOfPropertyChange("VisualProductionMinimum");
            }
        }

        public double? VisualCapacity
        {
            get { return visualCapacity; }
            set {
                if(Nullable.Equals<double>(visualCapacity, value))
                    return;
    
                visualCapacity = value;
            	this.NotifyOfPropertyChange("VisualCapacity");
            }
        }

        public bool ProductionMinimumFromProductionParameters
        {
            get { return productionMinimumFromProductionParameters; }
            set {
                if(productionMinimumFromProductionParameters==value)
                    return;
    
                productionMinimumFromProductionParameters = value;
            	this.NotifyOfPropertyChange("ProductionMinimumFromProductionParameters");
            }
        }

        public bool CapacityFromProductionParameters
        {
            get { return capacityFromProductionParameters; }
            set {
                if(capacityFromProductionParameters==value)
                    return;
    
                capacityFromProductionParameters = value;
            	this.NotifyOfPropertyChange("CapacityFromProductionParameters");
            }
        }

        public double? VisualStepValue
        {
            get { return visualStepValue; }
            set {
                if(Nullable.Equals<double>(visualStepValue, value))
                    return;
    
                visualStepValue = value;
            	this.NotifyOfPropertyChange("VisualStepValue");
            }
        }

        public bool StepValueFromProductionParameters
        {
            get { return stepValueFromProductionParameters; }
            set {
                if(stepValueFromProductionParameters==value)
                    return;
    
                stepValueFromProductionParameters = value;
            	this.NotifyOfPropertyChange("StepValueFromProductionParameters");
            }
        }

        public string EnzymeTypeName
        {
            // Reports "Unknown" while no enzyme type has been set. The setter still compares
            // against the raw field, so assigning "Unknown" to an unset row stores it and
            // notifies.
            get => enzymeTypeName ?? "Unknown";
            set {
                if(string.Equals(enzymeTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                // A change notifies EnzymeType, IsEnzyme and Image, because all three are derived
                // from this name.
                enzymeTypeName = value;
            	this.NotifyOfPropertyChange("EnzymeType");
            	this.NotifyOfPropertyChange("IsEnzyme");
            	this.NotifyOfPropertyChange("Image");
            	this.NotifyOfPropertyChange("EnzymeTypeName");
            }
        }

        [JsonIgnore] public EnzymeType EnzymeType => EnzymeType.GetByName(EnzymeTypeName);
        
        /// <summary>
        /// Decides whether the enzyme image replaces the material type image in Image.
        /// </summary>
        [JsonIgnore] public bool IsEnzyme => Bestmix.Domain.NorrorelEnums.EnzymeType.IsEnzyme(EnzymeType);
        
        /// <summary>
        /// Stores the product's three amount values, then the amount base, always-show flag and
        /// display sequence. When productCompositionValue is null, these default to Percentage,
        /// false and null.
        /// </summary>
        public ProductionOrderMaterialCompositionRow SetProductCompositionValues(double? productVisualAmountAbsolute, double? productVisualAmountPercentage, double? productVisualAmountOnType, CompositionValue productCompositionValue) {
            ProductVisualAmountAbsolute = productVisualAmountAbsolute;
            ProductVisualAmountPercentage = productVisualAmountPercentage;
            ProductVisualAmountOnType = productVisualAmountOnType;
            AmountBaseName = productCompositionValue?.AmountBaseName ?? BestmixAmountBase.Percentage.Name;
            AlwaysShow = productCompositionValue?.AlwaysShow ?? default;
            DisplaySequence = productCompositionValue?.DisplaySequence;
            return this;
        }
        
        public double? ProductVisualAmountAbsolute
        {
            get { return productVisualAmountAbsolute; }
            set {
                if(Nullable.Equals<double>(productVisualAmountAbsolute, value))
                    return;
    
                productVisualAmountAbsolute = value;
            	this.NotifyOfPropertyChange("ProductVisualAmountAbsolute");
            }
        }

        public double? ProductVisualAmountPercentage
        {
            get { return productVisualAmountPercentage; }
            set {
                if(Nullable.Equals<double>(productVisualAmountPercentage, value))
                    return;
    
                productVisualAmountPercentage = value;
            	this.NotifyOfPropertyChange("ProductVisualAmountPercentage");
            }
        }

        public double? ProductVisualAmountOnType
        {
            get { return productVisualAmountOnType; }
            set {
                if(Nullable.Equals<double>(productVisualAmountOnType, value))
                    return;
    
                productVisualAmountOnType = value;
            	this.NotifyOfPropertyChange("ProductVisualAmountOnType");
            }
        }

        /// <summary>
        /// Drives HasCompositionValue, InComposition and Rejected, so a change notifies all three.
        /// </summary>
        public double? ProductionOrderVisualAmountPercentageOnLevel
        {
            get { return productionOrderVisualAmountPercentageOnLevel; }
            set {
                if(Nullable.Equals<double>(productionOrderVisualAmountPercentageOnLevel, value))
                    return;
    
                productionOrderVisualAmountPercentageOnLevel = value;
            	this.NotifyOfPropertyChange("HasCompositionValue");
            	this.NotifyOfPropertyChange("InComposition");
            	this.NotifyOfPropertyChange("Rejected");
            	this.NotifyOfPropertyChange("ProductionOrderVisualAmountPercentageOnLevel");
            }
        }

        public double? ProductionOrderVisualAmountOnType
        {
            get { return productionOrderVisualAmountOnType; }
            set {
                if(Nullable.Equals<double>(productionOrderVisualAmountOnType, value))
                    return;
    
                productionOrderVisualAmountOnType = value;
            	this.NotifyOfPropertyChange("ProductionOrderVisualAmountOnType");
            }
        }

        public double? PreviousProductionOrderVisualAmountPercentage
        {
            get { return previousProductionOrderVisualAmountPercentage; }
            set {
                if(Nullable.Equals<double>(previousProductionOrderVisualAmountPercentage, value))
                    return;
    
                previousProductionOrderVisualAmountPercentage = value;
            	this.NotifyOfPropertyChange("PreviousProductionOrderVisualAmountPercentage");
            }
        }
        
        public string AmountBaseName
        {
            get { return amountBaseName; }
            set {
                if(string.Equals(amountBaseName, value, StringComparison.OrdinalIgnoreCase))
                    return;
    
                amountBaseName = value;
            	this.NotifyOfPropertyChange("AmountBase");
            	this.NotifyOfPropertyChange("AmountBaseName");
            }
        }

        [JsonIgnore] public BestmixAmountBase AmountBase => BestmixAmountBase.GetByName(AmountBaseName);

        /// <summary>
        /// Forces the row into Available, InComposition and Rejected, so a change notifies all
        /// three.
        /// </summary>
        public bool AlwaysShow
        {
            get { return alwaysShow; }
            set {
                if(alwaysShow==value)
                    return;
    
                alwaysShow = value;
            	this.NotifyOfPropertyChange("Available");
            	this.NotifyOfPropertyChange("InComposition");
            	this.NotifyOfPropertyChange("Rejected");
            	this.NotifyOfPropertyChange("AlwaysShow");
            }
        }

        /// <summary>
        /// A row is available with stock above zero or when it is always shown; for example,
        /// AvailableQuantity 0 with AlwaysShow false gives false.
        /// </summary>
        [JsonIgnore] public bool Available => AvailableQuantity > 0 || AlwaysShow;

        /// <summary>
        /// Only a positive value counts: null, 0 and negative values give false, 0.5 gives true.
        /// </summary>
        [JsonIgnore] public bool HasCompositionValue => ProductionOrderVisualAmountPercentageOnLevel is > 0;

        [JsonIgnore] public bool InComposition => HasCompositionValue || AlwaysShow;

        /// <summary>
        /// With AlwaysShow set, a row is both InComposition and Rejected. Without it, exactly one
        /// of the two is true.
        /// </summary>
        [JsonIgnore] public bool Rejected => !HasCompositionValue || AlwaysShow;

        public int NumberOfLots
        {
            get { return numberOfLots; }
            set {
                if(numberOfLots==value)
                    return;
    
                numberOfLots = value;
            	this.NotifyOfPropertyChange("NumberOfLots");
            }
        }

        public int AllocatedLots
        {
            get { return allocatedLots; }
            set {
                if(allocatedLots==value)
                    return;
    
                allocatedLots = value;
            	this.NotifyOfPropertyChange("AllocatedLots");
            }
        }
        
        /// <summary>
        /// A change also notifies QuantityPerBatch, which is computed from it.
        /// </summary>
        public double? AllocatedQuantity
        {
            get { return allocatedQuantity; }
            set {
                if(Nullable.Equals<double>(allocatedQuantity, value))
                    return;
    
                allocatedQuantity = value;
            	this.NotifyOfPropertyChange("QuantityPerBatch");
            	this.NotifyOfPropertyChange("AllocatedQuantity");
            }
        }

        public double AvailableQuantity
        {
            get { return availableQuantity; }
            set {
                if(availableQuantity == value)
                    return;
    
                availableQuantity = value;
            	this.NotifyOfPropertyChange("Available");
            	this.NotifyOfPropertyChange("AvailableQuantity");
            }
        }

        /// <summary>
        /// Lifted division: a null AllocatedQuantity gives null, and 120.0 over 4 batches gives 30.
        /// The division is floating-point, so zero batches gives Infinity for a positive quantity
        /// and NaN for 0.
        /// </summary>
        [JsonIgnore]
        public double? QuantityPerBatch => AllocatedQuantity / NumberOfBatches;

        [JsonIgnore]
        public string Error
        {
            get { return error;  }
            set
            {
                if (string.Equals(error, value, StringComparison.OrdinalIgnoreCase))
                    return;

                error = value;
                NotifyOfPropertyChange("Error");
            }
        }

        /// <summary>
        /// Every column reports no error, so IDataErrorInfo consumers see only the row-level Error.
        /// </summary>
        [JsonIgnore]
        public string this[string columnName] => null;
       
        /// <summary>
        /// Stores the translated message as the row-level error. The case-insensitive setter
        /// ignores a message that differs only in case.
        /// </summary>
        public void SetEntityError(NorrorelTranslateToken message)
        {
            Error = message.TokenTranslatedValue;
        }

        [JsonIgnore]
        public double? DisplaySequence
        {
            get
            {
                return displaySequence;
            }
            set
            {
                if (Nullable.Equals<double>(displaySequence, value))
                    return;
                displaySequence = value;
                NotifyOfPropertyChange("DisplaySequence");
            }
        }

        public string RowColorName
        {
            get
            {
                return rowColorName;
            }
            set
            {
                if (string.Equals(rowColorName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                rowColorName = value;
                NotifyOfPropertyChange("RowColor");
                NotifyOfPropertyChange("RowColorName");
            }
        }

        [JsonIgnore]
        public NorrorelColor RowColor
        {
            // Looks the color up by the stored name on each read, so the name is the only
            // persisted state.
            get => NorrorelColor.GetByName(RowColorName);
            set
            {
                // Uses static object.Equals, so two nulls count as equal and a null compared with
                // a color does not throw.
                if (Equals(RowColor, value))
                    return;
                // Storing null clears the name. The RowColorName setter already notifies RowColor,
                // so the next line raises that notification a second time.
                RowColorName = value?.Name;
                NotifyOfPropertyChange("RowColor");
            }
        }

        public string AlternateRowColorName
        {
            get
            {
                return alternateRowColorName;
            }
            set
            {
                if (string.Equals(alternateRowColorName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                alternateRowColorName = value;
                NotifyOfPropertyChange("AlternateRowColor");
                NotifyOfPropertyChange("AlternateRowColorName");
            }
        }

        [JsonIgnore]
        public NorrorelColor AlternateRowColor
        {
            // Resolved from AlternateRowColorName in the same way as RowColor and shares its null
            // and equality handling.
            get => NorrorelColor.GetByName(AlternateRowColorName);
            set
            {
                if (Equals(AlternateRowColor, value))
                    return;
                AlternateRowColorName = value?.Name;
                NotifyOfPropertyChange("AlternateRowColor");
            }
        }
        
        /// <summary>
        /// Shows the typed id and the code, for example in debugger displays and logs.
        /// </summary>
        public override string ToString() => $"{MaterialTypedId} - {Code}";
    }
}
