/*
 * ProductionOrderProject is a template-based project that groups production orders together with
 * three constraint collections. It also stores the optimization type, the allowed deviation, and
 * optional price list, production line and animal type ids. Enum-like values are kept as names,
 * and id fields are kept as plain ids; the matching typed values and list objects are read-only
 * properties worked out on every get. Each setter returns early when the value has not changed.
 * Otherwise it raises change notifications for the properties derived from it before notifying its
 * own name. The security key combines FolderId and TemplateId, so changing the template also
 * notifies SecurityKey.
 */
using System;
using Norrorel.Framework;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Procision
{
    /// <summary>
    /// Sealed. It takes part in subtype, client-side logic, template and shared-state contracts
    /// through the interfaces listed here.
    /// </summary>
    public sealed class ProductionOrderProject : DomainObjectWithCodeDescFolder, IHasDomainSubType<BestmixProductionOrderSubType>, IUsesClientSideBusinessLogic, IHasTemplate, IHasProcisionSharedState
    {
        /// <summary>
        /// Only the subtype name is stored. DomainSubType and AllowMultilevel are both derived from
        /// it when read.
        /// </summary>
        private string m_domainSubTypeName;
        private int m_templateId;
        private string m_memo;
        private int? m_ingredientPricelistId;
        private int? m_productionLineId;
        private int? m_animalTypeId;
        private ProductionOrderProjectPOCollection m_productionOrders;
        private MaterialConstraintCollection m_productionOrderMaterialConstraints;
        private MaterialConstraintCollection m_productionOrderLotConstraints;
        private ConsolidatedMaterialConstraintCollection m_productionOrderConsolidatedMaterialConstraints;
        private string m_optimizationTypeName;
        /// <summary>
        /// Stored as a fraction; VisualAllowedDeviation shows the same value multiplied by 100.
        /// </summary>
        private double? m_allowedDeviation;

        public ProductionOrderProject()
        {
            // The constructor creates all four collections empty, so on a new project
            // RequiresMaterials returns an empty sequence.
            ProductionOrders = new ProductionOrderProjectPOCollection();
            ProductionOrderMaterialConstraints = new MaterialConstraintCollection();
            ProductionOrderLotConstraints = new MaterialConstraintCollection();
            ProductionOrderConsolidatedMaterialConstraints = new ConsolidatedMaterialConstraintCollection();
        }

        #region Overrides of DomainObject
        [JsonIgnore]
        public override string DomainKey
        {
            get { return CreateDomainKey(Code); }
        }

        [JsonIgnore]
        public override string SecurityKey
        {
            // Because the template id is part of the security key, the TemplateId setter also
            // notifies SecurityKey.
            get { return CreateSecurityKey(FolderId, TemplateId); }
        }
        #endregion

        #region Overrides of OverwritableObject
        /// <summary>
        /// Explicit interface implementation. It exposes the base OriginalJson only when the object
        /// is accessed through IUsesClientSideBusinessLogic.
        /// </summary>
        string IUsesClientSideBusinessLogic.OriginalJson 
        {
            get { return base.OriginalJson; }
            set { base.OriginalJson = value; }
        }
        #endregion

        #region IHasDomainSubType<...>
        [DatabaseField]
        [RequiredField]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        [EnumNameField("DomainSubType")]
        [FieldToken("Field_Type")]
        public string DomainSubTypeName
        {
            get { return m_domainSubTypeName; }
            set
            {
                // The comparison ignores case. Assigning "abc" over "ABC" is treated as no change,
                // so the stored casing stays and no notification is raised.
                if (string.Equals(m_domainSubTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                m_domainSubTypeName = value;
                // DomainSubType and AllowMultilevel are computed from the name, so they are
                // notified before DomainSubTypeName itself.
                NotifyOfPropertyChange(() => DomainSubType);
                NotifyOfPropertyChange(() => AllowMultilevel);
                NotifyOfPropertyChange(() => DomainSubTypeName);
            }
        }

        [FieldToken("Field_Type")]
        [JsonIgnore]
        [OverviewField(10)]
        public NorrorelDomainSubType DomainSubType
        {
            // The name is looked up again on every read; nothing is cached.
            get { return NorrorelDomainSubType.GetByName(DomainSubTypeName); }
        }
        #endregion

        #region Tildelte værdier pr felt (sorteret som på skærm)

        //Produktionsskabelon - Required
        [ReadOnlyForExistingEntity]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_Template")]
        public int TemplateId
        {
            get { return m_templateId; }
            set
            {
                // If the value is unchanged, none of the three notifications are raised.
                if (m_templateId == value)
                    return;
                m_templateId = value;
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => ProductionOrderProjectTemplate);
                NotifyOfPropertyChange(() => TemplateId);   
            }
        }

        [FieldToken("Field_Template")]
        [JsonIgnore]
        [OverviewField(11, "DescriptionOrNoDescription")]
        public ListProductionOrderProjectTemplate ProductionOrderProjectTemplate
        {
            // The list object is looked up from the current TemplateId on every read.
            get { return GetListObject<ListProductionOrderProjectTemplate>(TemplateId, true); }
        }

        //Memo
        [DatabaseField]
        [FieldToken("Field_Memo")]
        public string Memo
        {
            get { return m_memo; }
            set
            {
                // Unlike the name fields, Memo uses an ordinal comparison, so a change of case
                // alone counts as a change and is notified.
                if (string.Equals(m_memo, value, StringComparison.Ordinal))
                    return;
                m_memo = value;
                NotifyOfPropertyChange(() => Memo);
            }
        }

        //Ingredienspriser 
        [DatabaseField]
        [FieldToken("Field_Pricelist")]
        public int? IngredientPricelistId
        {
            get { return m_ingredientPricelistId; }
            set
            {
                // Lifted nullable equality: null compared with null is equal, while null compared
                // with 5 is not, so clearing a set id does raise notifications.
                if (m_ingredientPricelistId == value)
                    return;
                m_ingredientPricelistId = value;
                NotifyOfPropertyChange(() => IngredientPricelist);
                NotifyOfPropertyChange(() => IngredientPricelistId);   
            }
        }

        [FieldToken("Field_Pricelist")]
        [JsonIgnore]
        public ListIngredientPricelist IngredientPricelist
        {
            // Follows the same id-to-list-object lookup pattern as ProductionOrderProjectTemplate,
            // keyed on IngredientPricelistId.
            get { return GetListObject<ListIngredientPricelist>(IngredientPricelistId, true); }
        }

        //Produktionslinie
        [DatabaseField]
        [FieldToken("Field_ProductionLine")]
        public int? ProductionLineId
        {
            get { return m_productionLineId; }
            set
            {
                if (m_productionLineId == value)
                    return;
                m_productionLineId = value;
                NotifyOfPropertyChange(() => ProductionLine);
                NotifyOfPropertyChange(() => ProductionLineId);   
            }
        }
        
        [FieldToken("Field_ProductionLine")]
        [JsonIgnore]
        public ListProductionLine ProductionLine
        {
            // Looked up from ProductionLineId on every read.
            get { return GetListObject<ListProductionLine>(ProductionLineId, true); }
        }

        //Dyrearter
        [FieldToken("Field_AnimalType")]
        [DatabaseField]
        [ProtectedField]
        public int? AnimalTypeId
        {
            get { return m_animalTypeId; }
            set
            {
                if (m_animalTypeId == value)
                    return;
                m_animalTypeId = value;
                NotifyOfPropertyChange(() => AnimalType);
                NotifyOfPropertyChange(() => AnimalTypeId);   
            }
        }

        [FieldToken("Field_AnimalType")]
        [JsonIgnore]
        public ListAnimalType AnimalType
        {
            // Looked up from AnimalTypeId on every read.
            get { return GetListObject<ListAnimalType>(AnimalTypeId, true); }
        }

        [DatabaseField]
        [RefMapId(141)]
        public ProductionOrderProjectPOCollection ProductionOrders
        {
            get { return m_productionOrders; }
            set
            {
                // Only assigning a different collection instance raises the notification; adding
                // or removing orders inside the collection does not pass through here.
                if (Equals(m_productionOrders, value))
                    return;
                m_productionOrders = value;
                NotifyOfPropertyChange(() => ProductionOrders);
            }
        }

        [DatabaseField]
        [RefMapId(137)]
        public MaterialConstraintCollection ProductionOrderMaterialConstraints
        {
            get { return m_productionOrderMaterialConstraints; }
            set
            {
                // This uses the same reference-or-Equals check as the other collection setters.
                if (Equals(m_productionOrderMaterialConstraints, value))
                    return;
                m_productionOrderMaterialConstraints = value;
                NotifyOfPropertyChange(()=>ProductionOrderMaterialConstraints);
            }
        }

        [DatabaseField]
        [RefMapId(136)]
        public MaterialConstraintCollection ProductionOrderLotConstraints
        {
            get { return m_productionOrderLotConstraints; }
            set
            {
                if (Equals(m_productionOrderLotConstraints, value))
                    return;
                m_productionOrderLotConstraints = value;
                NotifyOfPropertyChange(()=>ProductionOrderLotConstraints);
            }
        }

        [DatabaseField]
        [RefMapId(171)]
        public ConsolidatedMaterialConstraintCollection ProductionOrderConsolidatedMaterialConstraints
        {
            get { return m_productionOrderConsolidatedMaterialConstraints; }
            set
            {
                // RequiresMaterials projects this collection, one RequiresMaterial per entry, and
                // yields an empty sequence when the collection is null.
                if (Equals(m_productionOrderConsolidatedMaterialConstraints, value))
                    return;
                m_productionOrderConsolidatedMaterialConstraints = value;
                NotifyOfPropertyChange(()=>ProductionOrderConsolidatedMaterialConstraints);
            }
        }

        /// <summary>
        /// The materials the project requires, one per global consolidated material constraint.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<Bestmix.Domain.Dtos.Procision.RequiresMaterial> RequiresMaterials =>
            ProductionOrderConsolidatedMaterialConstraints?.Select(x => new Bestmix.Domain.Dtos.Procision.RequiresMaterial(x)) ?? [];

        [DatabaseField]
        [FieldToken("Field_OptimizationType")]
        [RequiredField]
        [EnumNameField("OptimizationType")]
        public string OptimizationTypeName
        {
            get { return m_optimizationTypeName; }
            set
            {
                // The comparison ignores case, the same as DomainSubTypeName.
                if (string.Equals(m_optimizationTypeName, value, StringComparison.OrdinalIgnoreCase))
                    return;
                m_optimizationTypeName = value;
                NotifyOfPropertyChange(() => OptimizationType);
                NotifyOfPropertyChange(() => OptimizationTypeName);
            }
        }

        [JsonIgnore]
        [FieldToken("Field_OptimizationType")]
        public BestmixFormulaOptimizationType OptimizationType
        {
            // The optimization type is resolved from the stored name on every read.
            get { return BestmixFormulaOptimizationType.GetByName(OptimizationTypeName); }
        }

        [DatabaseField]
        [FieldToken("Field_AllowedDeviation")]
        public double? AllowedDeviation
        {
            get { return m_allowedDeviation; }
            set
            {
                // Exact double comparison: only an identical value, or null against null, counts
                // as no change.
                if (m_allowedDeviation == value)
                    return;
                m_allowedDeviation = value;
                // VisualAllowedDeviation is derived from this field, so it is notified here as
                // well.
                NotifyOfPropertyChange(() => VisualAllowedDeviation);
                NotifyOfPropertyChange(() => AllowedDeviation);
            }
        }
        #endregion

        #region Udregnede felter

        [FieldToken("Field_AllowedDeviation")]
        [JsonIgnore]
        public double? VisualAllowedDeviation
        {
            // The stored fraction is scaled by 100, so 0.05 reads as 5; a null stored value reads
            // as null.
            get { return AllowedDeviation * 100d; }
            set
            {
                // The check is done in visual units, so entering the same percentage again changes
                // nothing.
                if (VisualAllowedDeviation == value)
                    return;
                // Dividing by 100 stores the fraction: 5 becomes 0.05, and null stays null. This
                // assignment goes through the AllowedDeviation setter and its notifications.
                AllowedDeviation = value/100d;
                NotifyOfPropertyChange(() => VisualAllowedDeviation);
            }
        }

        [JsonIgnore]
        public bool AllowMultilevel
        {
            // Uses ==, which is ordinal and case-sensitive, while the DomainSubTypeName setter
            // ignores case. A name stored in different casing from AllLevelsOptimization.Name
            // therefore gives false.
            get { return DomainSubTypeName == BestmixProductionOrderSubType.AllLevelsOptimization.Name; }
        }

        [JsonIgnore]
        public override string DisplayValue
        {
            // For example, Code "P1" gives "P1 - " followed by DescriptionOrNoDescription.
            get { return Code + " - " + DescriptionOrNoDescription; }
        }
        #endregion

        #region IHasTemplate

        public NorrorelTypedId GetTemplateTypedId()
        {
            // Pairs the template domain type with the current TemplateId, which identifies the
            // template this project is based on.
            return NorrorelTypedId.Create(BestmixDomainType.ProductionOrderProjectTemplate, TemplateId);
        }
        #endregion
    }
}
