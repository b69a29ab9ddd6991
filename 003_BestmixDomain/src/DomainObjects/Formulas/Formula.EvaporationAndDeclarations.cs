/*
 * Part of the Formula class that holds evaporation settings, product master links, ingredient and
 * declaration settings, swing constraints, sensitivity data, the customer permission version and
 * the status. Almost every settable property compares the new value with its backing field,
 * returns early when they are equal, and otherwise stores the value and raises
 * NotifyOfPropertyChange. Setters whose value feeds computed properties also notify those computed
 * properties. The stored EvaporationMethodName decides HasEvaporation and HasEvaporationTill, and
 * these in turn decide which evaporation factor reaches optimization. Sensitivity data is written
 * to FormulaDimension when one exists and otherwise kept on the formula itself.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.NorrorelEnums.PermissionVersions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Blobs.Labels;
using Bestmix.Domain.Blobs.Swing.Constraints;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Ingredients;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Labeling;
using Bestmix.Domain.Dtos.Solver;
using Bestmix.Domain.Enums;
using Norrorel.Framework.Events;
using Bestmix.Domain.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.ListObjects.Ingredients;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects.Formulas
{
    public abstract partial class Formula : DomainObjectWithCodeDescFolder, IHasExtendedDescription, IMaterial, IHasMaterialTypeName, IHasHistoricalPrice, IHasCustomerId, IHasReportCustomer, IHasSite, IHasSiteId, IHasBatchWeightOverride, IHasBatchWeightOnTop, IHasBatchWeight, IHasVersion, IHasDomainSubType, IHasModelAnimalGroup, IHasEquation, IHasParametersFromTemplate, IHasDomainKey, IHasParameterSelectionValuesFromTemplate, IHasParameterValues
    {
        /// <summary>
        /// Equals on two nullable doubles treats null and null as equal and compares the values
        /// otherwise, so assigning the current value raises no change event.
        /// </summary>
        public virtual double? VisualInclusionRateDM
        {
            get => _visualInclusionRateDM;
            set
            {
                if (Equals(_visualInclusionRateDM, value))
                    return;
                _visualInclusionRateDM = value;
                NotifyOfPropertyChange(() => VisualInclusionRateDM);
            }
        }

        /// <summary>
        /// The setter also raises SaveAsIngredient, because that property is resolved from this id
        /// on every read, and bound views of the resolved ingredient must refresh when the id
        /// changes.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_SaveAsIngredient")]
        public int? SaveAsIngredientId
        {
            get => _saveAsIngredientId;
            set
            {
                if (Equals(_saveAsIngredientId, value))
                    return;
                _saveAsIngredientId = value;
                NotifyOfPropertyChange(() => SaveAsIngredient);
                NotifyOfPropertyChange(() => SaveAsIngredientId);
            }
        }

        /// <summary>
        /// This is not cached: every read looks the ingredient up again through GetListObject using
        /// the current SaveAsIngredientId.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_SaveAsIngredient")]
        public ListIngredient SaveAsIngredient => GetListObject<ListIngredient>(SaveAsIngredientId);

        /// <summary>
        /// Holds the template list object as a reference. Only replacing it raises a change, while
        /// edits made inside the referenced object do not pass through this setter.
        /// </summary>
        public virtual ListProductMasterTemplate ProductMasterTemplate
        {
            get => _productMasterTemplate;
            set
            {
                if (Equals(_productMasterTemplate, value))
                    return;
                _productMasterTemplate = value;
                NotifyOfPropertyChange(() => ProductMasterTemplate);
            }
        }

        public virtual ListFolder ProductMasterFolder
        {
            get => _productMasterFolder;
            set
            {
                if (Equals(_productMasterFolder, value))
                    return;
                _productMasterFolder = value;
                NotifyOfPropertyChange(() => ProductMasterFolder);
            }
        }

        public virtual ListConfiguration ProductMasterConfiguration
        {
            get => _productMasterConfiguration;
            set
            {
                if (Equals(_productMasterConfiguration, value))
                    return;
                _productMasterConfiguration = value;
                NotifyOfPropertyChange(() => ProductMasterConfiguration);
            }
        }

        /// <summary>
        /// This is a getter-only auto-property, so it can only be given a value by a constructor or
        /// by a subclass override of this virtual member.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_ActiveProductProductMaster")]
        public virtual ListProductMaster ActiveProductProductMaster { get; }

        /// <summary>
        /// The method object is looked up by name on every read, so EvaporationMethodName is the
        /// stored value this property depends on.
        /// </summary>
        [JsonIgnore]
        [FieldToken("Field_EvaporationMethod")]
        public BestmixFormulaEvaporationMethod EvaporationMethod =>
            BestmixFormulaEvaporationMethod.GetByName(EvaporationMethodName);

        public virtual double? Evaporation
        {
            get => _evaporation;
            set
            {
                if (Equals(_evaporation, value))
                    return;
                _evaporation = value;
                NotifyOfPropertyChange(() => Evaporation);
            }
        }

        /// <summary>
        /// This value is stored apart from Evaporation, and setting one never changes the other.
        /// </summary>
        public double? VisualEvaporation
        {
            get => _visualEvaporation;
            set
            {
                if (Equals(_visualEvaporation, value))
                    return;
                _visualEvaporation = value;
                NotifyOfPropertyChange(() => VisualEvaporation);
            }
        }


        /// <summary>
        /// The setter raises HasEvaporationTill as well, because that flag is false whenever
        /// EvaporationTill is null.
        /// </summary>
        public virtual double? EvaporationTill
        {
            get => _evaporationTill;
            set
            {
                if (Equals(_evaporationTill, value))
                    return;
                _evaporationTill = value;
                NotifyOfPropertyChange(() => HasEvaporationTill);
                NotifyOfPropertyChange(() => EvaporationTill);
            }
        }

        public double? VisualEvaporationTill
        {
            get => _visualEvaporationTill;
            set
            {
                if (Equals(_visualEvaporationTill, value))
                    return;
                _visualEvaporationTill = value;
                NotifyOfPropertyChange(() => VisualEvaporationTill);
            }
        }

        /// <summary>
        /// A missing evaporation factor means no evaporation, which is a factor of 1.
        /// </summary>
        public static double NotNullableEvaporationFactor(double? evaporationFactor) => evaporationFactor ?? 1;

        /// <summary>
        /// This is a non-nullable double compared with ==, so a NaN never equals itself and
        /// assigning NaN again always raises change events. AnalysisBaseValue and
        /// OptimizationEvaporationFactor are raised first because both are derived from this
        /// factor.
        /// </summary>
        public virtual double EvaporationFactor
        {
            get => _evaporationFactor;
            set
            {
                if (_evaporationFactor == value)
                    return;
                _evaporationFactor = value;
                NotifyOfPropertyChange(() => AnalysisBaseValue);
                NotifyOfPropertyChange(() => OptimizationEvaporationFactor);
                NotifyOfPropertyChange(() => EvaporationFactor);
            }
        }

        /// <summary>
        /// True for exactly two method names. The comparison is ordinal and case-sensitive, so a
        /// name that differs only in case counts as no evaporation.
        /// </summary>
        [JsonIgnore]
        public bool HasEvaporation
        {
            get
            {
                return EvaporationMethodName == BestmixFormulaEvaporationMethod.Evaporation.Name ||
                       EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporation.Name;
            }
        }

        /// <summary>
        /// Both a matching method and a non-null EvaporationTill are needed. For example, a method
        /// of EvaporationTill with EvaporationTill null gives false, and the same method with 12.5
        /// gives true.
        /// </summary>
        [JsonIgnore]
        public bool HasEvaporationTill
        {
            get
            {
                if (EvaporationMethodName == BestmixFormulaEvaporationMethod.EvaporationTill.Name ||
                    EvaporationMethodName == BestmixFormulaEvaporationMethod.MainRecipeEvaporationAndEvaporationTill.Name)
                    return EvaporationTill != null;
                return false;
            }
        }

        /// <summary>
        /// A factor of 0.95 with the Evaporation method yields 0.95. The same factor with the
        /// EvaporationTill method yields 1, so the optimizer then ignores EvaporationFactor.
        /// </summary>
        [JsonIgnore]
        public double OptimizationEvaporationFactor => HasEvaporation ? EvaporationFactor : 1;

        /// <summary>
        /// Fixed for formulas: every instance reports least-cost optimization, and AllowedDeviation
        /// below is always null.
        /// </summary>
        [JsonIgnore]
        public BestmixFormulaOptimizationType OptimizationType => BestmixFormulaOptimizationType.LeastCost;
        
        [JsonIgnore]
        public double? AllowedDeviation => null;

        public virtual bool BlockedRecipe
        {
            get => _blockedRecipe;
            set
            {
                if (_blockedRecipe == value)
                    return;
                _blockedRecipe = value;
                NotifyOfPropertyChange(() => BlockedRecipe);
            }
        }

        public virtual bool ApplyIngredientPriceWhenIncluded
        {
            get => _applyIngredientPriceWhenIncluded;
            set
            {
                if (_applyIngredientPriceWhenIncluded == value)
                    return;
                _applyIngredientPriceWhenIncluded = value;
                NotifyOfPropertyChange(() => ApplyIngredientPriceWhenIncluded);
            }
        }

        /// <summary>
        /// Marked JsonIgnore, so the dictionary is never written to or read from JSON.
        /// </summary>
        [JsonIgnore]
        public OwnMaterialsDictionary OwnMaterialValuesDictionary
        {
            get => _ownMaterialValuesDictionary;
            set
            {
                if (Equals(_ownMaterialValuesDictionary, value))
                    return;
                _ownMaterialValuesDictionary = value;
                NotifyOfPropertyChange(() => OwnMaterialValuesDictionary);
            }
        }

        /// <summary>
        /// Derived from CustomerId. A value of 0 gives null, -1 gives the General version name, and
        /// any other value (for example 42) gives the Customer version name.
        /// </summary>
        [JsonIgnore]
        [PermissionVersionProperty(0, typeof(HasCustomerPermissionVersion))]
        [AlwaysAvailableField]
        public string CustomerPermissionVersionName
        {
            get
            {
                if (CustomerId != 0)
                {
                    if (CustomerId != -1)
                    {
                        return HasCustomerPermissionVersion.Customer.Name;
                    }

                    return HasCustomerPermissionVersion.General.Name;
                }

                return null;
            }
        }

        /// <summary>
        /// Resolves the version object from the name above on every read, and PermissionVersionName
        /// below tolerates a null result through the null-conditional operator.
        /// </summary>
        [JsonIgnore]
        public HasCustomerPermissionVersion CustomerPermissionVersion => HasCustomerPermissionVersion.GetByName(CustomerPermissionVersionName);

        [JsonIgnore]
        public string PermissionVersionName => CustomerPermissionVersion?.Name;

        /// <summary>
        /// Json.NET writes and reads this property under the short key "CM", so renaming the C#
        /// property keeps stored JSON readable, but changing the key does not.
        /// </summary>
        [JsonProperty("CM")]
        public FormulaChangeManagement ChangeManagement
        {
            get => _changeManagement;
            set
            {
                if (Equals(_changeManagement, value))
                    return;
                _changeManagement = value;
                NotifyOfPropertyChange(() => ChangeManagement);
            }
        }

        /// <summary>
        /// Returns true when the tracked formula changes mark prices as dirty, or when any included
        /// sub-product reports a changed overlay price. ChangeManagement and IncludedSubProducts
        /// must be non-null, or a NullReferenceException is thrown.
        /// </summary>
        public bool HasChangedPrices()
        {
            return ChangeManagement.FormulaChanges.IsDirty(SingleFormulaChanges.Prices) ||
                   IncludedSubProducts.Any(x => x.OverlayPriceChanged);
        }

        public virtual ListIngredientsSettings ListIngredientsSettings
        {
            get => _listIngredientsSettings;
            set
            {
                if(Equals(_listIngredientsSettings, value))
                    return;
                _listIngredientsSettings = value;
                NotifyOfPropertyChange(() =>ListIngredientsSettings);
            }
        }

        /// <summary>
        /// Returns null when no settings are assigned. Otherwise it returns a possibly empty list
        /// of the setting values whose collection holds at least one entry flagged
        /// UseForOptimization that has at least one detail row with a constraint.
        /// </summary>
        public List<ListIngredientsSettingValue> ListIngredientsSettingValuesForOptimization()
        {
            var ingredientSettings = ListIngredientsSettings;
            if (ingredientSettings == null)
                return null;

            var settingValuesForOptimization = ingredientSettings
                .Where(x => x.Collection.Any(b => b.Settings.UseForOptimization && b.Details.DetailRows.Any(a => a.HasConstraint())))
                .ToList();

            return settingValuesForOptimization;
        }

        /// <summary>
        /// Equals on a List compares references, so assigning a new list with the same contents
        /// still notifies, while adding or removing items in place raises nothing.
        /// </summary>
        [JsonIgnore]
        public List<DeclarationConstraintSet> DeclarationConstraintSets
        {
            get => _declarationConstraintSets;
            set
            {
                if (Equals(_declarationConstraintSets, value))
                    return;
                _declarationConstraintSets = value;
                NotifyOfPropertyChange(() => DeclarationConstraintSets);
            }
        }

        public virtual RecipeDeclarationSettings RecipeDeclarationSettings
        {
            get => _recipeDeclarationSettings;
            set
            {
                if (Equals(_recipeDeclarationSettings, value))
                    return;
                _recipeDeclarationSettings = value;
                NotifyOfPropertyChange(() => RecipeDeclarationSettings);
            }
        }

        /// <summary>
        /// The setter also raises SwingUseConstraints, which is derived from this flag, so bindings
        /// on that property refresh together with it.
        /// </summary>
        public virtual bool FormulaSwingUseConstraints
        {
            get => _formulaSwingUseConstraints;
            set
            {
                if (_formulaSwingUseConstraints == value)
                    return;
                _formulaSwingUseConstraints = value;
                NotifyOfPropertyChange(() => SwingUseConstraints);
                NotifyOfPropertyChange(() => FormulaSwingUseConstraints);
            }
        }

        public virtual SwingConstraints SwingConstraints
        {
            get => _swingConstraints;
            set
            {
                if (Equals(_swingConstraints, value))
                    return;
                _swingConstraints = value;
                NotifyOfPropertyChange(() => SwingConstraints);
            }
        }

        /// <summary>
        /// A null swing period is distinct from zero, and the Equals check treats null and null as
        /// unchanged.
        /// </summary>
        public virtual int? SwingPeriod
        {
            get => _swingPeriod;
            set
            {
                if (Equals(_swingPeriod, value))
                    return;
                _swingPeriod = value;
                NotifyOfPropertyChange(() => SwingPeriod);
            }
        }

        /// <summary>
        /// Replacing the whole collection raises a change, but editing entries inside the existing
        /// collection does not go through this setter.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_LibraryValues")]
        [RefMapId(152)]
        public LibraryValueCollection LibraryValues
        {
            get => _libraryValues;
            set
            {
                if (Equals(_libraryValues, value))
                    return;
                _libraryValues = value;
                NotifyOfPropertyChange(() => LibraryValues);
            }
        }

        [DatabaseField]
        [RefMapId(223)]
        public LinkValueCollection LinkValues
        {
            get => _linkValues;
            set
            {
                if (Equals(_linkValues, value))
                    return;
                _linkValues = value;
                NotifyOfPropertyChange(() => LinkValues);
            }
        }

        /// <summary>
        /// Null when no Site is assigned, because of the null-conditional access.
        /// </summary>
        [JsonIgnore]
        [IncludeInAutogenerateCodePluginRequest("Site")]
        public string SiteCode => Site?.Code;

        /// <summary>
        /// A CustomerId of -1 gives an empty string rather than a code, which matches the General
        /// case in CustomerPermissionVersionName. Otherwise the result is the customer's code, or
        /// null when no Customer is resolved.
        /// </summary>
        [JsonIgnore]
        [IncludeInAutogenerateCodePluginRequest("Customer")]
        public string CustomerCode => CustomerId == -1 ? string.Empty : Customer?.Code;

        [JsonIgnore]
        [IncludeInAutogenerateCodePluginRequest("AnimalType")]
        public string AnimalTypeCode => AnimalType?.Code;

        public virtual ListPushPullFramework PushPullFramework
        {
            get => _pushPullFramework;
            set
            {
                if (Equals(_pushPullFramework, value))
                    return;
                _pushPullFramework = value;
                NotifyOfPropertyChange(() => PushPullFramework);
            }
        }

        /// <summary>
        /// Change detection compares the list reference, so callers must assign a new list for
        /// listeners to see changes to the ids.
        /// </summary>
        public List<int> UncommittedPullCommandIds
        {
            get => _uncommittedPullCommandIds;
            set
            {
                if (Equals(_uncommittedPullCommandIds, value))
                    return;
                _uncommittedPullCommandIds = value;
                NotifyOfPropertyChange(() => UncommittedPullCommandIds);
            }
        }

        public virtual MainMaterialInfoCollection MainMaterialInfos
        {
            get => _mainMaterialInfos;
            set
            {
                if (Equals(_mainMaterialInfos, value))
                    return;
                _mainMaterialInfos = value;
                NotifyOfPropertyChange(() => MainMaterialInfos);
            }
        }

        public virtual ListRecipe ReferenceRecipe
        {
            get => _referenceRecipe;
            set
            {
                if (Equals(_referenceRecipe, value))
                    return;
                _referenceRecipe = value;
                NotifyOfPropertyChange(() => ReferenceRecipe);
            }
        }

        /// <summary>
        /// A plain runtime flag with change notification and no serialization attribute of its own.
        /// </summary>
        public bool SkipAnalysisSubEntityLogic
        {
            get => _skipAnalysisSubEntityLogic;
            set
            {
                if (_skipAnalysisSubEntityLogic == value)
                    return;
                _skipAnalysisSubEntityLogic = value;
                NotifyOfPropertyChange(() => SkipAnalysisSubEntityLogic);
            }
        }

        /// <summary>
        /// The result keeps the order of ParameterValues, not the order of selectedIds, and
        /// duplicate ids produce no duplicate entries. selectedIds is only read when
        /// ParameterValues is not null, and each Contains call scans the whole list.
        /// </summary>
        private ParameterValueCollection GetSelectedParameters(List<int> selectedIds) => 
            new ParameterValueCollection(ParameterValues?.Where(x => selectedIds.Contains(x.ParameterId)));

        /// <summary>
        /// Keyed by an int id. As with the other collection properties, only assigning a different
        /// dictionary instance raises a change.
        /// </summary>
        public Dictionary<int, IngredientDeclarationInfo> IngredientDeclarationInfo
        {
            get => _ingredientDeclarationInfo;
            set
            {
                if (Equals(_ingredientDeclarationInfo, value))
                    return;
                _ingredientDeclarationInfo = value;
                NotifyOfPropertyChange(() => IngredientDeclarationInfo);
            }
        }

        /// <summary>
        /// The setter also raises SensitivityData, because that property falls back to this value
        /// whenever FormulaDimension supplies none.
        /// </summary>
        [DatabaseField]
        [FieldToken("Field_SensitivityData")]
        [RefMapIgnore]
        [RowModelIgnore]
        public SensitivityData FormulaSensitivityData
        {
            get => _formulaSensitivityData;
            set
            {
                if (Equals(_formulaSensitivityData, value))
                    return;
                _formulaSensitivityData = value;
                NotifyOfPropertyChange(() => SensitivityData);
                NotifyOfPropertyChange(() => FormulaSensitivityData);
            }
        }

        // If this property is uses a FormulaDimension, then this property will be a reference to FormulaDimension.SensitivityData
        [JsonIgnore]
        public SensitivityData SensitivityData
        {
            // The dimension's data wins whenever it is non-null. A dimension whose SensitivityData
            // is null falls through to the formula's own data.
            get
            {
                return FormulaDimension?.SensitivityData ?? FormulaSensitivityData;
            }
            // The new value is compared with the effective value, not with the stored field. For
            // example, if a dimension exists with null data and the formula holds X, then
            // assigning X returns early and nothing is written to the dimension.
            set
            {
                if (Equals(SensitivityData, value))
                    return;

                // When a dimension exists, the value goes only to the dimension and
                // FormulaSensitivityData stays untouched, so the two can differ afterwards.
                if (FormulaDimension != null)
                {
                    FormulaDimension.SensitivityData = value;
                }
                else
                {
                    FormulaSensitivityData = value;
                }

                // On the path without a dimension, FormulaSensitivityData's setter has already
                // raised SensitivityData, so listeners receive it from both setters.
                NotifyOfPropertyChange(() => SensitivityData);
            }
        }

        public bool HasMaterialsWithoutPermission
        {
            get => _hasMaterialsWithoutPermission;
            set
            {
                if (_hasMaterialsWithoutPermission == value)
                    return;
                _hasMaterialsWithoutPermission = value;
                NotifyOfPropertyChange(() => HasMaterialsWithoutPermission);
            }
        }

        /// <summary>
        /// Always false at this level. The property is virtual so that subtypes with historical
        /// prices can override it.
        /// </summary>
        [JsonIgnore]
        public virtual bool HasHistoricalPrice => false;

        /// <summary>
        /// Marked JsonIgnore, so this map exists only in memory and must be rebuilt after
        /// deserialization.
        /// </summary>
        [JsonIgnore]
        public Dictionary<string, int> ProductIdByIngredientSiteKey
        {
            get => _productIdByIngredientSiteKey;
            set
            {
                if (Equals(_productIdByIngredientSiteKey, value))
                    return;
                _productIdByIngredientSiteKey = value;
                NotifyOfPropertyChange(() => ProductIdByIngredientSiteKey);
            }
        }

        /// <summary>
        /// Nullable, so it has three states, and a change between null and false is detected as a
        /// change by Equals.
        /// </summary>
        public virtual bool? IgnoreIngredientRehydrationFactor
        {
            get => _ignoreIngredientRehydrationFactor;
            set
            {
                if (Equals(_ignoreIngredientRehydrationFactor, value))
                    return;
                _ignoreIngredientRehydrationFactor = value;
                NotifyOfPropertyChange(() => IgnoreIngredientRehydrationFactor);
            }
        }

        /// <summary>
        /// The setter raises Status first, because Status is looked up from this id on every read.
        /// </summary>
        [DatabaseField]
        [AlwaysAvailableField]
        [FieldToken("Field_Status")]
        public virtual int? StatusId
        {
            get => _statusId;
            set
            {
                if (Equals(_statusId, value))
                    return;
                _statusId = value;
                NotifyOfPropertyChange(() => Status);
                NotifyOfPropertyChange(() => StatusId);
            }
        }

        /// <summary>
        /// Resolved on every read from StatusId through GetListObject, and marked JsonIgnore so
        /// that only the id is persisted.
        /// </summary>
        [JsonIgnore]
        [OverviewField(15, new[] { "DescriptionOrNoDescription" })]
        [LookupEditField(14, new[] { "DescriptionOrNoDescription" })]
        [FieldToken("Field_Status")]
        public virtual ListStatus Status => GetListObject<ListStatus>(StatusId);

        /// <summary>
        /// The backing field is _isLiquidRecipe, and notification uses the string overload with
        /// nameof instead of an expression, which produces the same property name.
        /// </summary>
        public virtual bool LiquidRecipe
        {
            get => _isLiquidRecipe;
            set
            {
                if (_isLiquidRecipe == value)
                    return;
                _isLiquidRecipe = value;
                NotifyOfPropertyChange(nameof(LiquidRecipe));
            }
        }
    }
}
