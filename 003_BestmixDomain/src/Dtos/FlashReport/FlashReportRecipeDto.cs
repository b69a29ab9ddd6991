/*
 * Holds one recipe's data for a flash report as a bindable object. Each stored value sits in a
 * private field behind a property whose setter checks the new value against the old one. If they
 * differ, the setter stores it and passes its own name to NotifyOfPropertyChange, plus the names
 * of any members computed from it. Reference ids become lookup objects through the inherited
 * GetListObject, and fractions become percentages, each time such a member is read. Computed
 * members carry JsonIgnore, so Newtonsoft JSON handles only the stored values and the child
 * collections. Computed members always reflect the current stored values, so the order in which
 * setters are called does not matter.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.FlashReport
{
    /// <summary>
    /// Built from the inherited NotifyOfPropertyChange and GetListObject, which every setter and
    /// lookup property here calls. The class adds no logic beyond storing values, comparing them
    /// and deriving display values.
    /// </summary>
    public class FlashReportRecipeDto : OverwritableObjectWithListObjects, IFlashReportData, IMetaModelObject
    {

        /// <summary>
        /// Backing fields are read directly by the getters and written only by their setters, after
        /// the equality check. Writing a field directly would skip the change notification.
        /// </summary>
        private int _Id;
        private string _Code;
        private MultiLanguageText _Description;
        private MultiLanguageText _ExtendedDescription;
        private int _FolderId;
        private int _SiteId;
        private int _CustomerId;
        private Int32? _ReportCustomerId;
        private int _Version;
        private string _DomainSubTypeName;
        private int _TemplateId;
        private string _LocationCode;
        private string _AnimalGroupCode;
        private bool _ActiveVersion;
        private int _AnimalTypeId;
        private Int32? _FormulaIngredientPricelistId;
        /// <summary>
        /// Nullable numbers let "no value" differ from zero. For example, a null BatchWeight stays
        /// null instead of reading as 0.
        /// </summary>
        private double? _BatchWeight;
        /// <summary>
        /// Each Visual field is stored on its own and is never recomputed from its partner field in
        /// this class. Both values must be set by whoever fills the object.
        /// </summary>
        private double? _VisualBatchWeight;
        private Int32? _ReferenceNutrientId;
        private double? _ReferenceNutrientValue;
        private double? _VisualReferenceNutrientValue;
        private bool _OptimizeMinPricePerRefNutr;
        private string _ModelAnimalGroupName;
        private string _LoadingSheetCompositionByName;
        private double? _LoadingSheetAmountFed;
        private double? _LoadingSheetRefusal;
        private int? _LoadingSheetNumberOfAnimals;
        private int? _LoadingSheetNumberOfAnimalsFrom;
        private int? _LoadingSheetNumberOfAnimalsTill;
        private int? _LoadingSheetNumberOfAnimalsStep;
        private double? _LoadingSheetBatchWeight;
        private double? _VisualLoadingSheetBatchWeight;
        private double? _LoadingSheetBatchWeightFrom;
        private double? _VisualLoadingSheetBatchWeightFrom;
        private double? _LoadingSheetBatchWeightTill;
        private double? _VisualLoadingSheetBatchWeightTill;
        private double? _LoadingSheetBatchWeightStep;
        private double? _VisualLoadingSheetBatchWeightStep;
        private Boolean? _LoadingSheetPrintAmounts;
        private Boolean? _LoadingSheetPrintAccumulatedAmounts;
        private Boolean? _LoadingSheetPrintTotals;
        private Int32? _FormulaFloaterId;
        private string _FormulaFloaterTypeName;
        private int? _Sequence;
        private double? _OverlayPrice;
        private double? _VisualOverlayPrice;
        private bool _FormulaFloaterIsConcentrate;
        private Int32? _CurrencyId;
        private double? _ProductionCost;
        private double? _VisualProductionCost;
        private double? _Margin;
        private double? _VisualMargin;
        private double? _AddedCost;
        private double? _VisualAddedCost;
        private string _CompositionStateName;
        private string _CompositionStateIncName;
        private bool _AutocorrectHighestAmount;
        private double? _InclusionRate;
        private double? _InclusionRateDM;
        private Int32? _SaveAsIngredientId;
        private double? _Evaporation;
        /// <summary>
        /// The only plain double among the numeric fields, so it defaults to 0 and can never be
        /// null.
        /// </summary>
        private double _FormulaEvaporationFactor;
        private string _EvaporationMethodName;
        private double? _EvaporationTill;
        private Boolean? _BlockedRecipe;
        private Int32? _ActiveProductProductMasterId;
        private string _FeedingRateTypeName;
        private double? _FeedingRateValue;
        private Int32? _ArticleId;
        private bool _Premix;
        private MultiLanguageText _VersionInformation;
        private Guid? _FormulaMasterGuid;
        private Boolean? _HasPushPullData;
        private Int32? _StatusId;
        private bool _AllowManualAnalysis;
        private Int32? _PushPullFrameworkId;
        private Int32? _ReferenceRecipeId;
        private bool _LiquidRecipe;
        private Int32? _WorkflowId;
        private string _WhenUsedInMultiblendName;
        private Int32? _AllergenPortionId;
        private double? _Scrap;
        private DateTime? _ValidFrom;
        private DateTime? _ValidTill;
        private Int32? _MaterialPriceListId;
        private double? _TotalConsumption;
        private double? _VisualTotalConsumption;
        private double? _Price;
        private double? _VisualPrice;
        /// <summary>
        /// Non-nullable DateTime fields start at DateTime.MinValue until a setter assigns a real
        /// value.
        /// </summary>
        private DateTime _CreatedOn;
        private string _CreatedBy;
        private DateTime _ModifiedOn;
        private string _ModifiedBy;
        /// <summary>
        /// The field initializers give a new instance empty child collections, so callers can add
        /// items without a null check unless null is assigned later.
        /// </summary>
        private FlashReportAnalysisDtoCollection _Analysis = new FlashReportAnalysisDtoCollection();
        private FlashReportCompositionDtoCollection _Composition = new FlashReportCompositionDtoCollection();
        private FlashReportConsolidatedCompositionDtoCollection _ConsolidatedComposition = new FlashReportConsolidatedCompositionDtoCollection();
        private FlashReportParameterDtoCollection _Parameters = new FlashReportParameterDtoCollection();
        /// <summary>
        /// Also starts empty. Because its property is JsonIgnore, Newtonsoft JSON never fills it,
        /// and a deserialized instance keeps this empty dictionary.
        /// </summary>
        private Dictionary<int, double?> _IngredientPrices = new Dictionary<int, double?>();

        /// <summary>
        /// Does nothing itself; all starting state comes from the field initializers above. A
        /// parameterless public constructor also lets Newtonsoft JSON create instances.
        /// </summary>
        public FlashReportRecipeDto()
        {
        }

        /// <summary>
        /// Every setter follows the same pattern: return early if nothing changed, then store, then
        /// notify. The early return stops repeated assignments of the same value from raising
        /// notifications.
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id == value) return;
                _Id = value;
                NotifyOfPropertyChange("Id");
            }
        }

        public string Code
        {
            get { return _Code; }
            set
            {
                // The static String.Equals compares ordinally and accepts null, so null to null
                // counts as unchanged while null to "" counts as a change.
                if (String.Equals(_Code, value))
                    return;
                _Code = value;
                NotifyOfPropertyChange("Code");
            }
        }

        public MultiLanguageText Description
        {
            get { return _Description; }
            set
            {
                // Uses the == operator of MultiLanguageText, so what counts as unchanged depends
                // on how that type defines ==.
                if (_Description == value) return;
                _Description = value;
                NotifyOfPropertyChange("Description");
            }
        }

        public MultiLanguageText ExtendedDescription
        {
            get { return _ExtendedDescription; }
            set
            {
                if (_ExtendedDescription == value) return;
                _ExtendedDescription = value;
                NotifyOfPropertyChange("ExtendedDescription");
            }
        }

        /// <summary>
        /// Assigning 0 to a new instance counts as unchanged, because the field already defaults to
        /// 0, so no notification is raised.
        /// </summary>
        public int FolderId
        {
            get { return _FolderId; }
            set
            {
                if (_FolderId == value) return;
                _FolderId = value;
                // Folder is computed from FolderId, so its name is notified too, ahead of
                // FolderId. The string literals must match the property names, or listeners will
                // miss the change after a rename.
                NotifyOfPropertyChange("Folder");
                NotifyOfPropertyChange("FolderId");
            }
        }

        /// <summary>
        /// Looked up again on each read and not cached here. JsonIgnore keeps it out of JSON, so
        /// only FolderId travels.
        /// </summary>
        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        public int SiteId
        {
            get { return _SiteId; }
            set
            {
                // Same pattern as FolderId: notifying "Site" lets listeners re-read the lookup
                // after the id changes.
                if (_SiteId == value) return;
                _SiteId = value;
                NotifyOfPropertyChange("Site");
                NotifyOfPropertyChange("SiteId");
            }
        }

        /// <summary>
        /// Resolved from SiteId on each access through the inherited lookup.
        /// </summary>
        [JsonIgnore]
        public ListSite Site => GetListObject<ListSite>(SiteId, true);

        public int CustomerId
        {
            get { return _CustomerId; }
            set
            {
                // CustomerId feeds both Customer and CustomerForReport, so both names are notified
                // ahead of CustomerId.
                if (_CustomerId == value) return;
                _CustomerId = value;
                NotifyOfPropertyChange("Customer");
                NotifyOfPropertyChange("CustomerForReport");
                NotifyOfPropertyChange("CustomerId");
            }
        }

        /// <summary>
        /// Resolved from CustomerId on each access. CustomerForReport falls back to it when
        /// ReportCustomer is null.
        /// </summary>
        [JsonIgnore]
        public ListCustomer Customer => GetListObject<ListCustomer>(CustomerId, true);

        public Int32? ReportCustomerId
        {
            get { return _ReportCustomerId; }
            set
            {
                // The lifted == on int? treats null to null as unchanged but null to 7, or 7 to
                // null, as a change.
                if (_ReportCustomerId == value) return;
                _ReportCustomerId = value;
                // ReportCustomer and CustomerForReport both depend on this id, so both names are
                // notified.
                NotifyOfPropertyChange("ReportCustomer");
                NotifyOfPropertyChange("CustomerForReport");
                NotifyOfPropertyChange("ReportCustomerId");
            }
        }

        /// <summary>
        /// The nullable id goes straight to GetListObject. What a null id resolves to is decided by
        /// that inherited method.
        /// </summary>
        [JsonIgnore]
        public ListCustomer ReportCustomer => GetListObject<ListCustomer>(ReportCustomerId, true);

        /// <summary>
        /// Uses ReportCustomer when it resolves to an object and Customer otherwise, then passes
        /// that object to DomainReportHelper.GetCustomerForReport. For example, with
        /// ReportCustomerId null and CustomerId 12, the Customer found for 12 is the one passed in.
        /// </summary>
        [JsonIgnore]
        public ListCustomer CustomerForReport => DomainReportHelper.GetCustomerForReport(ReportCustomer ?? Customer);

        public int Version
        {
            get { return _Version; }
            set
            {
                // Version is stored as given. Nothing here ties it to ActiveVersion or
                // VersionInformation.
                if (_Version == value) return;
                _Version = value;
                NotifyOfPropertyChange("Version");
            }
        }

        public string DomainSubTypeName
        {
            get { return _DomainSubTypeName; }
            set
            {
                // Compared ordinally, so changing only the case of the name counts as a change.
                if (String.Equals(_DomainSubTypeName, value))
                    return;
                _DomainSubTypeName = value;
                // DomainSubType and IsPercentualRecipe are both computed from this name, so their
                // names are notified ahead of its own.
                NotifyOfPropertyChange("DomainSubType");
                NotifyOfPropertyChange("IsPercentualRecipe");
                NotifyOfPropertyChange("DomainSubTypeName");
            }
        }

        /// <summary>
        /// Looks up the sub-type by name on each read. The result follows
        /// BestmixRecipeSubType.GetByName, including for a null or unknown name.
        /// </summary>
        [JsonIgnore]
        public BestmixRecipeSubType DomainSubType => BestmixRecipeSubType.GetByName(DomainSubTypeName);

        /// <summary>
        /// String == is ordinal and case-sensitive, so a name that matches PercentualRecipe.Name
        /// except in letter case gives false.
        /// </summary>
        [JsonIgnore]
        public bool IsPercentualRecipe => DomainSubTypeName == BestmixRecipeSubType.PercentualRecipe.Name;

        public int TemplateId
        {
            get { return _TemplateId; }
            set
            {
                // Template depends on this id, so both names are notified.
                if (_TemplateId == value) return;
                _TemplateId = value;
                NotifyOfPropertyChange("Template");
                NotifyOfPropertyChange("TemplateId");
            }
        }

        /// <summary>
        /// Resolved from TemplateId through the inherited lookup each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListRecipeTemplate Template => GetListObject<ListRecipeTemplate>(TemplateId, true);

        public string LocationCode
        {
            get { return _LocationCode; }
            set
            {
                // A plain code string with no lookup property, so only its own name is notified.
                if (String.Equals(_LocationCode, value))
                    return;
                _LocationCode = value;
                NotifyOfPropertyChange("LocationCode");
            }
        }

        public string AnimalGroupCode
        {
            get { return _AnimalGroupCode; }
            set
            {
                // Stored as a raw code. No object is looked up from it in this class.
                if (String.Equals(_AnimalGroupCode, value))
                    return;
                _AnimalGroupCode = value;
                NotifyOfPropertyChange("AnimalGroupCode");
            }
        }

        public bool ActiveVersion
        {
            get { return _ActiveVersion; }
            set
            {
                // For a non-nullable bool the check is plain ==, so setting the same flag again
                // does nothing.
                if (_ActiveVersion == value) return;
                _ActiveVersion = value;
                NotifyOfPropertyChange("ActiveVersion");
            }
        }

        public int AnimalTypeId
        {
            get { return _AnimalTypeId; }
            set
            {
                // AnimalType is computed from this id and is notified along with it.
                if (_AnimalTypeId == value) return;
                _AnimalTypeId = value;
                NotifyOfPropertyChange("AnimalType");
                NotifyOfPropertyChange("AnimalTypeId");
            }
        }

        /// <summary>
        /// Resolved from AnimalTypeId each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListAnimalType AnimalType => GetListObject<ListAnimalType>(AnimalTypeId, true);

        public Int32? FormulaIngredientPricelistId
        {
            get { return _FormulaIngredientPricelistId; }
            set
            {
                // The nullable id uses the lifted ==, so clearing it to null counts as a change
                // and notifies both names.
                if (_FormulaIngredientPricelistId == value) return;
                _FormulaIngredientPricelistId = value;
                NotifyOfPropertyChange("FormulaIngredientPricelist");
                NotifyOfPropertyChange("FormulaIngredientPricelistId");
            }
        }

        /// <summary>
        /// Resolved from the nullable pricelist id through the inherited lookup.
        /// </summary>
        [JsonIgnore]
        public ListIngredientPricelist FormulaIngredientPricelist => GetListObject<ListIngredientPricelist>(FormulaIngredientPricelistId, true);

        public double? BatchWeight
        {
            get { return _BatchWeight; }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares with
                // double.Equals, so assigning NaN over NaN also counts as unchanged.
                if (Nullable.Equals(_BatchWeight, value)) return;
                _BatchWeight = value;
                NotifyOfPropertyChange("BatchWeight");
            }
        }

        public double? VisualBatchWeight
        {
            get { return _VisualBatchWeight; }
            set
            {
                // Changing BatchWeight does not update VisualBatchWeight, or the other way round.
                // Each field keeps whatever was assigned to it.
                if (Nullable.Equals(_VisualBatchWeight, value)) return;
                _VisualBatchWeight = value;
                NotifyOfPropertyChange("VisualBatchWeight");
            }
        }

        public Int32? ReferenceNutrientId
        {
            get { return _ReferenceNutrientId; }
            set
            {
                // ReferenceNutrient is computed from this id, so its name is notified as well.
                if (_ReferenceNutrientId == value) return;
                _ReferenceNutrientId = value;
                NotifyOfPropertyChange("ReferenceNutrient");
                NotifyOfPropertyChange("ReferenceNutrientId");
            }
        }

        /// <summary>
        /// Resolved from ReferenceNutrientId on each access.
        /// </summary>
        [JsonIgnore]
        public ListNutrient ReferenceNutrient => GetListObject<ListNutrient>(ReferenceNutrientId, true);

        public double? ReferenceNutrientValue
        {
            get { return _ReferenceNutrientValue; }
            set
            {
                // Like VisualBatchWeight, ReferenceNutrientValue and its Visual partner are two
                // independent stored values.
                if (Nullable.Equals(_ReferenceNutrientValue, value)) return;
                _ReferenceNutrientValue = value;
                NotifyOfPropertyChange("ReferenceNutrientValue");
            }
        }

        public double? VisualReferenceNutrientValue
        {
            get { return _VisualReferenceNutrientValue; }
            set
            {
                if (Nullable.Equals(_VisualReferenceNutrientValue, value)) return;
                _VisualReferenceNutrientValue = value;
                NotifyOfPropertyChange("VisualReferenceNutrientValue");
            }
        }

        public bool OptimizeMinPricePerRefNutr
        {
            get { return _OptimizeMinPricePerRefNutr; }
            set
            {
                // A plain flag: only its own name is notified, because no computed member reads
                // it.
                if (_OptimizeMinPricePerRefNutr == value) return;
                _OptimizeMinPricePerRefNutr = value;
                NotifyOfPropertyChange("OptimizeMinPricePerRefNutr");
            }
        }

        public string ModelAnimalGroupName
        {
            get { return _ModelAnimalGroupName; }
            set
            {
                // Stored as a name string only. No enum or lookup is derived from it here.
                if (String.Equals(_ModelAnimalGroupName, value))
                    return;
                _ModelAnimalGroupName = value;
                NotifyOfPropertyChange("ModelAnimalGroupName");
            }
        }

        public string LoadingSheetCompositionByName
        {
            get { return _LoadingSheetCompositionByName; }
            set
            {
                // Kept as a raw name string. Nothing in this class checks which names are allowed.
                if (String.Equals(_LoadingSheetCompositionByName, value))
                    return;
                _LoadingSheetCompositionByName = value;
                NotifyOfPropertyChange("LoadingSheetCompositionByName");
            }
        }

        public double? LoadingSheetAmountFed
        {
            get { return _LoadingSheetAmountFed; }
            set
            {
                if (Nullable.Equals(_LoadingSheetAmountFed, value)) return;
                _LoadingSheetAmountFed = value;
                // VisualLoadingSheetAmountFed is computed from this field, so its name is notified
                // first.
                NotifyOfPropertyChange("VisualLoadingSheetAmountFed");
                NotifyOfPropertyChange("LoadingSheetAmountFed");
            }
        }

        /// <summary>
        /// The stored fraction times 100, and null stays null. For example, 0.85 reads as 85.
        /// </summary>
        [JsonIgnore]
        public double? VisualLoadingSheetAmountFed => LoadingSheetAmountFed * 100;

        public double? LoadingSheetRefusal
        {
            get { return _LoadingSheetRefusal; }
            set
            {
                if (Nullable.Equals(_LoadingSheetRefusal, value)) return;
                _LoadingSheetRefusal = value;
                // Notifies the computed percentage view along with the stored fraction.
                NotifyOfPropertyChange("VisualLoadingSheetRefusal");
                NotifyOfPropertyChange("LoadingSheetRefusal");
            }
        }

        /// <summary>
        /// Refusal as a percentage. For example, 0.04 reads as 4, and null reads as null.
        /// </summary>
        [JsonIgnore]
        public double? VisualLoadingSheetRefusal => LoadingSheetRefusal * 100;

        public int? LoadingSheetNumberOfAnimals
        {
            get { return _LoadingSheetNumberOfAnimals; }
            set
            {
                // A nullable count, so no value stays distinct from zero animals.
                if (_LoadingSheetNumberOfAnimals == value) return;
                _LoadingSheetNumberOfAnimals = value;
                NotifyOfPropertyChange("LoadingSheetNumberOfAnimals");
            }
        }

        public int? LoadingSheetNumberOfAnimalsFrom
        {
            get { return _LoadingSheetNumberOfAnimalsFrom; }
            set
            {
                // From, Till and Step are stored without any cross-check, so a From above Till or
                // a Step of 0 is accepted unchanged.
                if (_LoadingSheetNumberOfAnimalsFrom == value) return;
                _LoadingSheetNumberOfAnimalsFrom = value;
                NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsFrom");
            }
        }

        public int? LoadingSheetNumberOfAnimalsTill
        {
            get { return _LoadingSheetNumberOfAnimalsTill; }
            set
            {
                if (_LoadingSheetNumberOfAnimalsTill == value) return;
                _LoadingSheetNumberOfAnimalsTill = value;
                NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsTill");
            }
        }

        public int? LoadingSheetNumberOfAnimalsStep
        {
            get { return _LoadingSheetNumberOfAnimalsStep; }
            set
            {
                // No check that Step is positive. Any code that loops over this range has to guard
                // against a zero or negative step.
                if (_LoadingSheetNumberOfAnimalsStep == value) return;
                _LoadingSheetNumberOfAnimalsStep = value;
                NotifyOfPropertyChange("LoadingSheetNumberOfAnimalsStep");
            }
        }

        public double? LoadingSheetBatchWeight
        {
            get { return _LoadingSheetBatchWeight; }
            set
            {
                // A stored weight with its own independent Visual partner. Neither field is
                // converted from the other here.
                if (Nullable.Equals(_LoadingSheetBatchWeight, value)) return;
                _LoadingSheetBatchWeight = value;
                NotifyOfPropertyChange("LoadingSheetBatchWeight");
            }
        }

        public double? VisualLoadingSheetBatchWeight
        {
            get { return _VisualLoadingSheetBatchWeight; }
            set
            {
                if (Nullable.Equals(_VisualLoadingSheetBatchWeight, value)) return;
                _VisualLoadingSheetBatchWeight = value;
                NotifyOfPropertyChange("VisualLoadingSheetBatchWeight");
            }
        }

        public double? LoadingSheetBatchWeightFrom
        {
            get { return _LoadingSheetBatchWeightFrom; }
            set
            {
                // The batch-weight range works like the animal range: From, Till and Step are each
                // compared and stored with no ordering rule.
                if (Nullable.Equals(_LoadingSheetBatchWeightFrom, value)) return;
                _LoadingSheetBatchWeightFrom = value;
                NotifyOfPropertyChange("LoadingSheetBatchWeightFrom");
            }
        }

        public double? VisualLoadingSheetBatchWeightFrom
        {
            get { return _VisualLoadingSheetBatchWeightFrom; }
            set
            {
                if (Nullable.Equals(_VisualLoadingSheetBatchWeightFrom, value)) return;
                _VisualLoadingSheetBatchWeightFrom = value;
                NotifyOfPropertyChange("VisualLoadingSheetBatchWeightFrom");
            }
        }

        public double? LoadingSheetBatchWeightTill
        {
            get { return _LoadingSheetBatchWeightTill; }
            set
            {
                if (Nullable.Equals(_LoadingSheetBatchWeightTill, value)) return;
                _LoadingSheetBatchWeightTill = value;
                NotifyOfPropertyChange("LoadingSheetBatchWeightTill");
            }
        }

        public double? VisualLoadingSheetBatchWeightTill
        {
            get { return _VisualLoadingSheetBatchWeightTill; }
            set
            {
                if (Nullable.Equals(_VisualLoadingSheetBatchWeightTill, value)) return;
                _VisualLoadingSheetBatchWeightTill = value;
                NotifyOfPropertyChange("VisualLoadingSheetBatchWeightTill");
            }
        }

        public double? LoadingSheetBatchWeightStep
        {
            get { return _LoadingSheetBatchWeightStep; }
            set
            {
                // A Step of null and a Step of 0 are different values here. Moving between them
                // counts as a change.
                if (Nullable.Equals(_LoadingSheetBatchWeightStep, value)) return;
                _LoadingSheetBatchWeightStep = value;
                NotifyOfPropertyChange("LoadingSheetBatchWeightStep");
            }
        }

        public double? VisualLoadingSheetBatchWeightStep
        {
            get { return _VisualLoadingSheetBatchWeightStep; }
            set
            {
                if (Nullable.Equals(_VisualLoadingSheetBatchWeightStep, value)) return;
                _VisualLoadingSheetBatchWeightStep = value;
                NotifyOfPropertyChange("VisualLoadingSheetBatchWeightStep");
            }
        }

        public Boolean? LoadingSheetPrintAmounts
        {
            get { return _LoadingSheetPrintAmounts; }
            set
            {
                // For Boolean? the lifted == treats null as distinct from false, so null to false
                // notifies, while null to null does not.
                if (_LoadingSheetPrintAmounts == value) return;
                _LoadingSheetPrintAmounts = value;
                NotifyOfPropertyChange("LoadingSheetPrintAmounts");
            }
        }

        public Boolean? LoadingSheetPrintAccumulatedAmounts
        {
            get { return _LoadingSheetPrintAccumulatedAmounts; }
            set
            {
                if (_LoadingSheetPrintAccumulatedAmounts == value) return;
                _LoadingSheetPrintAccumulatedAmounts = value;
                NotifyOfPropertyChange("LoadingSheetPrintAccumulatedAmounts");
            }
        }

        public Boolean? LoadingSheetPrintTotals
        {
            get { return _LoadingSheetPrintTotals; }
            set
            {
                if (_LoadingSheetPrintTotals == value) return;
                _LoadingSheetPrintTotals = value;
                NotifyOfPropertyChange("LoadingSheetPrintTotals");
            }
        }

        public Int32? FormulaFloaterId
        {
            get { return _FormulaFloaterId; }
            set
            {
                if (_FormulaFloaterId == value) return;
                _FormulaFloaterId = value;
                // Material depends on both the floater id and its type name. An id change notifies
                // Material, but not FormulaFloaterType, which depends only on the name.
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("FormulaFloaterId");
            }
        }

        public string FormulaFloaterTypeName
        {
            get { return _FormulaFloaterTypeName; }
            set
            {
                if (String.Equals(_FormulaFloaterTypeName, value))
                    return;
                _FormulaFloaterTypeName = value;
                // A new type name changes both FormulaFloaterType and the Material looked up
                // through it, so both names are notified.
                NotifyOfPropertyChange("FormulaFloaterType");
                NotifyOfPropertyChange("Material");
                NotifyOfPropertyChange("FormulaFloaterTypeName");
            }
        }

        /// <summary>
        /// Turns the stored type name into a domain type on each read, through
        /// NorrorelDomainType.GetByName.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType FormulaFloaterType => NorrorelDomainType.GetByName(FormulaFloaterTypeName);

        /// <summary>
        /// Uses the resolved type, not a fixed list type, to look up FormulaFloaterId. The as cast
        /// gives null when the object found does not implement IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(FormulaFloaterType, FormulaFloaterId) as IMaterial;

        public int? Sequence
        {
            get { return _Sequence; }
            set
            {
                // A nullable ordering value, stored as given with no uniqueness check.
                if (_Sequence == value) return;
                _Sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        public double? OverlayPrice
        {
            get { return _OverlayPrice; }
            set
            {
                // OverlayPrice and VisualOverlayPrice are separate stored doubles. Each must be
                // kept up to date on its own.
                if (Nullable.Equals(_OverlayPrice, value)) return;
                _OverlayPrice = value;
                NotifyOfPropertyChange("OverlayPrice");
            }
        }

        public double? VisualOverlayPrice
        {
            get { return _VisualOverlayPrice; }
            set
            {
                if (Nullable.Equals(_VisualOverlayPrice, value)) return;
                _VisualOverlayPrice = value;
                NotifyOfPropertyChange("VisualOverlayPrice");
            }
        }

        public bool FormulaFloaterIsConcentrate
        {
            get { return _FormulaFloaterIsConcentrate; }
            set
            {
                // A plain flag with no computed members depending on it.
                if (_FormulaFloaterIsConcentrate == value) return;
                _FormulaFloaterIsConcentrate = value;
                NotifyOfPropertyChange("FormulaFloaterIsConcentrate");
            }
        }

        public Int32? CurrencyId
        {
            get { return _CurrencyId; }
            set
            {
                // Unlike the other ids, no lookup property reads CurrencyId, so only its own name
                // is notified.
                if (_CurrencyId == value) return;
                _CurrencyId = value;
                NotifyOfPropertyChange("CurrencyId");
            }
        }

        public double? ProductionCost
        {
            get { return _ProductionCost; }
            set
            {
                // The cost values ProductionCost, Margin and AddedCost each have a stored Visual
                // partner. The setters never compute one from the other.
                if (Nullable.Equals(_ProductionCost, value)) return;
                _ProductionCost = value;
                NotifyOfPropertyChange("ProductionCost");
            }
        }

        public double? VisualProductionCost
        {
            get { return _VisualProductionCost; }
            set
            {
                if (Nullable.Equals(_VisualProductionCost, value)) return;
                _VisualProductionCost = value;
                NotifyOfPropertyChange("VisualProductionCost");
            }
        }

        public double? Margin
        {
            get { return _Margin; }
            set
            {
                // Nullable.Equals again, so null to null and NaN to NaN are both skipped.
                if (Nullable.Equals(_Margin, value)) return;
                _Margin = value;
                NotifyOfPropertyChange("Margin");
            }
        }

        public double? VisualMargin
        {
            get { return _VisualMargin; }
            set
            {
                if (Nullable.Equals(_VisualMargin, value)) return;
                _VisualMargin = value;
                NotifyOfPropertyChange("VisualMargin");
            }
        }

        public double? AddedCost
        {
            get { return _AddedCost; }
            set
            {
                if (Nullable.Equals(_AddedCost, value)) return;
                _AddedCost = value;
                NotifyOfPropertyChange("AddedCost");
            }
        }

        public double? VisualAddedCost
        {
            get { return _VisualAddedCost; }
            set
            {
                if (Nullable.Equals(_VisualAddedCost, value)) return;
                _VisualAddedCost = value;
                NotifyOfPropertyChange("VisualAddedCost");
            }
        }

        public string CompositionStateName
        {
            get { return _CompositionStateName; }
            set
            {
                // A state name stored as a string. No state object is resolved from it in this
                // class.
                if (String.Equals(_CompositionStateName, value))
                    return;
                _CompositionStateName = value;
                NotifyOfPropertyChange("CompositionStateName");
            }
        }

        public string CompositionStateIncName
        {
            get { return _CompositionStateIncName; }
            set
            {
                if (String.Equals(_CompositionStateIncName, value))
                    return;
                _CompositionStateIncName = value;
                NotifyOfPropertyChange("CompositionStateIncName");
            }
        }

        public bool AutocorrectHighestAmount
        {
            get { return _AutocorrectHighestAmount; }
            set
            {
                // A plain flag; only its own name is notified.
                if (_AutocorrectHighestAmount == value) return;
                _AutocorrectHighestAmount = value;
                NotifyOfPropertyChange("AutocorrectHighestAmount");
            }
        }

        public double? InclusionRate
        {
            get { return _InclusionRate; }
            set
            {
                if (Nullable.Equals(_InclusionRate, value)) return;
                _InclusionRate = value;
                // VisualInclusionRate is computed from this fraction, so its name is notified
                // before InclusionRate.
                NotifyOfPropertyChange("VisualInclusionRate");
                NotifyOfPropertyChange("InclusionRate");
            }
        }

        /// <summary>
        /// The fraction times 100, and null stays null. For example, 0.125 reads as 12.5.
        /// </summary>
        [JsonIgnore]
        public double? VisualInclusionRate => InclusionRate * 100;

        public double? InclusionRateDM
        {
            get { return _InclusionRateDM; }
            set
            {
                if (Nullable.Equals(_InclusionRateDM, value)) return;
                _InclusionRateDM = value;
                // The dry-matter rate has its own computed percentage view, notified along with
                // it.
                NotifyOfPropertyChange("VisualInclusionRateDM");
                NotifyOfPropertyChange("InclusionRateDM");
            }
        }

        /// <summary>
        /// For example, an InclusionRateDM of 0.3 reads as 30.
        /// </summary>
        [JsonIgnore]
        public double? VisualInclusionRateDM => InclusionRateDM * 100;

        public Int32? SaveAsIngredientId
        {
            get { return _SaveAsIngredientId; }
            set
            {
                if (_SaveAsIngredientId == value) return;
                _SaveAsIngredientId = value;
                // SaveAsIngredient is computed from this id, so both names are notified.
                NotifyOfPropertyChange("SaveAsIngredient");
                NotifyOfPropertyChange("SaveAsIngredientId");
            }
        }

        /// <summary>
        /// Resolved from SaveAsIngredientId through the inherited lookup each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListIngredient SaveAsIngredient => GetListObject<ListIngredient>(SaveAsIngredientId, true);

        public double? Evaporation
        {
            get { return _Evaporation; }
            set
            {
                if (Nullable.Equals(_Evaporation, value)) return;
                _Evaporation = value;
                // VisualEvaporation is computed from this field, so it is notified first.
                NotifyOfPropertyChange("VisualEvaporation");
                NotifyOfPropertyChange("Evaporation");
            }
        }

        /// <summary>
        /// For example, an Evaporation of 0.02 reads as 2.
        /// </summary>
        [JsonIgnore]
        public double? VisualEvaporation => Evaporation * 100;

        public double FormulaEvaporationFactor
        {
            get { return _FormulaEvaporationFactor; }
            set
            {
                // Plain == on double: NaN never equals NaN, so assigning NaN over NaN notifies
                // every time. The nullable doubles use Nullable.Equals and skip it.
                if (_FormulaEvaporationFactor == value) return;
                _FormulaEvaporationFactor = value;
                NotifyOfPropertyChange("FormulaEvaporationFactor");
            }
        }

        public string EvaporationMethodName
        {
            get { return _EvaporationMethodName; }
            set
            {
                // The method is kept as a name string. No lookup or enum conversion happens here.
                if (String.Equals(_EvaporationMethodName, value))
                    return;
                _EvaporationMethodName = value;
                NotifyOfPropertyChange("EvaporationMethodName");
            }
        }

        public double? EvaporationTill
        {
            get { return _EvaporationTill; }
            set
            {
                if (Nullable.Equals(_EvaporationTill, value)) return;
                _EvaporationTill = value;
                // EvaporationTill has its own percentage view, so that name is notified too.
                NotifyOfPropertyChange("VisualEvaporationTill");
                NotifyOfPropertyChange("EvaporationTill");
            }
        }

        /// <summary>
        /// The stored fraction times 100, for example 0.05 reads as 5.
        /// </summary>
        [JsonIgnore]
        public double? VisualEvaporationTill => EvaporationTill * 100;

        public Boolean? BlockedRecipe
        {
            get { return _BlockedRecipe; }
            set
            {
                // A nullable flag, so an unset value stays distinct from false.
                if (_BlockedRecipe == value) return;
                _BlockedRecipe = value;
                NotifyOfPropertyChange("BlockedRecipe");
            }
        }

        public Int32? ActiveProductProductMasterId
        {
            get { return _ActiveProductProductMasterId; }
            set
            {
                if (_ActiveProductProductMasterId == value) return;
                _ActiveProductProductMasterId = value;
                // ActiveProductProductMaster depends on this id and is notified with it.
                NotifyOfPropertyChange("ActiveProductProductMaster");
                NotifyOfPropertyChange("ActiveProductProductMasterId");
            }
        }

        /// <summary>
        /// Resolved from ActiveProductProductMasterId on each access.
        /// </summary>
        [JsonIgnore]
        public ListProductMaster ActiveProductProductMaster => GetListObject<ListProductMaster>(ActiveProductProductMasterId, true);

        public string FeedingRateTypeName
        {
            get { return _FeedingRateTypeName; }
            set
            {
                // The feeding-rate type stays a raw name. FeedingRateValue is stored separately,
                // and nothing here relates the two.
                if (String.Equals(_FeedingRateTypeName, value))
                    return;
                _FeedingRateTypeName = value;
                NotifyOfPropertyChange("FeedingRateTypeName");
            }
        }

        public double? FeedingRateValue
        {
            get { return _FeedingRateValue; }
            set
            {
                if (Nullable.Equals(_FeedingRateValue, value)) return;
                _FeedingRateValue = value;
                NotifyOfPropertyChange("FeedingRateValue");
            }
        }

        public Int32? ArticleId
        {
            get { return _ArticleId; }
            set
            {
                if (_ArticleId == value) return;
                _ArticleId = value;
                // Article is computed from this id, so its name is notified too.
                NotifyOfPropertyChange("Article");
                NotifyOfPropertyChange("ArticleId");
            }
        }

        /// <summary>
        /// Resolved from ArticleId through the inherited lookup.
        /// </summary>
        [JsonIgnore]
        public ListArticle Article => GetListObject<ListArticle>(ArticleId, true);

        public bool Premix
        {
            get { return _Premix; }
            set
            {
                // A plain flag with no dependents.
                if (_Premix == value) return;
                _Premix = value;
                NotifyOfPropertyChange("Premix");
            }
        }

        public MultiLanguageText VersionInformation
        {
            get { return _VersionInformation; }
            set
            {
                // Compared with the == operator of MultiLanguageText, as with Description.
                if (_VersionInformation == value) return;
                _VersionInformation = value;
                NotifyOfPropertyChange("VersionInformation");
            }
        }

        public Guid? FormulaMasterGuid
        {
            get { return _FormulaMasterGuid; }
            set
            {
                // The lifted == on Guid? treats null to null as unchanged and compares the values
                // otherwise.
                if (_FormulaMasterGuid == value) return;
                _FormulaMasterGuid = value;
                NotifyOfPropertyChange("FormulaMasterGuid");
            }
        }

        public Boolean? HasPushPullData
        {
            get { return _HasPushPullData; }
            set
            {
                // A nullable flag; null is kept apart from false.
                if (_HasPushPullData == value) return;
                _HasPushPullData = value;
                NotifyOfPropertyChange("HasPushPullData");
            }
        }

        public Int32? StatusId
        {
            get { return _StatusId; }
            set
            {
                if (_StatusId == value) return;
                _StatusId = value;
                // Status is computed from this id, so both names are notified.
                NotifyOfPropertyChange("Status");
                NotifyOfPropertyChange("StatusId");
            }
        }

        /// <summary>
        /// Resolved from StatusId on each access.
        /// </summary>
        [JsonIgnore]
        public ListStatus Status => GetListObject<ListStatus>(StatusId, true);

        public bool AllowManualAnalysis
        {
            get { return _AllowManualAnalysis; }
            set
            {
                // A plain flag with no dependents.
                if (_AllowManualAnalysis == value) return;
                _AllowManualAnalysis = value;
                NotifyOfPropertyChange("AllowManualAnalysis");
            }
        }

        public Int32? PushPullFrameworkId
        {
            get { return _PushPullFrameworkId; }
            set
            {
                if (_PushPullFrameworkId == value) return;
                _PushPullFrameworkId = value;
                // PushPullFramework depends on this id and is notified with it.
                NotifyOfPropertyChange("PushPullFramework");
                NotifyOfPropertyChange("PushPullFrameworkId");
            }
        }

        /// <summary>
        /// Resolved from PushPullFrameworkId each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListPushPullFramework PushPullFramework => GetListObject<ListPushPullFramework>(PushPullFrameworkId, true);

        public Int32? ReferenceRecipeId
        {
            get { return _ReferenceRecipeId; }
            set
            {
                if (_ReferenceRecipeId == value) return;
                _ReferenceRecipeId = value;
                // ReferenceRecipe is computed from this id, so its name is notified too.
                NotifyOfPropertyChange("ReferenceRecipe");
                NotifyOfPropertyChange("ReferenceRecipeId");
            }
        }

        /// <summary>
        /// Resolved from ReferenceRecipeId through the inherited lookup.
        /// </summary>
        [JsonIgnore]
        public ListRecipe ReferenceRecipe => GetListObject<ListRecipe>(ReferenceRecipeId, true);

        public bool LiquidRecipe
        {
            get { return _LiquidRecipe; }
            set
            {
                // A plain flag; only its own name is notified.
                if (_LiquidRecipe == value) return;
                _LiquidRecipe = value;
                NotifyOfPropertyChange("LiquidRecipe");
            }
        }

        public Int32? WorkflowId
        {
            get { return _WorkflowId; }
            set
            {
                if (_WorkflowId == value) return;
                _WorkflowId = value;
                // Workflow depends on this id and is notified along with it.
                NotifyOfPropertyChange("Workflow");
                NotifyOfPropertyChange("WorkflowId");
            }
        }

        /// <summary>
        /// Resolved from WorkflowId each time it is read.
        /// </summary>
        [JsonIgnore]
        public ListWorkflow Workflow => GetListObject<ListWorkflow>(WorkflowId, true);

        public string WhenUsedInMultiblendName
        {
            get { return _WhenUsedInMultiblendName; }
            set
            {
                // Kept as a raw name string with no lookup.
                if (String.Equals(_WhenUsedInMultiblendName, value))
                    return;
                _WhenUsedInMultiblendName = value;
                NotifyOfPropertyChange("WhenUsedInMultiblendName");
            }
        }

        public Int32? AllergenPortionId
        {
            get { return _AllergenPortionId; }
            set
            {
                if (_AllergenPortionId == value) return;
                _AllergenPortionId = value;
                // AllergenPortion is computed from this id, so both names are notified.
                NotifyOfPropertyChange("AllergenPortion");
                NotifyOfPropertyChange("AllergenPortionId");
            }
        }

        /// <summary>
        /// Resolved from AllergenPortionId through the inherited lookup.
        /// </summary>
        [JsonIgnore]
        public ListPortion AllergenPortion => GetListObject<ListPortion>(AllergenPortionId, true);

        public double? Scrap
        {
            get { return _Scrap; }
            set
            {
                if (Nullable.Equals(_Scrap, value)) return;
                _Scrap = value;
                // VisualScrap is computed from Scrap, so it is notified first.
                NotifyOfPropertyChange("VisualScrap");
                NotifyOfPropertyChange("Scrap");
            }
        }

        /// <summary>
        /// For example, a Scrap of 0.015 reads as 1.5, and null stays null.
        /// </summary>
        [JsonIgnore]
        public double? VisualScrap => Scrap * 100;

        public DateTime? ValidFrom
        {
            get { return _ValidFrom; }
            set
            {
                // The lifted == on DateTime? compares ticks only. A value that differs only in its
                // Kind counts as unchanged, and the stored Kind is kept.
                if (_ValidFrom == value) return;
                _ValidFrom = value;
                // ValidFromLocalTime is computed from this value, so both names are notified.
                NotifyOfPropertyChange("ValidFromLocalTime");
                NotifyOfPropertyChange("ValidFrom");
            }
        }

        /// <summary>
        /// ?. keeps null as null. ToLocalTime leaves a Local value unchanged and converts a Utc or
        /// Unspecified value as if it were UTC.
        /// </summary>
        [JsonIgnore]
        public DateTime? ValidFromLocalTime => ValidFrom?.ToLocalTime();

        public DateTime? ValidTill
        {
            get { return _ValidTill; }
            set
            {
                if (_ValidTill == value) return;
                _ValidTill = value;
                // ValidTillLocalTime depends on this value and is notified with it.
                NotifyOfPropertyChange("ValidTillLocalTime");
                NotifyOfPropertyChange("ValidTill");
            }
        }

        /// <summary>
        /// Converted the same way as ValidFromLocalTime, and null stays null.
        /// </summary>
        [JsonIgnore]
        public DateTime? ValidTillLocalTime => ValidTill?.ToLocalTime();

        public Int32? MaterialPriceListId
        {
            get { return _MaterialPriceListId; }
            set
            {
                if (_MaterialPriceListId == value) return;
                _MaterialPriceListId = value;
                // MaterialPriceList is computed from this id, so both names are notified.
                NotifyOfPropertyChange("MaterialPriceList");
                NotifyOfPropertyChange("MaterialPriceListId");
            }
        }

        /// <summary>
        /// Resolved from MaterialPriceListId on each access.
        /// </summary>
        [JsonIgnore]
        public ListMaterialPriceList MaterialPriceList => GetListObject<ListMaterialPriceList>(MaterialPriceListId, true);

        public double? TotalConsumption
        {
            get { return _TotalConsumption; }
            set
            {
                // TotalConsumption and VisualTotalConsumption are stored separately; neither
                // setter touches the other.
                if (Nullable.Equals(_TotalConsumption, value)) return;
                _TotalConsumption = value;
                NotifyOfPropertyChange("TotalConsumption");
            }
        }

        public double? VisualTotalConsumption
        {
            get { return _VisualTotalConsumption; }
            set
            {
                if (Nullable.Equals(_VisualTotalConsumption, value)) return;
                _VisualTotalConsumption = value;
                NotifyOfPropertyChange("VisualTotalConsumption");
            }
        }

        public double? Price
        {
            get { return _Price; }
            set
            {
                // Price and VisualPrice are also independent stored values, each with its own
                // notification.
                if (Nullable.Equals(_Price, value)) return;
                _Price = value;
                NotifyOfPropertyChange("Price");
            }
        }

        public double? VisualPrice
        {
            get { return _VisualPrice; }
            set
            {
                if (Nullable.Equals(_VisualPrice, value)) return;
                _VisualPrice = value;
                NotifyOfPropertyChange("VisualPrice");
            }
        }

        public DateTime CreatedOn
        {
            get { return _CreatedOn; }
            set
            {
                // DateTime == compares ticks only, ignoring Kind, which ToLocalTime depends on.
                if (_CreatedOn == value) return;
                _CreatedOn = value;
                NotifyOfPropertyChange("CreatedOnLocalTime");
                NotifyOfPropertyChange("CreatedOn");
            }
        }

        /// <summary>
        /// Not nullable, so an unset CreatedOn converts DateTime.MinValue. An Unspecified value is
        /// treated as UTC.
        /// </summary>
        [JsonIgnore]
        public DateTime CreatedOnLocalTime => CreatedOn.ToLocalTime();

        public string CreatedBy
        {
            get { return _CreatedBy; }
            set
            {
                // Ordinal, null-safe comparison, as in the other string setters.
                if (String.Equals(_CreatedBy, value))
                    return;
                _CreatedBy = value;
                NotifyOfPropertyChange("CreatedBy");
            }
        }

        public DateTime ModifiedOn
        {
            get { return _ModifiedOn; }
            set
            {
                if (_ModifiedOn == value) return;
                _ModifiedOn = value;
                // ModifiedOnLocalTime depends on this value, so it is notified first.
                NotifyOfPropertyChange("ModifiedOnLocalTime");
                NotifyOfPropertyChange("ModifiedOn");
            }
        }

        /// <summary>
        /// Converted on each read, the same way as CreatedOnLocalTime.
        /// </summary>
        [JsonIgnore]
        public DateTime ModifiedOnLocalTime => ModifiedOn.ToLocalTime();

        public string ModifiedBy
        {
            get { return _ModifiedBy; }
            set
            {
                // Stored as given; nothing here links it to ModifiedOn.
                if (String.Equals(_ModifiedBy, value))
                    return;
                _ModifiedBy = value;
                NotifyOfPropertyChange("ModifiedBy");
            }
        }

        /// <summary>
        /// The child collections are swapped only through their setters. Adding or removing items
        /// inside a collection does not call NotifyOfPropertyChange("Analysis") from this class.
        /// </summary>
        public FlashReportAnalysisDtoCollection Analysis
        {
            get { return _Analysis; }
            set
            {
                // The static object.Equals returns true for the same reference or for two nulls,
                // and otherwise defers to the collection's Equals. Assigning null is accepted and
                // notified.
                if (Equals(_Analysis, value))
                    return;
                _Analysis = value;
                NotifyOfPropertyChange("Analysis");
            }
        }

        public FlashReportCompositionDtoCollection Composition
        {
            get { return _Composition; }
            set
            {
                // Same check as Analysis. Replacing the instance notifies, while changing its
                // contents goes unnoticed here.
                if (Equals(_Composition, value))
                    return;
                _Composition = value;
                NotifyOfPropertyChange("Composition");
            }
        }

        public FlashReportConsolidatedCompositionDtoCollection ConsolidatedComposition
        {
            get { return _ConsolidatedComposition; }
            set
            {
                // Follows the same replace-only notification rule as the other child collections.
                if (Equals(_ConsolidatedComposition, value))
                    return;
                _ConsolidatedComposition = value;
                NotifyOfPropertyChange("ConsolidatedComposition");
            }
        }

        public FlashReportParameterDtoCollection Parameters
        {
            get { return _Parameters; }
            set
            {
                // Replacing the parameter collection notifies; editing its items does not.
                if (Equals(_Parameters, value))
                    return;
                _Parameters = value;
                NotifyOfPropertyChange("Parameters");
            }
        }

        /// <summary>
        /// JsonIgnore keeps these prices out of Newtonsoft JSON, so they must be filled in code
        /// after an object is created or deserialized.
        /// </summary>
        [JsonIgnore]
        public Dictionary<int, double?> IngredientPrices
        {
            get { return _IngredientPrices; }
            set
            {
                // Dictionary does not override Equals, so only the same instance counts as
                // unchanged. A new dictionary with identical contents still notifies, while
                // editing the current one never does.
                if (Equals(_IngredientPrices, value))
                    return;
                _IngredientPrices = value;
                NotifyOfPropertyChange("IngredientPrices");
            }
        }

    }
}
