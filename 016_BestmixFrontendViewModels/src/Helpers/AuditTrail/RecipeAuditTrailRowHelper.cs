/*
 * Builds the rows for the recipe audit-trail history grids from one AuditRecord of recipe changes,
 * with one public method per change category (general information, composition, the constraint
 * kinds, analysis, parameters, swing, declaration, list of ingredients, production parameters,
 * parameter settings, allergens and claims). Each method first checks an ApplicationSettings
 * switch, and usually a permission flag, and returns an empty list when either is off. It then
 * walks that category's change list, resolves the referenced entities through
 * _apiClient.ListObjectCache, and skips changes whose entity is not found. It turns each
 * JSON-serialized OldValue/NewValue into a display value using unit converters, translated enum
 * tokens or cache lookups. The injected _recipe is shared state for every method: it is compared
 * with the audited recipe to fill the sub-recipe column, and it supplies descriptions, images, the
 * percentual flag and scaling factors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe;
using Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Bestmix.Domain.TranslateTokens;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Bestmix.Frontend.ViewModels.Helpers.Swing;
using Newtonsoft.Json;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Blobs.Common;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail;

public class RecipeAuditTrailRowHelper
{
    /// <summary>
    /// Recipe currently loaded in the view. IsSubRecipe compares its Id with the audited recipe.
    /// GetEntityDescription searches its MaterialConstraints and Composition. It is also the source
    /// of the percentual flag and of the factor calculations used to scale composition and
    /// constraint values.
    /// </summary>
    private readonly Recipe _recipe;
    private readonly ApplicationSettings _applicationSettings;
    private readonly FormulaTranslatedEnumHelper _translatedEnumHelper;
    private readonly UnitConverterComposition _unitCompositionConverter;
    private readonly UnitConverterNutrient _unitConverterNutrient;
    private readonly ParameterValueHelper _parameterValueHelper;
    private readonly RecipeSwingVisualValueHelper _swingVisualValueHelper;
    /// <summary>
    /// Weight/volume/other converter. In this class it is read only by GetAllergenRows, to convert
    /// allergen values into the user's unit system.
    /// </summary>
    private UnitConverterWeightOrVolumeOrOther _unitConverterWeight;
    private readonly INorrorelApiClient _apiClient;
    private readonly INorrorelClientContext _clientContext;

    /// <summary>
    /// Stores every dependency as given, without checks. The same instance can be used for any
    /// number of audit records, because the row methods keep no state between calls.
    /// </summary>
    public RecipeAuditTrailRowHelper(Recipe recipe, ApplicationSettings applicationSettings, FormulaTranslatedEnumHelper translatedEnumHelper, UnitConverterComposition unitCompositionConverter, UnitConverterNutrient unitConverterNutrient, ParameterValueHelper parameterValueHelper, RecipeSwingVisualValueHelper swingVisualValueHelper, UnitConverterWeightOrVolumeOrOther unitConverterWeight, INorrorelApiClient apiClient, INorrorelClientContext clientContext)
    {
        _recipe = recipe;
        _applicationSettings = applicationSettings;
        _translatedEnumHelper = translatedEnumHelper;
        _unitCompositionConverter = unitCompositionConverter;
        _unitConverterNutrient = unitConverterNutrient;
        _parameterValueHelper = parameterValueHelper;
        _swingVisualValueHelper = swingVisualValueHelper;
        _unitConverterWeight = unitConverterWeight;
        _apiClient = apiClient;
        _clientContext = clientContext;
    }

    /// <summary>
    /// Produces one row per general-information change. The identity columns (code, description,
    /// site, customer, version) describe the recipe named by each change's own RecipeId, not the
    /// audited record's entity.
    /// </summary>
    public List<AuditTrailGeneralInformationHistoryGridDataRow> GetGeneralInformationRows(AuditRecord<AuditRecipeChanges> auditRecord)
    {
        List<AuditTrailGeneralInformationHistoryGridDataRow> result = new();

        // When the general-information audit setting is off, nothing is shown and the cache is
        // never touched.
        if (!_applicationSettings.RecipeAuditTrailGeneralInformation)
        {
            return result;
        }

        // The recipe the audit record belongs to. Every row passes it to GetSubRecipeDisplayName,
        // so rows show its display value when it differs from _recipe and null when it is _recipe
        // itself.
        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeGeneralInformationChange generalInformationChange in auditRecord.Changes.GeneralInformationChanges)
        {
            // A change whose recipe cannot be found in the cache produces no row, so the grid can
            // have fewer rows than there are changes.
            ListRecipe? recordRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(generalInformationChange.RecipeId, true);
            if (recordRecipe == null)
            {
                continue;
            }

            // Field is the translated display token of the enum member named by FieldName. An
            // unknown name yields null here, but the switch below throws for it anyway.
            AuditTrailGeneralInformationHistoryGridDataRow row = new()
            {
                Code = recordRecipe.Code,
                Description = GetEntityDescription(recordRecipe),
                ExtendedDescription = recordRecipe.ExtendedDescriptionText,
                Site = recordRecipe.Site?.DescriptionText,
                Customer = recordRecipe.Customer?.DescriptionText,
                Version = recordRecipe.Version,
                Field = NorrorelEnum.GetByName<AuditRecipeGeneralInformationChangeField>(generalInformationChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe)
            };

            // FieldName decides how the JSON-serialized OldValue/NewValue strings are deserialized
            // and which DataType the grid uses to render them. An unrecognised field name reaches
            // the default branch and throws ArgumentOutOfRangeException, which aborts the whole
            // call instead of only skipping the row.
            switch (generalInformationChange.FieldName)
            {
                case nameof(AuditRecipeGeneralInformationChangeField.Code):
                {
                    row.DataType = NorrorelDataType.Text;
                    // A null OldValue or NewValue, for example one side with no value, stays null
                    // through the null-conditional call rather than failing deserialization.
                    row.VisualOldValue = generalInformationChange.OldValue?.FromJson<string>();
                    row.VisualNewValue = generalInformationChange.NewValue?.FromJson<string>();

                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Description):
                case nameof(AuditRecipeGeneralInformationChangeField.ExtendedDescription):
                case nameof(AuditRecipeGeneralInformationChangeField.VersionInformation):
                {
                    // These three fields are stored as serialized MultiLanguageText objects, so
                    // the grid receives the whole object and picks the language itself.
                    row.DataType = NorrorelDataType.MultiLanguageText;
                    row.VisualOldValue = generalInformationChange.OldValue?.FromJson<MultiLanguageText>();
                    row.VisualNewValue = generalInformationChange.NewValue?.FromJson<MultiLanguageText>();

                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Folder):
                {
                    // Foreign-key fields store only the referenced id. SetFkValues resolves that
                    // id against the given list-object type and shows the entity's description.
                    SetFkValues(typeof(ListFolder));
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Site):
                {
                    SetFkValues(typeof(ListSite));
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Template):
                {
                    SetFkValues(typeof(ListRecipeTemplate));
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.AnimalType):
                {
                    SetFkValues(typeof(ListAnimalType));
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Status):
                {
                    // Passing true shows the entity's display token (its DisplayToken translated
                    // value) instead of its description.
                    SetFkValues(typeof(ListStatus), true);
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.CopiedFrom):
                {
                    SetFkValues(typeof(ListRecipe), true);
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Article):
                {
                    SetFkValues(typeof(ListArticle), true);
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.PushPullFramework):
                {
                    SetFkValues(typeof(ListPushPullFramework), true);
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.CustomerInfoForReport):
                {
                    SetFkValues(typeof(ListCustomer));
                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.Sequence):
                {
                    // Sequence is stored as a nullable int and rendered as an integer column.
                    row.DataType = NorrorelDataType.NumericInt;
                    row.VisualOldValue = generalInformationChange.OldValue?.FromJson<int?>();
                    row.VisualNewValue = generalInformationChange.NewValue?.FromJson<int?>();

                    break;
                }
                case nameof(AuditRecipeGeneralInformationChangeField.DefaultVersion):
                {
                    row.DataType = NorrorelDataType.Bool;
                    row.VisualOldValue = generalInformationChange.OldValue?.FromJson<bool?>();
                    row.VisualNewValue = generalInformationChange.NewValue?.FromJson<bool?>();

                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            // The row is added only after the switch has filled DataType and both visual values.
            // An exception in the switch therefore leaves no half-filled row behind.
            result.Add(row);

            // Local function declared after its uses, which C# allows. It captures the current
            // iteration's generalInformationChange and row. Example: OldValue "12" gives id 12,
            // Get(typeof(ListFolder), 12, true) is called, and the folder's
            // DescriptionOrNoDescription becomes VisualOldValue. A null or JSON-null side yields
            // no id and a null display value.
            void SetFkValues(Type fkType, bool showDisplayValue = false)
            {
                int? oldValueId = generalInformationChange.OldValue?.FromJson<int?>();
                int? newValueId = generalInformationChange.NewValue?.FromJson<int?>();

                // The cache result is cast to IListObjectWithCodeDesc, so any fkType passed in
                // must be a list type that implements it, or the cast throws InvalidCastException.
                IListObjectWithCodeDesc? oldValueEntity = oldValueId.HasValue ? (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(fkType, oldValueId.Value, true) : null;
                IListObjectWithCodeDesc? newValueEntity = newValueId.HasValue ? (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(fkType, newValueId.Value, true) : null;

                row.DataType = NorrorelDataType.Text;
                row.VisualOldValue = showDisplayValue ? oldValueEntity?.DisplayToken.TokenTranslatedValue : oldValueEntity?.DescriptionOrNoDescription;
                row.VisualNewValue = showDisplayValue ? newValueEntity?.DisplayToken.TokenTranslatedValue : newValueEntity?.DescriptionOrNoDescription;
            }
        }

        return result;
    }

    /// <summary>
    /// Produces one row per material-constraint change. Rows are gated by the material-constraints
    /// setting and by the composition permission together.
    /// </summary>
    public List<AuditTrailMaterialConstraintsHistoryGridDataRow> GetMaterialConstraintsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasCompositionPermission)
    {
        List<AuditTrailMaterialConstraintsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailMaterialConstraints
            || !hasCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeMaterialConstraintChange materialConstraintChange in auditRecord.Changes.MaterialConstraintChanges)
        {
            // MaterialTypeName selects the domain type, whose ListObjectType is the runtime type
            // asked from the cache. This lets one change list hold different kinds of materials.
            NorrorelDomainType materialDomainType = NorrorelDomainType.GetByName(materialConstraintChange.MaterialTypeName);
            IListObjectWithCodeDesc? materialListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(materialDomainType.ListObjectType, materialConstraintChange.MaterialId, false);

            // When the change recorded the product id at save time, that product is loaded so the
            // Version column shows the version as saved. The row falls back to the material's
            // current version only when this is absent.
            IHasVersion? materialAtSave = materialConstraintChange.ProductIdAtSave.HasValue ? (IHasVersion?)_apiClient.ListObjectCache.Get(BestmixDomainType.Product.ListObjectType, materialConstraintChange.ProductIdAtSave.Value, false) : null;

            // The stored constraint-type name is rewritten before the enum lookup. When the
            // audited recipe is not _recipe it goes through
            // SharedFormulaHelper.ConvertAmount2AmountRecipe, otherwise through
            // ConvertAmountRecipe2Amount. The resulting type drives both the value factor and the
            // type label.
            BestmixFormulaMaterialConstraintType? oldConstraintType = NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(
                IsSubRecipe(fetchedRecipe) ? SharedFormulaHelper.ConvertAmount2AmountRecipe(materialConstraintChange.OldConstraintTypeName) : SharedFormulaHelper.ConvertAmountRecipe2Amount(materialConstraintChange.OldConstraintTypeName)
            );
            BestmixFormulaMaterialConstraintType? newConstraintType = NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(
                IsSubRecipe(fetchedRecipe) ? SharedFormulaHelper.ConvertAmount2AmountRecipe(materialConstraintChange.NewConstraintTypeName) : SharedFormulaHelper.ConvertAmountRecipe2Amount(materialConstraintChange.NewConstraintTypeName)
            );

            // The check comes after the constraint-type conversion, so IsSubRecipe(fetchedRecipe)
            // runs even for changes that end up skipped.
            if (materialListObjectWithCodeDesc == null)
            {
                continue;
            }

            AuditTrailMaterialConstraintsHistoryGridDataRow row = new()
            {
                Image = FormulaMaterialImageHelper.GetImage(_recipe, materialListObjectWithCodeDesc),
                Code = materialListObjectWithCodeDesc.Code,
                Description = GetEntityDescription(materialListObjectWithCodeDesc),
                ExtendedDescription = materialListObjectWithCodeDesc.ExtendedDescriptionText,
                Site = (materialListObjectWithCodeDesc as IHasSite)?.Site?.DescriptionText,
                Customer = (materialListObjectWithCodeDesc as IHasCustomer)?.Customer?.DescriptionText,
                Version = materialAtSave?.DisplayVersion ?? (materialListObjectWithCodeDesc as IHasVersion)?.DisplayVersion,
                Field = NorrorelEnum.GetByName<AuditRecipeMaterialConstraintChangeField>(materialConstraintChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                DataType = GetDataType(materialConstraintChange.FieldName),
                VisualOldValue = GetVisualValue(materialConstraintChange.FieldName, materialConstraintChange.OldValue, oldConstraintType),
                VisualNewValue = GetVisualValue(materialConstraintChange.FieldName, materialConstraintChange.NewValue, newConstraintType),
                OldType = GetConstraintTypeDisplayToken(oldConstraintType?.Name),
                NewType = GetConstraintTypeDisplayToken(newConstraintType?.Name),
                Action = materialConstraintChange.ActionName,
                SubItem = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = materialConstraintChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(materialConstraintChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null
            };

            result.Add(row);
        }

        return result;

        // Converts one serialized side according to the field. Use is a bool. Threshold, Capacity
        // and RoundingFactor go from base to the composition unit system. Minimum/Maximum/limit
        // fields are multiplied by the recipe's constraint factor. LimitType is an id resolved to
        // its description, and a missing id gives an empty string. Any other field name throws
        // ArgumentException.
        object? GetVisualValue(string fieldName, string value, BestmixFormulaMaterialConstraintType? constraintType)
        {
            switch (fieldName)
            {
                case nameof(AuditRecipeMaterialConstraintChangeField.Use):
                {
                    return value.FromJson<bool?>();
                }
                case nameof(AuditRecipeMaterialConstraintChangeField.Threshold):
                case nameof(AuditRecipeMaterialConstraintChangeField.Capacity):
                case nameof(AuditRecipeMaterialConstraintChangeField.RoundingFactor):
                {
                    double? persistedValue = value.FromJson<double?>();
                    return _unitCompositionConverter.ConvertValueFromBaseToUnitSystem(persistedValue);
                }
                case nameof(AuditRecipeMaterialConstraintChangeField.Minimum):
                case nameof(AuditRecipeMaterialConstraintChangeField.Maximum):
                case nameof(AuditRecipeMaterialConstraintChangeField.LowerLimit):
                case nameof(AuditRecipeMaterialConstraintChangeField.UpperLimit):
                case nameof(AuditRecipeMaterialConstraintChangeField.RootMinimum):
                case nameof(AuditRecipeMaterialConstraintChangeField.RootMaximum):
                {
                    double? persistedValue = value.FromJson<double?>();
                    // The factor depends on _recipe and on the side's constraint type, so old and
                    // new values of one row can be scaled differently when the type changed. For a
                    // returned factor of 100, a stored 0.05 displays as 5. A null persisted value
                    // stays null.
                    return persistedValue * FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(_recipe, _recipe, constraintType, _unitCompositionConverter, _unitConverterNutrient);
                }
                case nameof(AuditRecipeMaterialConstraintChangeField.LimitType):
                {
                    int? limitTypeId = value.FromJson<int?>();
                    // A stored limit type whose id is not found in the cache gives null, while a
                    // side with no id gives string.Empty.
                    return limitTypeId.HasValue ? _apiClient.ListObjectCache.Get<ListLimitType>(limitTypeId.Value, true)?.DescriptionOrNoDescription : string.Empty;
                }
                default:
                {
                    throw new ArgumentException();
                }
            }
        }

        // Must agree with GetVisualValue's result types: Use gives Bool, LimitType gives Text, and
        // every other field, all of them doubles, gives Numeric.
        NorrorelDataType GetDataType(string fieldName)
        {
            return fieldName switch
            {
                nameof(AuditRecipeMaterialConstraintChangeField.Use) => NorrorelDataType.Bool,
                nameof(AuditRecipeMaterialConstraintChangeField.LimitType) => NorrorelDataType.Text,
                _ => NorrorelDataType.Numeric
            };
        }

        // Looks up the translated variant of the constraint type through the static
        // TranslatedEnumTracker, keyed by _translatedEnumHelper.Token. It returns null when the
        // name is null or not found, so a failed enum lookup above shows an empty type.
        NorrorelTranslateToken? GetConstraintTypeDisplayToken(string constraintTypeName)
        {
            BestmixFormulaMaterialConstraintType? translatedConstraintType = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(_translatedEnumHelper.Token, constraintTypeName);
            return translatedConstraintType?.DisplayToken;
        }
    }

    /// <summary>
    /// Produces one row per composition change, with old/new amount type and amount. Gated by the
    /// composition setting and the composition permission.
    /// </summary>
    public List<AuditTrailRecipeCompositionHistoryGridDataRow> GetCompositionRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasCompositionPermission)
    {
        List<AuditTrailRecipeCompositionHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailComposition
            || !hasCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeCompositionChange compositionChange in auditRecord.Changes.CompositionChanges)
        {
            NorrorelDomainType materialDomainType = NorrorelDomainType.GetByName(compositionChange.MaterialTypeName);

            // The third argument here is false, unlike the recipe and dimension lookups, which
            // pass true.
            IListObjectWithCodeDesc? materialListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(materialDomainType.ListObjectType, compositionChange.MaterialId, false);

            IHasVersion? materialAtSave = compositionChange.ProductIdAtSave.HasValue ? (IHasVersion?)_apiClient.ListObjectCache.Get(BestmixDomainType.Product.ListObjectType, compositionChange.ProductIdAtSave.Value, false) : null;

            if (materialListObjectWithCodeDesc == null)
            {
                continue;
            }

            // Field is computed once because GetVisualValue uses it. A FieldName that does not
            // match an AuditRecipeCompositionChangeField member gives null, which selects the
            // unit-converted path below.
            string? field = NorrorelEnum.GetByName<AuditRecipeCompositionChangeField>(compositionChange.FieldName)?.DisplayToken.TokenTranslatedValue;

            AuditTrailRecipeCompositionHistoryGridDataRow row = new()
            {
                Image = FormulaMaterialImageHelper.GetImage(_recipe, materialListObjectWithCodeDesc),
                Code = materialListObjectWithCodeDesc.Code,
                Description = GetEntityDescription(materialListObjectWithCodeDesc),
                ExtendedDescription = materialListObjectWithCodeDesc.ExtendedDescriptionText,
                Site = (materialListObjectWithCodeDesc as IHasSite)?.Site?.DescriptionText,
                Customer = (materialListObjectWithCodeDesc as IHasCustomer)?.Customer?.DescriptionText,
                Version = materialAtSave?.DisplayVersion ?? (materialListObjectWithCodeDesc as IHasVersion)?.DisplayVersion,
                OldType = GetType(compositionChange.OldTypeName),
                NewType = GetType(compositionChange.NewTypeName),
                Field = field,
                VisualOldValue = GetVisualValue(compositionChange.OldTypeName, compositionChange.OldValue, field),
                VisualNewValue = GetVisualValue(compositionChange.NewTypeName, compositionChange.NewValue, field),
                Action = compositionChange.ActionName,
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = compositionChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(compositionChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null
            };

            result.Add(row);
        }

        return result;

        // Maps a stored amount-base name to the label matching the current recipe's mode. On a
        // percentual recipe Absolute/AbsoluteMain become Percentage/PercentageMain, and on an
        // absolute recipe the reverse happens. These swap branches return the counterpart member's
        // Name, while every other case returns the translated display text of the stored member,
        // or null for an unknown name.
        string? GetType(string typeName)
        {
            string? displayToken = typeName switch
            {
                nameof(BestmixAmountBase.Absolute) when _recipe is { IsPercentual: true } => BestmixAmountBase.Percentage.Name,
                nameof(BestmixAmountBase.AbsoluteMain) when _recipe is { IsPercentual: true } => BestmixAmountBase.PercentageMain.Name,
                nameof(BestmixAmountBase.Percentage) when _recipe is { IsPercentual: false } => BestmixAmountBase.Absolute.Name,
                nameof(BestmixAmountBase.PercentageMain) when _recipe is { IsPercentual: false } => BestmixAmountBase.AbsoluteMain.Name,
                _ => NorrorelEnum.GetByName<BestmixAmountBase>(typeName)?.DisplayToken.TokenTranslatedValue
            };

            return displayToken;
        }

        // A side with a null type name has no value to show and returns null. With no field and an
        // absolute recipe, the value goes through ApplyFactor100 and then the composition unit
        // conversion. In every other case the stored fraction is multiplied by 100, e.g. 0.25
        // shows as 25.
        object? GetVisualValue(string typeName, string value, string? field)
        {
            if (typeName == null!)
            {
                return null;
            }

            return field == null && _recipe.IsPercentual == false
                ? _unitCompositionConverter.ConvertValueFromBaseToUnitSystem(FormulaCompositionDisplayHelper.ApplyFactor100(_recipe, _recipe, value.FromJson<double?>(), true))
                : value.FromJson<double?>() * 100;
        }
    }

    /// <summary>
    /// Returns null for changes on the current recipe itself, so the sub-recipe column stays empty.
    /// Otherwise it returns the audited recipe's display value.
    /// </summary>
    private string? GetSubRecipeDisplayName(ListRecipe? recordRecipe)
    {
        if (!IsSubRecipe(recordRecipe))
        {
            return null;
        }

        return recordRecipe!.DisplayValue;
    }

    /// <summary>
    /// Compares only the Ids of the audited recipe and _recipe. The argument is dereferenced
    /// directly, so a null recipe from the cache throws NullReferenceException here and in every
    /// caller.
    /// </summary>
    private bool IsSubRecipe(ListRecipe? recordRecipe) => !(recordRecipe!.Id == _recipe.Id);

    /// <summary>
    /// Produces one row per main-material-constraint change. These changes carry both a material
    /// and the formula that holds the constraint, and the formula fills the sub-recipe columns
    /// instead of GetSubRecipeDisplayName.
    /// </summary>
    public List<AuditTrailMainMaterialConstraintsHistoryGridDataRow> GetMainMaterialConstraintsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasCompositionPermission)
    {
        List<AuditTrailMainMaterialConstraintsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailMaterialConstraints
            || !hasCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeMainMaterialConstraintChange mainMaterialConstraintChange in auditRecord.Changes.MainMaterialConstraintChanges)
        {
            NorrorelDomainType materialDomainType = NorrorelDomainType.GetByName(mainMaterialConstraintChange.MaterialTypeName);
            IListObjectWithCodeDesc? materialListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(materialDomainType.ListObjectType, mainMaterialConstraintChange.MaterialId, false);

            // FormulaTypeName is resolved like the material type, so the holding formula can be
            // any list type known to NorrorelDomainType.
            NorrorelDomainType formulaDomainType = NorrorelDomainType.GetByName(mainMaterialConstraintChange.FormulaTypeName);
            IListObjectWithCodeDesc? formulaListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(formulaDomainType.ListObjectType, mainMaterialConstraintChange.FormulaId, false);

            BestmixFormulaMaterialConstraintType oldConstraintType = NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(mainMaterialConstraintChange.OldConstraintTypeName);
            BestmixFormulaMaterialConstraintType newConstraintType = NorrorelEnum.GetByName<BestmixFormulaMaterialConstraintType>(mainMaterialConstraintChange.NewConstraintTypeName);

            // A row needs both the material and its formula, and a change is skipped when either
            // is missing from the cache.
            if (materialListObjectWithCodeDesc == null
                || formulaListObjectWithCodeDesc == null)
            {
                continue;
            }

            string? field = NorrorelEnum.GetByName<AuditRecipeMainMaterialConstraintChangeField>(mainMaterialConstraintChange.FieldName)?.DisplayToken.TokenTranslatedValue;

            AuditTrailMainMaterialConstraintsHistoryGridDataRow row = new()
            {
                Image = FormulaMaterialImageHelper.GetImage(_recipe, materialListObjectWithCodeDesc),
                Code = materialListObjectWithCodeDesc.Code,
                Description = GetEntityDescription(materialListObjectWithCodeDesc),
                ExtendedDescription = materialListObjectWithCodeDesc.ExtendedDescriptionText,
                Site = (materialListObjectWithCodeDesc as IHasSite)?.Site?.DescriptionText,
                Customer = (materialListObjectWithCodeDesc as IHasCustomer)?.Customer?.DescriptionText,
                Dimension = mainMaterialConstraintChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(mainMaterialConstraintChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                SubRecipe = formulaListObjectWithCodeDesc.DisplayValue,
                SubRecipeExtendedDescription = formulaListObjectWithCodeDesc.ExtendedDescriptionText,
                Field = field,
                VisualOldValue = GetVisualValue(mainMaterialConstraintChange.OldValue, oldConstraintType),
                VisualNewValue = GetVisualValue(mainMaterialConstraintChange.NewValue, newConstraintType),
                OldType = GetConstraintTypeDisplayToken(oldConstraintType?.Name),
                NewType = GetConstraintTypeDisplayToken(newConstraintType?.Name)
            };

            result.Add(row);
        }

        return result;

        // Scales the stored double by the factor computed from _recipe and the side's constraint
        // type. A null stored value gives null.
        double? GetVisualValue(string value, BestmixFormulaMaterialConstraintType constraintType)
        {
            double? persistedValue = value.FromJson<double?>();
            double? factor100 = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(_recipe, _recipe, constraintType, _unitCompositionConverter, _unitConverterNutrient);

            return persistedValue * factor100;
        }

        // Same lookup as in GetMaterialConstraintsRows, keyed by the general token of
        // _translatedEnumHelper.
        NorrorelTranslateToken? GetConstraintTypeDisplayToken(string constraintTypeName)
        {
            BestmixFormulaMaterialConstraintType? translatedConstraintType = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedFormulaMaterialConstraintType(_translatedEnumHelper.Token, constraintTypeName);
            return translatedConstraintType?.DisplayToken;
        }
    }

    /// <summary>
    /// Produces one row per consolidated material-constraint change. Gated by the
    /// material-constraints setting and by the dedicated consolidated-composition permission.
    /// </summary>
    public List<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow> GetConsolidatedMaterialConstraintsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasConsolidatedCompositionPermission)
    {
        List<AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailMaterialConstraints
            || !hasConsolidatedCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeConsolidatedMaterialConstraintChange consolidatedMaterialConstraintChange in auditRecord.Changes.ConsolidatedMaterialConstraintChanges)
        {
            NorrorelDomainType materialDomainType = NorrorelDomainType.GetByName(consolidatedMaterialConstraintChange.MaterialTypeName);
            IListObjectWithCodeDesc? materialListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(materialDomainType.ListObjectType, consolidatedMaterialConstraintChange.MaterialId, false);

            // Consolidated changes use their own constraint-type enum and pass it straight to the
            // factor calculation, with no sub-recipe name conversion.
            BestmixFormulaConsolidatedMaterialConstraintType oldConstraintType = NorrorelEnum.GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(consolidatedMaterialConstraintChange.OldConstraintTypeName);
            BestmixFormulaConsolidatedMaterialConstraintType newConstraintType = NorrorelEnum.GetByName<BestmixFormulaConsolidatedMaterialConstraintType>(consolidatedMaterialConstraintChange.NewConstraintTypeName);

            if (materialListObjectWithCodeDesc == null)
            {
                continue;
            }

            // These rows have no Site or Version columns, only the customer.
            AuditTrailConsolidatedMaterialConstraintsHistoryGridDataRow row = new()
            {
                Image = FormulaMaterialImageHelper.GetImage(_recipe, materialListObjectWithCodeDesc),
                Code = materialListObjectWithCodeDesc.Code,
                Description = GetEntityDescription(materialListObjectWithCodeDesc),
                ExtendedDescription = materialListObjectWithCodeDesc.ExtendedDescriptionText,
                Customer = (materialListObjectWithCodeDesc as IHasCustomer)?.Customer?.DescriptionText,
                Dimension = consolidatedMaterialConstraintChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(consolidatedMaterialConstraintChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                Field = NorrorelEnum.GetByName<AuditRecipeConsolidatedMaterialConstraintChangeField>(consolidatedMaterialConstraintChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                VisualOldValue = GetVisualValue(consolidatedMaterialConstraintChange.OldValue, oldConstraintType),
                VisualNewValue = GetVisualValue(consolidatedMaterialConstraintChange.NewValue, newConstraintType),
                OldType = GetConstraintTypeDisplayToken(oldConstraintType?.Name),
                NewType = GetConstraintTypeDisplayToken(newConstraintType?.Name),
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe)
            };

            result.Add(row);
        }

        return result;

        // Same scaling as the other constraint grids, using the consolidated constraint-type
        // overload of the factor helper.
        double? GetVisualValue(string value, BestmixFormulaConsolidatedMaterialConstraintType constraintType)
        {
            double? persistedValue = value.FromJson<double?>();
            double? factor100 = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(_recipe, _recipe, constraintType, _unitCompositionConverter, _unitConverterNutrient);

            return persistedValue * factor100;
        }

        // Translation uses the consolidated lookup on the tracker, so a name from the regular
        // constraint enum would not be found here.
        NorrorelTranslateToken? GetConstraintTypeDisplayToken(string constraintTypeName)
        {
            BestmixFormulaConsolidatedMaterialConstraintType? translatedConstraintType = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedConsolidatedMaterialConstraintType(_translatedEnumHelper.Token, constraintTypeName);
            return translatedConstraintType?.DisplayToken;
        }
    }

    /// <summary>
    /// Produces one row per external (extra) material-constraint change. Rows describe the external
    /// constraint itself, and there is no material image or description.
    /// </summary>
    public List<AuditTrailExtraMaterialConstraintsHistoryGridDataRow> GetExtraMaterialConstraintsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasExternalConstraintsPermission)
    {
        List<AuditTrailExtraMaterialConstraintsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailMaterialConstraints
            || !hasExternalConstraintsPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeExternalMaterialConstraintChange extraMaterialConstraintChange in auditRecord.Changes.ExternalMaterialConstraintChanges)
        {
            // A change whose external constraint is missing from the cache is skipped after both
            // constraint types have been looked up.
            ListExternalConstraint? externalConstraint = _apiClient.ListObjectCache.Get<ListExternalConstraint>(extraMaterialConstraintChange.ExternalConstraintId, true);

            BestmixFormulaExtraMaterialConstraintType oldConstraintType = NorrorelEnum.GetByName<BestmixFormulaExtraMaterialConstraintType>(extraMaterialConstraintChange.OldConstraintTypeName);
            BestmixFormulaExtraMaterialConstraintType newConstraintType = NorrorelEnum.GetByName<BestmixFormulaExtraMaterialConstraintType>(extraMaterialConstraintChange.NewConstraintTypeName);

            if (externalConstraint == null)
            {
                continue;
            }

            string? field = NorrorelEnum.GetByName<AuditRecipeExternalMaterialConstraintChangeField>(extraMaterialConstraintChange.FieldName)?.DisplayToken.TokenTranslatedValue;

            AuditTrailExtraMaterialConstraintsHistoryGridDataRow row = new()
            {
                Code = externalConstraint.Code,
                Description = externalConstraint.DescriptionText,
                ExtendedDescription = externalConstraint.ExtendedDescriptionText,
                Type = externalConstraint.ExtraConstraintType.DisplayToken.TokenTranslatedValue,
                Dimension = extraMaterialConstraintChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(extraMaterialConstraintChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                Field = field,
                VisualOldValue = GetVisualValue(extraMaterialConstraintChange.OldValue, externalConstraint.ExtraConstraintType.Name, oldConstraintType),
                VisualNewValue = GetVisualValue(extraMaterialConstraintChange.NewValue, externalConstraint.ExtraConstraintType.Name, newConstraintType),
                OldType = GetConstraintTypeDisplayToken(oldConstraintType?.Name, externalConstraint),
                NewType = GetConstraintTypeDisplayToken(newConstraintType?.Name, externalConstraint),
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe)
            };

            result.Add(row);
        }

        return result;

        double? GetVisualValue(string value, string extraConstraintTypeName, BestmixFormulaExtraMaterialConstraintType constraintType)
        {
            double? persistedValue = value.FromJson<double?>();
            // This overload also takes the external constraint's type name, so the scaling depends
            // on both the constraint kind and the old/new constraint type.
            double? factor100 = FormulaCompositionDisplayHelper.MaterialConstraintFactorWithFactor100(_recipe, _recipe, extraConstraintTypeName, constraintType, _unitCompositionConverter, _unitConverterNutrient);

            return persistedValue * factor100;
        }

        // Sum constraints are translated with SumConstraintToken. Every other DomainSubTypeName
        // uses RatioConstraintToken. Both tokens are asserted non-null.
        NorrorelTranslateToken? GetConstraintTypeDisplayToken(string constraintTypeName, ListExternalConstraint externalConstraint)
        {
            BestmixFormulaExtraMaterialConstraintType? translatedConstraintType = FormulaTranslatedEnumHelper.TranslatedEnumTracker.GetTranslatedExternalMaterialConstraintType(externalConstraint.DomainSubTypeName == BestmixExternalMaterialConstraintType.Sum.Name ? _translatedEnumHelper.SumConstraintToken! : _translatedEnumHelper.RatioConstraintToken!, constraintTypeName);
            return translatedConstraintType?.DisplayToken;
        }
    }

    /// <summary>
    /// Produces one row per analysis (nutrient value) change, gated by the analysis-values setting
    /// and the composition permission.
    /// </summary>
    public List<AuditTrailRecipeAnalysisHistoryGridDataRow> GetAnalysisRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasCompositionPermission)
    {
        List<AuditTrailRecipeAnalysisHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailAnalysisValues
            || !hasCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeAnalysisValueChange analysisValueChange in auditRecord.Changes.AnalysisValueChanges)
        {
            ListNutrient? nutrient = _apiClient.ListObjectCache.Get<ListNutrient>(analysisValueChange.NutrientId, true);
            if (nutrient == null)
            {
                continue;
            }

            // The formatter of the nutrient's unit system supplies the unit label and decimal
            // count for the field that changed.
            NutrientDisplayFormatter formatter = _unitConverterNutrient.UnitSystem.GetFormatter(nutrient.Id);
            AuditRecipeAnalysisValueChangeField fieldNameEnum = NorrorelEnum.GetByName<AuditRecipeAnalysisValueChangeField>(analysisValueChange.FieldName);
            // ValueAbsolute uses the absolute unit and ValueOnProduct the weight-base unit. Any
            // other field shows an empty unit and 0 decimals.
            string? unit = fieldNameEnum == AuditRecipeAnalysisValueChangeField.ValueAbsolute
                ? formatter.AbsoluteUnit.DescriptionText
                : fieldNameEnum == AuditRecipeAnalysisValueChangeField.ValueOnProduct
                    ? formatter.WeightBaseUnit?.DescriptionText
                    : string.Empty;
            int numberOfDecimals = fieldNameEnum == AuditRecipeAnalysisValueChangeField.ValueAbsolute
                ? formatter.AbsoluteNumberOfDecimals
                : fieldNameEnum == AuditRecipeAnalysisValueChangeField.ValueOnProduct
                    ? formatter.WeightBaseNumberOfDecimals
                    : 0;

            AuditTrailRecipeAnalysisHistoryGridDataRow row = new()
            {
                Code = nutrient.Code,
                Description = nutrient.DescriptionText,
                ExtendedDescription = nutrient.ExtendedDescriptionText,
                Dimension = analysisValueChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(analysisValueChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                Field = fieldNameEnum?.DisplayToken.TokenTranslatedValue,
                Unit = unit,
                NumberOfDecimals = numberOfDecimals,
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe)
            };

            SetVisualValues(analysisValueChange, row);

            result.Add(row);
        }

        return result;
        
        // Each side's JSON holds an AuditRecipeAnalysisValue with a persisted value and a
        // SupplyFromEquation flag. A null flag counts as false. Field names other than the two
        // handled leave DataType and both visual values unset.
        void SetVisualValues(AuditRecipeAnalysisValueChange analysisValueChange, AuditTrailRecipeAnalysisHistoryGridDataRow row)
        {
            AuditRecipeAnalysisValue oldAnalysisValue = analysisValueChange.OldValue.FromJson<AuditRecipeAnalysisValue>();
            AuditRecipeAnalysisValue newAnalysisValue = analysisValueChange.NewValue.FromJson<AuditRecipeAnalysisValue>();

            switch (analysisValueChange.FieldName)
            {
                case nameof(AuditRecipeAnalysisValueChangeField.ValueAbsolute):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    row.OldSupplyFromEquation = oldAnalysisValue.SupplyFromEquation == true;
                    row.NewSupplyFromEquation = newAnalysisValue.SupplyFromEquation == true;
                    // The same nutrient id is used for both sides, so old and new values are
                    // converted with the same unit.
                    row.VisualOldValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(oldAnalysisValue.PersistedValue, analysisValueChange.NutrientId, true);
                    row.VisualNewValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(newAnalysisValue.PersistedValue, analysisValueChange.NutrientId, true);

                    break;
                }
                case nameof(AuditRecipeAnalysisValueChangeField.ValueOnProduct):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    row.OldSupplyFromEquation = oldAnalysisValue.SupplyFromEquation == true;
                    row.NewSupplyFromEquation = newAnalysisValue.SupplyFromEquation == true;
                    row.VisualOldValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(oldAnalysisValue.PersistedValue, analysisValueChange.NutrientId, true);
                    row.VisualNewValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(newAnalysisValue.PersistedValue, analysisValueChange.NutrientId, true);

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Produces one row per nutrient-constraint change, gated by the nutrient-constraints setting
    /// and the composition permission.
    /// </summary>
    public List<AuditTrailNutrientConstraintsHistoryGridDataRow> GetNutrientConstraintsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasCompositionPermission)
    {
        List<AuditTrailNutrientConstraintsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailNutrientConstraints
            || !hasCompositionPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeNutrientConstraintChange nutrientConstraintChange in auditRecord.Changes.NutrientConstraintChanges)
        {
            ListNutrient? nutrient = _apiClient.ListObjectCache.Get<ListNutrient>(nutrientConstraintChange.NutrientId, true);
            if (nutrient == null)
            {
                continue;
            }

            NutrientDisplayFormatter formatter = _unitConverterNutrient.UnitSystem.GetFormatter(nutrient.Id);

            AuditTrailNutrientConstraintsHistoryGridDataRow row = new()
            {
                Code = nutrient.Code,
                Description = nutrient.DescriptionText,
                ExtendedDescription = nutrient.ExtendedDescriptionText,
                Unit = nutrientConstraintChange.ConstraintTypeName == NorrorelEnum.GetByName<BestmixFormulaNutrientValueType>(BestmixFormulaNutrientValueType.Absolute.Name).Name
                    ? formatter.AbsoluteUnit?.DescriptionText
                    : nutrientConstraintChange.ConstraintTypeName == NorrorelEnum.GetByName<BestmixFormulaNutrientValueType>(BestmixFormulaNutrientValueType.OnVolume.Name).Name
                        ? formatter.VolumeBaseUnit?.DescriptionText
                        : formatter.WeightBaseUnit?.DescriptionText,
                Type = NorrorelEnum.GetByName<BestmixFormulaNutrientValueType>(nutrientConstraintChange.ConstraintTypeName).DisplayToken.TokenTranslatedValue,
                Field = NorrorelEnum.GetByName<AuditRecipeNutrientConstraintChangeField>(nutrientConstraintChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                DataType = GetDataType(nutrientConstraintChange.FieldName),
                VisualOldValue = GetVisualValue(nutrientConstraintChange.FieldName, nutrientConstraintChange.OldValue, nutrient.Id),
                VisualNewValue = GetVisualValue(nutrientConstraintChange.FieldName, nutrientConstraintChange.NewValue, nutrient.Id),
                NumberOfDecimals = formatter.WeightBaseNumberOfDecimals,
                SubItem = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = nutrientConstraintChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(nutrientConstraintChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null
            };

            result.Add(row);
        }

        return result;

        // Use is a bool. A field named LimitType (matched via the material-constraint enum's
        // nameof, which yields the same string) is an id resolved to the limit type's description.
        // Every other field is a double converted with the nutrient's weight-base conversion.
        object? GetVisualValue(string fieldName, string value, int nutrientId)
        {
            switch (fieldName)
            {
                case nameof(AuditRecipeNutrientConstraintChangeField.Use):
                {
                    return value.FromJson<bool?>();
                }
                case nameof(AuditRecipeMaterialConstraintChangeField.LimitType):
                {
                    int? limitTypeId = value.FromJson<int?>();
                    return limitTypeId.HasValue ? _apiClient.ListObjectCache.Get<ListLimitType>(limitTypeId.Value, true)?.DescriptionOrNoDescription : string.Empty;
                }
                default:
                {
                    double? persistedValue = value.FromJson<double?>();
                    return _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(persistedValue, nutrientId, true);
                }
            }
        }

        // Kept in step with GetVisualValue: Use gives Bool, LimitType gives Text, everything else
        // gives Numeric.
        NorrorelDataType GetDataType(string fieldName)
        {
            return fieldName switch
            {
                nameof(AuditRecipeNutrientConstraintChangeField.Use) => NorrorelDataType.Bool,
                nameof(AuditRecipeMaterialConstraintChangeField.LimitType) => NorrorelDataType.Text,
                _ => NorrorelDataType.Numeric
            };
        }
    }

    /// <summary>
    /// Produces one row per parameter change. The parameter definition travels inside the change,
    /// so it is not fetched from the cache and no change is skipped.
    /// </summary>
    public List<AuditTrailParametersHistoryGridDataRow> GetParametersRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasParametersPermission)
    {
        List<AuditTrailParametersHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailParameters
            || !hasParametersPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeParameterChange parameterChange in auditRecord.Changes.ParameterChanges)
        {
            ListParameter parameter = parameterChange.Parameter;
            // Raw values are first deserialized according to the parameter definition, and then
            // turned into display values by ParameterValueHelper using the parameter's data type
            // name.
            object? oldParameterValue = Domain.Helpers.DeserializeParameterValueHelper.DeserializeValue(parameterChange.OldValue, parameter);
            object? newParameterValue = Domain.Helpers.DeserializeParameterValueHelper.DeserializeValue(parameterChange.NewValue, parameter);

            object? oldVisualValue = _parameterValueHelper.GetVisualValueForValue(parameter.DataTypeName, oldParameterValue, parameter);
            object? newVisualValue = _parameterValueHelper.GetVisualValueForValue(parameter.DataTypeName, newParameterValue, parameter);

            AuditTrailParametersHistoryGridDataRow row = new()
            {
                Code = parameter.Code,
                Description = parameter.DescriptionText,
                ExtendedDescription = parameter.ExtendedDescriptionText,
                Type = NorrorelDataType.GetByName(parameter.DataTypeName).TranslateToken.TokenTranslatedValue,
                Unit = parameter.Unit?.DescriptionText,
                Field = NorrorelEnum.GetByName<AuditRecipeParameterChangeField>(parameterChange.FieldName).DisplayToken.TokenTranslatedValue,
                VisualOldValue = oldVisualValue,
                VisualNewValue = newVisualValue,
                DataType = GetDataType(parameter),
                ListValues = parameter.ListValues,
                NumberOfDecimals = parameter.NumberOfDecimals,
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = parameterChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(parameterChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null
            };

            result.Add(row);
        }

        return result;

        // Field-list data types are collapsed to the scalar grid type that renders one of their
        // values, e.g. NumericFieldList becomes Numeric. ListValues is passed alongside, and every
        // other data type is used unchanged.
        NorrorelDataType GetDataType(ListParameter parameter)
        {
            return parameter.DataType.Name switch
            {
                nameof(NorrorelDataType.NumericFieldList) => NorrorelDataType.Numeric,
                nameof(NorrorelDataType.MultiLanguageTextFieldList) => NorrorelDataType.Text,
                nameof(NorrorelDataType.PriceFieldList) => NorrorelDataType.Price,
                nameof(NorrorelDataType.TextFieldList) => NorrorelDataType.Text,
                _ => parameter.DataType,
            };
        }
    }

    /// <summary>
    /// Produces one row per swing-deviation change. It runs when either the material- or the
    /// nutrient-constraints setting is on, and the swing permission is granted.
    /// </summary>
    public List<AuditTrailSwingHistoryGridDataRow> GetSwingRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasSwingPermission)
    {
        List<AuditTrailSwingHistoryGridDataRow> result = new();

        if ((!_applicationSettings.RecipeAuditTrailMaterialConstraints
             && !_applicationSettings.RecipeAuditTrailNutrientConstraints)
            || !hasSwingPermission)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeSwingDeviationChange swingDeviationChange in auditRecord.Changes.SwingDeviationChanges)
        {
            // EntityTypeName tells whether the deviation belongs to a material or a nutrient.
            // GetVisualValue and GetNumberOfDecimals branch on the resolved entity's runtime type.
            NorrorelDomainType entityDomainType = NorrorelDomainType.GetByName(swingDeviationChange.EntityTypeName);
            IListObjectWithCodeDesc? entity = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(entityDomainType.ListObjectType, swingDeviationChange.EntityId, false);

            SwingDeviationType? oldSwingDeviationType = NorrorelEnum.GetByName<SwingDeviationType>(swingDeviationChange.OldSwingDeviationTypeName);
            SwingDeviationType? newSwingDeviationType = NorrorelEnum.GetByName<SwingDeviationType>(swingDeviationChange.NewSwingDeviationTypeName);

            if (entity == null)
            {
                continue;
            }

            AuditTrailSwingHistoryGridDataRow row = new()
            {
                Image = FormulaMaterialImageHelper.GetImage(_recipe, entity),
                Code = entity.Code,
                Description = GetEntityDescription(entity),
                ExtendedDescription = entity.ExtendedDescriptionText,
                Site = (entity as IHasSite)?.Site?.DescriptionText,
                Customer = (entity as IHasCustomer)?.Customer?.DescriptionText,
                Field = NorrorelEnum.GetByName<AuditRecipeSwingDeviationChangeField>(swingDeviationChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                DataType = GetDataType(swingDeviationChange.FieldName),
                VisualOldValue = GetVisualValue(entity, swingDeviationChange.FieldName, swingDeviationChange.OldValue, oldSwingDeviationType),
                VisualNewValue = GetVisualValue(entity, swingDeviationChange.FieldName, swingDeviationChange.NewValue, newSwingDeviationType),
                OldDeviationType = oldSwingDeviationType?.DisplayToken,
                NewDeviationType = newSwingDeviationType?.DisplayToken,
                NumberOfDecimals = GetNumberOfDecimals(entity, swingDeviationChange.FieldName),
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = swingDeviationChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(swingDeviationChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null
            };

            result.Add(row);
        }

        return result;

        // Active is a bool. Lower/Upper are mapped by the swing helper: for nutrients with the
        // nutrient id, otherwise as material values. Both need the side's deviation type name,
        // which is asserted non-null. A null stored bound returns null before that. Other field
        // names throw ArgumentException.
        object? GetVisualValue(IListObjectWithCodeDesc entity, string fieldName, string value, SwingDeviationType? deviationType)
        {
            switch (fieldName)
            {
                case nameof(AuditRecipeSwingDeviationChangeField.Active):
                {
                    return value.FromJson<bool?>();
                }
                case nameof(AuditRecipeSwingDeviationChangeField.Lower):
                case nameof(AuditRecipeSwingDeviationChangeField.Upper):
                {
                    double? persistedValue = value.FromJson<double?>();

                    if (persistedValue == null)
                    {
                        return null;
                    }

                    if (entity is ListNutrient nutrient)
                    {
                        return _swingVisualValueHelper.MapToNutrientVisualUpperLower(deviationType!.Name, persistedValue, nutrient.Id);
                    }

                    return _swingVisualValueHelper.MapToMaterialVisualLowerUpper(deviationType!.Name, persistedValue);
                }
                default:
                {
                    throw new ArgumentException();
                }
            }
        }

        // Decimals matter only for Lower/Upper. Nutrients take the first item of the
        // decimals-and-unit tuple, materials use the helper's material decimals, and other fields
        // return null.
        int? GetNumberOfDecimals(IListObjectWithCodeDesc entity, string fieldName)
        {
            if (fieldName is nameof(AuditRecipeSwingDeviationChangeField.Lower) or nameof(AuditRecipeSwingDeviationChangeField.Upper))
            {
                if (entity is ListNutrient nutrient)
                {
                    return _swingVisualValueHelper.GetNutrientDecimalsAndUnit(nutrient.Id).Item1;
                }

                return _swingVisualValueHelper.GetMaterialDecimals();
            }

            return default;
        }

        NorrorelDataType GetDataType(string fieldName)
        {
            return fieldName == nameof(AuditRecipeSwingDeviationChangeField.Active) ? NorrorelDataType.Bool : NorrorelDataType.Numeric;
        }
    }

    /// <summary>
    /// Produces one row per declaration change. The dictionary maps declaration set id to
    /// declaration ingredient id to that ingredient's declaration values. It is used only for
    /// ingredient category changes.
    /// </summary>
    public List<AuditTrailRecipeDeclarationHistoryGridDataRow> GetDeclarationRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasRecipeDeclarationPermission, Dictionary<int /* Declaration Set Id */, Dictionary<int /* Declaration Ingredient Id */, List<IngredientDeclarationValue>>> declarationSetDataBySetId)
    {
        List<AuditTrailRecipeDeclarationHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailDeclaration
            || !hasRecipeDeclarationPermission)
        {
            return result;
        }

        foreach (AuditRecipeDeclarationChange declarationChange in auditRecord.Changes.DeclarationChanges)
        {
            NorrorelDomainType materialDomainType = NorrorelDomainType.GetByName(declarationChange.MaterialTypeName);

            IListObjectWithCodeDesc? materialListObjectWithCodeDesc = (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(materialDomainType.ListObjectType, declarationChange.MaterialId, false);

            ListDeclarationSet? declarationSet = _apiClient.ListObjectCache.Get<ListDeclarationSet>(declarationChange.DeclarationSetId, true);

            // Looked up before the null checks, so values are fetched even for changes that are
            // then skipped. The same list serves both the old and the new side.
            List<IngredientDeclarationValue>? ingredientDeclarationValues = GetIngredientDeclarationValues(declarationChange);

            if (materialListObjectWithCodeDesc == null
                || declarationSet == null)
            {
                continue;
            }

            AuditTrailRecipeDeclarationHistoryGridDataRow row = new()
            {
                DeclarationSet = declarationSet.DescriptionOrNoDescription,
                ParentDisplayValue = GetParentDisplayValue(declarationChange.Parent),
                Image = FormulaMaterialImageHelper.GetImage(_recipe, materialListObjectWithCodeDesc),
                Code = materialListObjectWithCodeDesc.Code,
                Description = GetEntityDescription(materialListObjectWithCodeDesc),
                ExtendedDescription = materialListObjectWithCodeDesc.ExtendedDescriptionText,
                Site = (materialListObjectWithCodeDesc as IHasSite)?.Site?.DescriptionText,
                Customer = (materialListObjectWithCodeDesc as IHasCustomer)?.Customer?.DescriptionText,
                Version = (materialListObjectWithCodeDesc as IHasVersion)?.DisplayVersion,
                Dimension = declarationChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(declarationChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                Field = NorrorelEnum.GetByName<AuditRecipeDeclarationChangeField>(declarationChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                VisualOldValue = GetVisualValue(declarationChange.OldValue, declarationChange.FieldName, ingredientDeclarationValues),
                VisualNewValue = GetVisualValue(declarationChange.NewValue, declarationChange.FieldName, ingredientDeclarationValues),
            };

            result.Add(row);
        }

        return result;

        // Shows the parent item in the hierarchy. It returns null when there is no parent or the
        // parent has no typed material id. Recipe, ProductMaster and Product parents are loaded
        // from the cache, and any other domain type throws ArgumentOutOfRangeException. The
        // when-guards are needed because the domain type names are runtime values, not constants.
        string? GetParentDisplayValue(HierarchicalCompositionItem? parent)
        {
            if (parent == null || parent.MaterialTypedId == null)
            {
                return null;
            }

            string? parentDisplayValue = parent.DomainTypeName switch
            {
                _ when parent.DomainTypeName == BestmixDomainType.Recipe.Name => _apiClient.ListObjectCache.Get<ListRecipe>(parent.MaterialId, true).DisplayValue,
                _ when parent.DomainTypeName == BestmixDomainType.ProductMaster.Name => _apiClient.ListObjectCache.Get<ListProductMaster>(parent.MaterialId, true).DisplayValue,
                _ when parent.DomainTypeName == BestmixDomainType.Product.Name => _apiClient.ListObjectCache.Get<ListProduct>(parent.MaterialId, true).DisplayValue,
                _ => throw new ArgumentOutOfRangeException()
            };

            return parentDisplayValue;
        }

        // Only an Ingredient material whose DeclarationIngredientCategory changed gets the set
        // values. The two GetValueOrDefault calls give null when either the set id or the
        // ingredient id is absent.
        List<IngredientDeclarationValue>? GetIngredientDeclarationValues(AuditRecipeDeclarationChange declarationChange)
        {
            if (declarationChange.MaterialTypeName != BestmixDomainType.Ingredient.Name
                || declarationChange.FieldName != AuditRecipeDeclarationChangeField.DeclarationIngredientCategory.Name)
            {
                return null;
            }

            return declarationSetDataBySetId.GetValueOrDefault(declarationChange.DeclarationSetId)?.GetValueOrDefault(declarationChange.MaterialId);
        }

        // Turns one serialized side into text. DeclareAs and CalculationOfPercent are enum names
        // shown as translated tokens, and an unknown name gives null. Category changes and Method
        // ids are described below. Any other field throws ArgumentOutOfRangeException.
        string? GetVisualValue(string value, string fieldName, List<IngredientDeclarationValue>? ingredientDeclarationValues)
        {
            switch (fieldName)
            {
                case nameof(AuditRecipeDeclarationChangeField.DeclareAs):
                {
                    RecipeDeclarationDeclareAs? declareAs = RecipeDeclarationDeclareAs.GetByName(value.FromJson<string>());
                    return declareAs == null ? null : declareAs.DisplayToken.TokenTranslatedValue;
                }
                case nameof(AuditRecipeDeclarationChangeField.CalculationOfPercent):
                {
                    RecipeDeclarationCalculationOfPercentage? calcOfPercent = RecipeDeclarationCalculationOfPercentage.GetByName(value.FromJson<string>());
                    return calcOfPercent == null ? null : calcOfPercent.DisplayToken.TokenTranslatedValue;
                }
                case nameof(AuditRecipeDeclarationChangeField.DeclarationIngredientCategory):
                {
                    AuditRecipeDeclarationIngredientCategoryInfo declarationIngredientCategoryInfo =
                        value.FromJson<AuditRecipeDeclarationIngredientCategoryInfo>();

                    // Values stored with the change override the set-level values passed in by the
                    // caller.
                    List<IngredientDeclarationValue>? declarationValues = declarationIngredientCategoryInfo.OverwrittenDeclarationValues ?? ingredientDeclarationValues;

                    int? declarationIngredientId = declarationIngredientCategoryInfo.DeclarationIngredientId;
                    ListDeclarationIngredient? declarationIngredient = declarationIngredientId == null ? null : _apiClient.ListObjectCache.Get<ListDeclarationIngredient>(declarationIngredientId.Value, true);

                    // The values are handed over as a delegate, so the filter by the change's
                    // DeclarationMethodId runs only if the helper asks for the values.
                    return Domain.Helpers.DomainDeclarationHelper.GetDeclarationIngredientOrCategoryDisplayValue(
                        declarationIngredientCategoryInfo.DeclareAsName,
                        declarationIngredientId,
                        declarationIngredient,
                        declarationIngredientCategoryInfo.MaterialTypeName,
                        () => declarationValues.Where(x => x.DeclarationMethodId == declarationIngredientCategoryInfo.DeclarationMethodId).ToList());
                }
                case nameof(AuditRecipeDeclarationChangeField.Method):
                {
                    // Method ids are interpreted as follows: a positive id, e.g. 5, shows that
                    // method's description; -1 shows an empty string; null, 0 or any other
                    // negative value shows the translated default-declaration-method label.
                    int? methodId = value.FromJson<int?>();

                    if (methodId is > 0)
                    {
                        return _apiClient.ListObjectCache.Get<ListDeclarationMethod>(methodId.Value, true).DescriptionOrNoDescription;
                    }

                    if (methodId is -1)
                    {
                        return string.Empty;
                    }

                    return BestmixToken.Field_DefaultDeclarationMethod.TokenTranslatedValue;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }

    /// <summary>
    /// Produces one row per list-of-ingredients settings change. The related data supplies QUID
    /// rules per layout component and alternative-set overlays per declaration category or
    /// ingredient.
    /// </summary>
    public List<AuditTrailRecipeListOfIngredientsHistoryGridDataRow> GetListOfIngredientsRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasRecipeDeclarationPermission,
        AuditTrailListOfIngredientsRelatedData listOfIngredientsRelatedData)
    {
        List<AuditTrailRecipeListOfIngredientsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailDeclaration
            || !hasRecipeDeclarationPermission)
        {
            return result;
        }

        foreach (AuditRecipeListIngredientsSettingsChange listOfIngredientsChange in auditRecord.Changes.ListIngredientsSettingsChanges)
        {
            // Built only to produce the parent and child node labels for the Label column. The two
            // trailing zeros fill constructor arguments that this label does not use.
            ListIngredientsSettingsLabelDefinitionTreeViewRow key = new(listOfIngredientsChange.LabelDefinitionId,
                listOfIngredientsChange.DeclarationSetId,
                listOfIngredientsChange.AlternativeSetId,
                listOfIngredientsChange.LayoutComponentId,
                0,
                0);
            
            NorrorelTranslateToken? fieldNameToken = NorrorelEnum.GetByName<AuditRecipeListIngredientsSettingsChangeField>(listOfIngredientsChange.FieldName)?.DisplayToken;

            // LayoutComponentId is read with .Value, so a change without a layout component throws
            // InvalidOperationException. A component without a QUID rule gives null.
            string? qdrRuleName = listOfIngredientsRelatedData.QuidRulesByLayoutComponentId.GetValueOrDefault(listOfIngredientsChange.LayoutComponentId!.Value);
            
            string? altSetDescription = listOfIngredientsChange.AlternativeSetId == null
                ? null
                : GetAlternativeSetDescription(listOfIngredientsChange.MaterialTypeName, listOfIngredientsChange.MaterialId, listOfIngredientsChange.AlternativeSetId.Value);
            
            // Priority and MinimumDifferencePerc labels are formatted with the change's
            // PriorityId. Minimum and Maximum switch to their NonWaterRehydrated labels when the
            // component's rule is RehydratedWeightOverTotalRehydratedWeight. Every other field
            // uses its own translated token.
            string? field = listOfIngredientsChange.FieldName switch
            {
                nameof(AuditRecipeListIngredientsSettingsChangeField.Priority) or nameof(AuditRecipeListIngredientsSettingsChangeField.MinimumDifferencePerc) => fieldNameToken?.WithParams(listOfIngredientsChange.PriorityId),
                nameof(AuditRecipeListIngredientsSettingsChangeField.Minimum) => qdrRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name
                    ? NorrorelEnum.GetByName<AuditRecipeListIngredientsSettingsChangeField>(AuditRecipeListIngredientsSettingsChangeField.NonWaterRehydratedMinimum.Name).DisplayToken.TokenTranslatedValue
                    : NorrorelEnum.GetByName<AuditRecipeListIngredientsSettingsChangeField>(AuditRecipeListIngredientsSettingsChangeField.Minimum.Name).DisplayToken.TokenTranslatedValue,
                nameof(AuditRecipeListIngredientsSettingsChangeField.Maximum) => qdrRuleName == BestmixQuidRule.RehydratedWeightOverTotalRehydratedWeight.Name
                    ? NorrorelEnum.GetByName<AuditRecipeListIngredientsSettingsChangeField>(AuditRecipeListIngredientsSettingsChangeField.NonWaterRehydratedMaximum.Name).DisplayToken.TokenTranslatedValue
                    : NorrorelEnum.GetByName<AuditRecipeListIngredientsSettingsChangeField>(AuditRecipeListIngredientsSettingsChangeField.Maximum.Name).DisplayToken.TokenTranslatedValue,
                _ => fieldNameToken?.TokenTranslatedValue
            };
            
            AuditTrailRecipeListOfIngredientsHistoryGridDataRow row = new()
            {
                Label = key.ParentNodeDisplayToken.TokenTranslatedValue + " - " + key.ChildNodeDisplayToken.TokenTranslatedValue,
                Description = altSetDescription ?? GetIngredientOrCategoryDescription(listOfIngredientsChange.MaterialTypeName, listOfIngredientsChange.MaterialId),
                Dimension = listOfIngredientsChange.DimensionId.HasValue ? _apiClient.ListObjectCache.Get<ListDimension>(listOfIngredientsChange.DimensionId.Value, true)?.DescriptionOrNoDescription : null,
                Field = field
            };
            
            SetVisualValues(listOfIngredientsChange, row);

            result.Add(row);
        }

        return result;

        // Selects the overlay collection by material type. Each dictionary entry is a tuple of the
        // collection and an overwrite flag, and unknown types give no collection. The overlay is
        // found by the domain key of a temporary value that carries only the alternative set id.
        string? GetAlternativeSetDescription(string materialTypeName, int? materialId, int alternativeSetId)
        {
            (AlternativeSetOverlaysCollection? overlaysCollection, bool isOverwrite) = materialTypeName switch
            {
                "DeclarationCategory" => listOfIngredientsRelatedData.AltSetOverlaysByDeclarationCategoryId.GetValueOrDefault(materialId!.Value),
                "DeclarationIngredient" => listOfIngredientsRelatedData.AltSetOvlsByDeclarationIngredientId.GetValueOrDefault(materialId!.Value),
                _ => (null, false)
            };

            AlternativeSetOverlaysValue? altSetValue = overlaysCollection?.GetByDomainKey(new AlternativeSetOverlaysValue
            {
                Id = alternativeSetId
            }.DomainKey);

            // Because && binds tighter than ||, the raw text is returned when the overlay is an
            // overwrite, when it exists with a non-empty description, or when it requests full
            // allergen highlight. Otherwise the text is wrapped by
            // RichTextParser.WithFullHighlight.
            if (isOverwrite ||
                altSetValue != null && !altSetValue.Description!.IsNullOrEmpty() || altSetValue?.FullAllergenHighlight == true)
            {
                return altSetValue?.Description?.Text;
            }

            return RichTextParser.WithFullHighlight(altSetValue?.Description?.Text);
        }
        
        // Material types other than the two declaration types show an empty description. A
        // category or ingredient missing from the cache throws at DescriptionText.
        string? GetIngredientOrCategoryDescription(string materialTypeName, int? materialId)
        {
            return materialTypeName switch
            {
                "DeclarationCategory" => _apiClient.ListObjectCache.Get<ListDeclarationCategory>(materialId!.Value, true).DescriptionText,
                "DeclarationIngredient" => _apiClient.ListObjectCache.Get<ListDeclarationIngredient>(materialId!.Value, true).DescriptionText,
                _ => string.Empty
            };
        }
        
        // Boolean flags, the declare-as enum (translated, null when unknown), integer priorities
        // and percentage limits each get their own conversion. Percentages are stored as
        // fractions, so 0.35 shows as 35. Any other field shows the raw JSON text of each side.
        void SetVisualValues(AuditRecipeListIngredientsSettingsChange listOfIngredientsChange, AuditTrailRecipeListOfIngredientsHistoryGridDataRow row)
        {
            switch (listOfIngredientsChange.FieldName)
            {
                case nameof(AuditRecipeListIngredientsSettingsChangeField.SplitCategory):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.UseForOptimization):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.PrintValue):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.Remove):
                {
                    row.DataType = NorrorelDataType.Bool;
                    row.VisualOldValue = listOfIngredientsChange.OldValue.FromJson<bool?>();
                    row.VisualNewValue = listOfIngredientsChange.NewValue.FromJson<bool?>();

                    break;
                }
                case nameof(AuditRecipeListIngredientsSettingsChangeField.LabelingDeclareAsName):
                {
                    row.DataType = NorrorelDataType.Text;
                    row.VisualOldValue = NorrorelEnum.GetByName<LayoutComponentDeclareAs>(listOfIngredientsChange.OldValue.FromJson<string>())?.TranslateToken.TokenTranslatedValue;
                    row.VisualNewValue = NorrorelEnum.GetByName<LayoutComponentDeclareAs>(listOfIngredientsChange.NewValue.FromJson<string>())?.TranslateToken.TokenTranslatedValue;
                    break;
                }
                case nameof(AuditRecipeListIngredientsSettingsChangeField.Priority):
                {
                    row.DataType = NorrorelDataType.NumericInt;
                    row.VisualOldValue = listOfIngredientsChange.OldValue.FromJson<int?>();
                    row.VisualNewValue = listOfIngredientsChange.NewValue.FromJson<int?>();

                    break;
                }
                case nameof(AuditRecipeListIngredientsSettingsChangeField.MinimumDifferencePerc):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.Minimum):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.Maximum):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.NonWaterMinimum):
                case nameof(AuditRecipeListIngredientsSettingsChangeField.NonWaterMaximum):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    row.VisualOldValue = listOfIngredientsChange.OldValue.FromJson<double?>() * 100;
                    row.VisualNewValue = listOfIngredientsChange.NewValue.FromJson<double?>() * 100;
                    break;
                }
                default:
                {
                    row.DataType = NorrorelDataType.Text;
                    row.VisualOldValue = listOfIngredientsChange.OldValue;
                    row.VisualNewValue = listOfIngredientsChange.NewValue;

                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Produces one row per site-specific production property change, gated by the
    /// production-parameters setting and permission.
    /// </summary>
    public List<AuditTrailProductionParametersHistoryGridDataRow> GetProductionParametersRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasProductionParametersPermission)
    {
        List<AuditTrailProductionParametersHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailProductionParameters
            || !hasProductionParametersPermission)
        {
            return result;
        }

        // The composition unit comes from a WorkingDataSet built on the client context for this
        // call. Its Factor scales the weight fields and its description fills the Unit column of
        // every row.
        ListUnit? compositionUnit = new WorkingDataSet(_clientContext).UnitSystem.CompositionUnit;
        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeProductionPropertyChange productionParameterChange in auditRecord.Changes.ProductionPropertyChanges)
        {
            // Picked first, so an unsupported field name throws before any value is read or any
            // row is built.
            NorrorelDataType dataType = productionParameterChange.FieldName switch
            {
                nameof(AuditRecipeProductionPropertyChangeField.Available) => NorrorelDataType.Bool,
                nameof(AuditRecipeProductionPropertyChangeField.Threshold) => NorrorelDataType.Numeric,
                nameof(AuditRecipeProductionPropertyChangeField.Capacity) => NorrorelDataType.Numeric,
                nameof(AuditRecipeProductionPropertyChangeField.Scale) => NorrorelDataType.Text,
                nameof(AuditRecipeProductionPropertyChangeField.DosingOrder) => NorrorelDataType.NumericInt,
                nameof(AuditRecipeProductionPropertyChangeField.RoundingFactor) => NorrorelDataType.Numeric,
                nameof(AuditRecipeProductionPropertyChangeField.Bin) => NorrorelDataType.NumericInt,
                _ => throw new ArgumentOutOfRangeException()
            };

            // Threshold, Capacity and RoundingFactor are multiplied by the unit factor, which is 1
            // when there is no unit. For example, 2.5 with a factor of 1000 shows as 2500. Other
            // fields are deserialized directly to the data type chosen above.
            Func<string, object?> visualValueMapper = productionParameterChange.FieldName switch
            {
                nameof(AuditRecipeProductionPropertyChangeField.Threshold) =>
                    x =>
                    {
                        double? persistedValue = x.FromJson<double?>();
                        double factor = compositionUnit?.Factor ?? 1;
                        return persistedValue * factor;
                    },
                nameof(AuditRecipeProductionPropertyChangeField.Capacity) =>
                    x =>
                    {
                        double? persistedValue = x.FromJson<double?>();
                        double factor = compositionUnit?.Factor ?? 1;
                        return persistedValue * factor;
                    },
                nameof(AuditRecipeProductionPropertyChangeField.RoundingFactor) =>
                    x =>
                    {
                        double? persistedValue = x.FromJson<double?>();
                        double factor = compositionUnit?.Factor ?? 1;
                        return persistedValue * factor;
                    },
                _ => x => x.FromJson(dataType)
            };

            // The row reads the site's members directly, so the change's site must be present in
            // the cache.
            ListSite? site = _apiClient.ListObjectCache.Get<ListSite>(productionParameterChange.SiteId, true);

            AuditTrailProductionParametersHistoryGridDataRow row = new()
            {
                SiteId = site.Id,
                Code = site.Code,
                Description = site.DescriptionText,
                ExtendedDescription = site.ExtendedDescriptionText,
                Unit = compositionUnit?.DescriptionText,
                Field = NorrorelEnum.GetByName<AuditRecipeProductionPropertyChangeField>(productionParameterChange.FieldName).TranslateToken,
                DataType = dataType,
                VisualOldValue = visualValueMapper(productionParameterChange.OldValue!),
                VisualNewValue = visualValueMapper(productionParameterChange.NewValue!),
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe)
            };

            result.Add(row);
        }

        return result;
    }

    /// <summary>
    /// When the current recipe has a material constraint for the entity's typed id, the description
    /// comes from FormulaMaterialDescriptionHelper, together with the matching composition line,
    /// which may be null. Otherwise the entity's own DescriptionText is used. Both materials and
    /// recipes pass through here.
    /// </summary>
    private string GetEntityDescription(IListObjectWithCodeDesc entity)
    {
        MaterialConstraint? materialConstraint = _recipe.MaterialConstraints.FirstOrDefault(x => x.MaterialTypedId == entity.GetTypedId());
        string? description = materialConstraint != null
            ? FormulaMaterialDescriptionHelper.GetDescription(materialConstraint, _recipe.Composition.FirstOrDefault(x => x.MaterialTypedId == entity.GetTypedId()))
            : entity.DescriptionText;
        return description;
    }

    /// <summary>
    /// Produces one row per parameter-settings change. wdsSwingPeriod is the fallback swing period
    /// shown when a side stores none.
    /// </summary>
    public List<AuditTrailParameterSettingsHistoryGridDataRow> GetParameterSettingsRows(AuditRecord<AuditRecipeChanges> auditRecord, int? wdsSwingPeriod)
    {
        List<AuditTrailParameterSettingsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailParameterSettings)
        {
            return result;
        }

        ListRecipe? fetchedRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(auditRecord.EntityId, true);

        foreach (AuditRecipeParameterSettingsChange settingsChange in auditRecord.Changes.ParameterSettingsChanges)
        {
            // ReferenceNutrientValue changes never produce a row. They are skipped before the
            // recipe is even looked up.
            if (settingsChange.FieldName == nameof(AuditRecipeParameterSettingsChangeField.ReferenceNutrientValue))
            {
                continue;
            }

            ListRecipe? recordRecipe = _apiClient.ListObjectCache.Get<ListRecipe>(settingsChange.RecipeId, true);
            if (recordRecipe == null)
            {
                continue;
            }

            AuditTrailParameterSettingsHistoryGridDataRow row = new()
            {
                Code = recordRecipe.Code,
                Description = GetEntityDescription(recordRecipe),
                Site = recordRecipe.Site?.DescriptionText,
                Customer = recordRecipe.Customer?.DescriptionText,
                Version = recordRecipe.Version,
                Field = NorrorelEnum.GetByName<AuditRecipeParameterSettingsChangeField>(settingsChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                SubRecipe = GetSubRecipeDisplayName(fetchedRecipe),
                Dimension = settingsChange.FieldName == nameof(AuditRecipeParameterSettingsChangeField.FormulaSwingUseConstraints)
                    ? settingsChange.DimensionId.HasValue
                        ? _apiClient.ListObjectCache.Get<ListDimension>(settingsChange.DimensionId.Value, true)?.DescriptionOrNoDescription
                        : null
                    : null
            };

            // As in GetGeneralInformationRows, FieldName selects the deserialization and DataType,
            // and an unlisted field name throws ArgumentOutOfRangeException for the whole call.
            switch (settingsChange.FieldName)
            {
                case nameof(AuditRecipeParameterSettingsChangeField.CompositionStateName):
                case nameof(AuditRecipeParameterSettingsChangeField.CompositionStateIncName):
                {
                    SetVisualTokenValueEnum(typeof(BestmixFormulaCompositionState));
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.PricelistSourceName):
                {
                    SetVisualTokenValueEnum(typeof(BestmixPricelistSource));
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.EvaporationMethodName):
                {
                    SetVisualTokenValueEnum(typeof(BestmixFormulaEvaporationMethod));
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.FormulaIngredientPricelistId):
                {
                    SetFkValues(typeof(ListIngredientPricelist), true);
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.SaveAsIngredientId):
                {
                    SetFkValues(typeof(ListIngredient), true);
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.ReferenceRecipeId):
                {
                    SetFkValues(typeof(ListRecipe), true);
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.ReferenceNutrientId):
                {
                    SetFkValues(typeof(ListNutrient));
                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.Evaporation):
                case nameof(AuditRecipeParameterSettingsChangeField.EvaporationTill):
                case nameof(AuditRecipeParameterSettingsChangeField.InclusionRateDM):
                case nameof(AuditRecipeParameterSettingsChangeField.InclusionRate):
                {
                    row.DataType = NorrorelDataType.Numeric;

                    double? oldValue = settingsChange.OldValue?.FromJson<double?>();
                    double? newValue = settingsChange.NewValue?.FromJson<double?>();

                    // These fields are stored as fractions. The value times 100 goes through
                    // ApplyWithTolerance, so 0.125 is shown from 12.5, and a null side stays null.
                    row.VisualOldValue = oldValue.HasValue ? (oldValue.Value * 100).ApplyWithTolerance() : null;
                    row.VisualNewValue = newValue.HasValue ? (newValue.Value * 100).ApplyWithTolerance() : null;

                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.BatchWeight):
                case nameof(AuditRecipeParameterSettingsChangeField.FeedingRate):
                case nameof(AuditRecipeParameterSettingsChangeField.FeedingRateOnDM):
                {
                    row.DataType = NorrorelDataType.Numeric;

                    double? oldValue = settingsChange.OldValue?.FromJson<double?>();
                    double? newValue = settingsChange.NewValue?.FromJson<double?>();

                    // Weight-like quantities are converted from base to the user's composition
                    // unit system.
                    row.VisualOldValue = _unitCompositionConverter.ConvertValueFromBaseToUnitSystem(oldValue);
                    row.VisualNewValue = _unitCompositionConverter.ConvertValueFromBaseToUnitSystem(newValue);

                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.Density):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    row.VisualOldValue = settingsChange.OldValue?.FromJson<double?>();
                    row.VisualNewValue = settingsChange.NewValue?.FromJson<double?>();

                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.Scrap):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    // Scrap is scaled by 100 like the rates above, but without ApplyWithTolerance.
                    row.VisualOldValue = settingsChange.OldValue?.FromJson<double?>() * 100;
                    row.VisualNewValue = settingsChange.NewValue?.FromJson<double?>() * 100;

                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.SwingPeriod):
                {
                    row.DataType = NorrorelDataType.NumericInt;
                    int? oldSwingPeriod = settingsChange.OldValue?.FromJson<int?>();
                    int? newSwingPeriod = settingsChange.NewValue?.FromJson<int?>();

                    // A side with no stored period shows the working data set's swing period
                    // instead of an empty cell.
                    row.VisualOldValue = oldSwingPeriod ?? wdsSwingPeriod;
                    row.VisualNewValue = newSwingPeriod ?? wdsSwingPeriod;

                    break;
                }
                case nameof(AuditRecipeParameterSettingsChangeField.BlockedRecipe):
                case nameof(AuditRecipeParameterSettingsChangeField.OptimizeMinPricePerRefNutr):
                case nameof(AuditRecipeParameterSettingsChangeField.FormulaSwingUseConstraints):
                case nameof(AuditRecipeParameterSettingsChangeField.AutocorrectHighestAmount):
                case nameof(AuditRecipeParameterSettingsChangeField.ApplyProductionParameters):
                case nameof(AuditRecipeParameterSettingsChangeField.ApplyIngredientPriceWhenIncluded):
                {
                    row.DataType = NorrorelDataType.Bool;
                    row.VisualOldValue = settingsChange.OldValue?.FromJson<bool?>();
                    row.VisualNewValue = settingsChange.NewValue?.FromJson<bool?>();
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            result.Add(row);

            // Same id-to-entity resolution as in GetGeneralInformationRows, bound to the current
            // settingsChange and row.
            void SetFkValues(Type fkType, bool showDisplayValue = false)
            {
                int? oldValueId = settingsChange.OldValue?.FromJson<int?>();
                int? newValueId = settingsChange.NewValue?.FromJson<int?>();

                IListObjectWithCodeDesc? oldValueEntity = oldValueId.HasValue ? (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(fkType, oldValueId.Value, true) : null;
                IListObjectWithCodeDesc? newValueEntity = newValueId.HasValue ? (IListObjectWithCodeDesc?)_apiClient.ListObjectCache.Get(fkType, newValueId.Value, true) : null;

                row.DataType = NorrorelDataType.Text;
                row.VisualOldValue = showDisplayValue ? oldValueEntity?.DisplayToken.TokenTranslatedValue : oldValueEntity?.DescriptionOrNoDescription;
                row.VisualNewValue = showDisplayValue ? newValueEntity?.DisplayToken.TokenTranslatedValue : newValueEntity?.DescriptionOrNoDescription;
            }

            // Each side stores an enum member name. The non-generic GetByName finds it in the
            // given enum type, and an unknown or null name yields a null display value.
            void SetVisualTokenValueEnum(Type enumType)
            {
                row.DataType = NorrorelDataType.Text;
                row.VisualOldValue = NorrorelEnum.GetByName(enumType, settingsChange.OldValue?.FromJson<string>())?.DisplayToken.TokenTranslatedValue;
                row.VisualNewValue = NorrorelEnum.GetByName(enumType, settingsChange.NewValue?.FromJson<string>())?.DisplayToken.TokenTranslatedValue;
            }
        }

        return result;
    }

    /// <summary>
    /// Produces one row per allergen change, gated by the allergens setting and permission. The
    /// allergen is used without a null check, so it must be in the cache.
    /// </summary>
    public List<AuditTrailAllergensHistoryGridDataRow> GetAllergenRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasAllergensFunctionPermission)
    {
        List<AuditTrailAllergensHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailAllergens
            || !hasAllergensFunctionPermission)
        {
            return result;
        }

        foreach (AuditRecipeAllergenChange allergenChange in auditRecord.Changes.AllergenChanges)
        {
            ListAllergen allergen = _apiClient.ListObjectCache.Get<ListAllergen>(allergenChange.AllergenId, true);

            // Status fields are Text and amount fields are Numeric. Any other field name throws
            // with a message naming it, before the row is built.
            NorrorelDataType dataType = allergenChange.FieldName switch
            {
                nameof(AuditRecipeAllergenChangeField.CalculatedStatus) => NorrorelDataType.Text,
                nameof(AuditRecipeAllergenChangeField.DeclarationStatus) => NorrorelDataType.Text,
                nameof(AuditRecipeAllergenChangeField.Value) => NorrorelDataType.Numeric,
                nameof(AuditRecipeAllergenChangeField.MaxCCValue) => NorrorelDataType.Numeric,
                nameof(AuditRecipeAllergenChangeField.ParticulateValue) => NorrorelDataType.Numeric,
                nameof(AuditRecipeAllergenChangeField.TotalCcValue) => NorrorelDataType.Numeric,
                _ => throw new ArgumentOutOfRangeException($"This field name {allergenChange.FieldName} is not supported in this context")
            };

            AuditTrailAllergensHistoryGridDataRow row = new()
            {
                Code = allergen.Code,
                Description = allergen.DescriptionText,
                ExtendedDescription = allergen.ExtendedDescriptionText,
                Unit = allergen.Unit?.DescriptionText,
                Field = NorrorelEnum.GetByName<AuditRecipeAllergenChangeField>(allergenChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                DataType = dataType,
                VisualOldValue = GetVisualValue(allergenChange.OldValue),
                VisualNewValue = GetVisualValue(allergenChange.NewValue)
            };

            result.Add(row);

            // Captures the current allergenChange and allergen. Status names become translated
            // BestmixAllergenStatus tokens, and the four amounts are converted into the allergen's
            // unit by _unitConverterWeight.
            object? GetVisualValue(string value)
            {
                return allergenChange.FieldName switch
                {
                    nameof(AuditRecipeAllergenChangeField.CalculatedStatus) => NorrorelEnum.GetByName<BestmixAllergenStatus>(value.FromJson<string>())?.DisplayToken.TokenTranslatedValue,
                    nameof(AuditRecipeAllergenChangeField.DeclarationStatus) => NorrorelEnum.GetByName<BestmixAllergenStatus>(value.FromJson<string>())?.DisplayToken.TokenTranslatedValue,
                    nameof(AuditRecipeAllergenChangeField.Value) => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    nameof(AuditRecipeAllergenChangeField.MaxCCValue) => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    nameof(AuditRecipeAllergenChangeField.ParticulateValue) => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    nameof(AuditRecipeAllergenChangeField.TotalCcValue) => _unitConverterWeight.ConvertWeightOrVolumeOrOtherFromBaseToUnitSystem(value.FromJson<double?>(), allergen),
                    _ => value.FromJson(dataType)
                };
            }
        }

        return result;
    }

    /// <summary>
    /// Produces one row per claim change, gated by the claims setting and permission. The claim
    /// must be present in the cache.
    /// </summary>
    public List<AuditTrailClaimsHistoryGridDataRow> GetClaimRows(AuditRecord<AuditRecipeChanges> auditRecord, bool hasClaimsFunctionPermission)
    {
        List<AuditTrailClaimsHistoryGridDataRow> result = new();

        if (!_applicationSettings.RecipeAuditTrailClaims
            || !hasClaimsFunctionPermission)
        {
            return result;
        }

        foreach (AuditRecipeClaimChange claimChange in auditRecord.Changes.ClaimChanges)
        {
            ListClaim claim = _apiClient.ListObjectCache.Get<ListClaim>(claimChange.ClaimId, true);

            // Only DeclarationStatus and CalculatedStatus are supported. Both are Text, and any
            // other field name throws with a message naming it.
            NorrorelDataType dataType = claimChange.FieldName switch
            {
                nameof(AuditRecipeClaimChangeField.DeclarationStatus) => NorrorelDataType.Text,
                nameof(AuditRecipeClaimChangeField.CalculatedStatus) => NorrorelDataType.Text,
                _ => throw new ArgumentOutOfRangeException($"This field name {claimChange.FieldName} is not supported in this context")
            };

            AuditTrailClaimsHistoryGridDataRow row = new()
            {
                Code = claim.Code,
                Description = claim.DescriptionText,
                ExtendedDescription = claim.ExtendedDescriptionText,
                Field = NorrorelEnum.GetByName<AuditRecipeClaimChangeField>(claimChange.FieldName)?.DisplayToken.TokenTranslatedValue,
                DataType = dataType,
                VisualOldValue = GetVisualValue(claimChange.OldValue),
                VisualNewValue = GetVisualValue(claimChange.NewValue)
            };

            result.Add(row);

            // Both status fields store a BestmixClaimStatus name, shown as its translated display
            // token, or null when the name is unknown.
            object? GetVisualValue(string value)
            {
                return claimChange.FieldName switch
                {
                    nameof(AuditRecipeClaimChangeField.DeclarationStatus) => NorrorelEnum.GetByName<BestmixClaimStatus>(value.FromJson<string>())?.DisplayToken.TokenTranslatedValue,
                    nameof(AuditRecipeClaimChangeField.CalculatedStatus) => NorrorelEnum.GetByName<BestmixClaimStatus>(value.FromJson<string>())?.DisplayToken.TokenTranslatedValue,
                    _ => value.FromJson(dataType)
                };
            }
        }

        return result;
    }
}
