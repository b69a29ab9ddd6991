/*
 * Turns one production-order audit record into display rows for three history grids: material
 * constraints, lot constraints and nutrient constraints. Each public method first checks an
 * application setting and the caller's composition permission, and returns an empty list if either
 * is off. It then finds the audited order among the included production orders to fill the
 * sub-item column. For each change, it resolves the referenced object from those orders or from
 * the API client's list-object cache, skipping changes whose object is not found. Old and new
 * values are deserialized from JSON; numeric material and lot values pass through the composition
 * helper, and nutrient values pass through the unit converter chosen by constraint type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Business.Helpers.Procision.ProductionOrders;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.AuditTrail.Records;
using Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder;
using Bestmix.Domain.Dtos.AuditTrail.Records.ProductionOrder.Enums;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Procision;
using Bestmix.Frontend.ViewModels.Dtos.AuditTrail;
using Newtonsoft.Json;

namespace Bestmix.Frontend.ViewModels.Helpers.AuditTrail;

/// <summary>
/// Keeps its constructor arguments in read-only fields. Every method builds a fresh list per call,
/// so results do not depend on earlier calls.
/// </summary>
public class ProductionOrderAuditTrailRowHelper
{
    /// <summary>
    /// Searched by Id in two ways: for the audited order itself, and for material constraints whose
    /// material is a production order. An order absent from this list gives an empty sub-item, or a
    /// dropped material row.
    /// </summary>
    private readonly List<ProductionOrder> _includedProductionOrders;
    private readonly ApplicationSettings _applicationSettings;
    private readonly ProductionOrderCompositionHelper _productionOrderCompositionHelper;
    private readonly UnitConverterNutrient _unitConverterNutrient;
    private readonly INorrorelApiClient _apiClient;

    public ProductionOrderAuditTrailRowHelper(List<ProductionOrder> includedProductionOrders, ApplicationSettings applicationSettings, ProductionOrderCompositionHelper compositionHelper,
        UnitConverterNutrient unitConverterNutrient, INorrorelApiClient apiClient)
    {
        _includedProductionOrders = includedProductionOrders;
        _applicationSettings = applicationSettings;
        _productionOrderCompositionHelper = compositionHelper;
        _unitConverterNutrient = unitConverterNutrient;
        _apiClient = apiClient;
    }

    /// <summary>
    /// The local functions below capture recordProductionOrder and fetchExternalConstraint, so both
    /// are computed once per record before the loop uses them.
    /// </summary>
    public List<AuditTrailMaterialConstraintsHistoryGridDataRow> GetMaterialConstraintsRows(AuditRecord<AuditProductionOrderChanges> auditRecord, bool hasCompositionPermission)
    {
        var rows = new List<AuditTrailMaterialConstraintsHistoryGridDataRow>();

        // Without the material-constraints setting or the permission, the grid gets an empty list
        // rather than null.
        if (!_applicationSettings.ProductionOrderAuditTrailMaterialConstraints || !hasCompositionPermission)
        {
            return rows;
        }

        // May be null when the audited order is not included; SubItem on every row then stays null
        // through the null-conditional chain.
        var recordProductionOrder = _includedProductionOrders.FirstOrDefault(x => x.Id == auditRecord.EntityId);

        // Computed once over all changes. If even one change uses the AmountExternalSum type,
        // every later constraint-type token lookup for this record loads the external constraint.
        var fetchExternalConstraint = auditRecord.Changes.MaterialConstraintChanges
            .Any(x => x.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountExternalSum.Name);

        foreach (var materialConstraintChange in auditRecord.Changes.MaterialConstraintChanges)
        {
            var materialType = NorrorelDomainType.GetByName(materialConstraintChange.MaterialTypeName);

            // Production-order materials are resolved from the included orders rather than the
            // cache. A change whose order is not in that list produces no row.
            if (materialType.Name == BestmixDomainType.ProductionOrder.Name)
            {
                var productionOrder = _includedProductionOrders.Where(x => x.Id == materialConstraintChange.MaterialId).FirstOrDefault();

                if (productionOrder != null)
                {
                    var row = GetMaterialConstraintsHistoryGridRow(
                        productionOrder.Product.Image, productionOrder.Product.Code, productionOrder.DescriptionText, productionOrder.ExtendedDescriptionText, productionOrder.Site,
                        productionOrder.Customer, materialConstraintChange);

                    rows.Add(row);
                }
            }
            else
            {
                // The cached object is cast to IListObjectWithCodeDesc for code and description.
                // Site and customer are read only when the object also implements IHasSite or
                // IHasCustomer; otherwise they stay null. A null lookup result skips the change.
                var materialListObject = (IListObjectWithCodeDesc)_apiClient.ListObjectCache.Get(materialType.ListObjectType, materialConstraintChange.MaterialId, false);

                if (materialListObject != null)
                {
                    var row = GetMaterialConstraintsHistoryGridRow(
                        materialListObject.Image, materialListObject.Code, materialListObject.DescriptionText, materialListObject.ExtendedDescriptionText,
                        (materialListObject as IHasSite)?.Site, (materialListObject as IHasCustomer)?.Customer,
                        materialConstraintChange);

                    rows.Add(row);
                }
            }
        }

        return rows;

        // Declared after the return, but as a local function it is still callable from the loop
        // through GetMaterialConstraintsHistoryGridRow. Blank or whitespace type names yield no
        // token.
        NorrorelTranslateToken GetConstraintTypeToken(string constraintTypeName)
        {
            if (string.IsNullOrWhiteSpace(constraintTypeName))
                return null;

            ListExternalConstraint externalConstraint = null;

            if (fetchExternalConstraint)
            {
                // A missing setting falls back to the type's default value. In that case an empty
                // ListExternalConstraint is used instead of a cache lookup, so its description
                // comes from an unpopulated object.
                var externalConstraintId = _applicationSettings.ReferenceExternalConstraintId ?? default;

                externalConstraint = externalConstraintId != default
                ? _apiClient.ListObjectCache.Get<ListExternalConstraint>(externalConstraintId, true)
                : new();
            }

            // When no change in the record uses the external sum type, externalConstraint stays
            // null and the helper receives a null description.
            return ProductionOrderMaterialConstraintHelper.GetTranslatedConstraintType(constraintTypeName, externalConstraint?.DescriptionOrNoDescription);
        }

        // Sets DataType and both visual values according to the changed field. A null field name
        // leaves all three unset. Any unrecognized name throws ArgumentOutOfRangeException, with
        // the name as parameter name, which aborts the whole GetMaterialConstraintsRows call.
        void SetValueTypesIntoRow(AuditProductionOrderMaterialConstraintChange materialConstraintChange, AuditTrailMaterialConstraintsHistoryGridDataRow row)
        {
            switch (materialConstraintChange.FieldName)
            {
                case nameof(AuditProductionOrderMaterialConstraintChangeField.Use):
                    row.DataType = NorrorelDataType.Bool;
                    // A null JSON string stays null; anything else must parse as a bool.
                    row.VisualOldValue = materialConstraintChange.OldValue == null ? null : materialConstraintChange.OldValue.FromJson<bool>();
                    row.VisualNewValue = materialConstraintChange.NewValue == null ? null : materialConstraintChange.NewValue.FromJson<bool>();
                    break;
                case nameof(AuditProductionOrderMaterialConstraintChangeField.Minimum):
                case nameof(AuditProductionOrderMaterialConstraintChangeField.Maximum):
                case nameof(AuditProductionOrderMaterialConstraintChangeField.LowerLimit):
                case nameof(AuditProductionOrderMaterialConstraintChangeField.UpperLimit):
                {
                    row.DataType = NorrorelDataType.Numeric;
                    // Parsed as nullable double so that a JSON null also becomes null before
                    // conversion. ConvertToVisual then receives the constraint type name to decide
                    // the display form.
                    var oldValue = materialConstraintChange.OldValue == null ? null : materialConstraintChange.OldValue.FromJson<double?>();
                    var newValue = materialConstraintChange.NewValue == null ? null : materialConstraintChange.NewValue.FromJson<double?>();
                    row.VisualOldValue = _productionOrderCompositionHelper.ConvertToVisual(oldValue, materialConstraintChange.ConstraintTypeName);
                    row.VisualNewValue = _productionOrderCompositionHelper.ConvertToVisual(newValue, materialConstraintChange.ConstraintTypeName);
                    break;
                }
                case null:
                    break;
                default:
                    throw new ArgumentOutOfRangeException(materialConstraintChange.FieldName);
            }
        }

        // Shared row builder for both lookup branches above, so production-order materials and
        // cached materials fill the same columns.
        AuditTrailMaterialConstraintsHistoryGridDataRow GetMaterialConstraintsHistoryGridRow(
            NorrorelImage image, string code, string descriptionText, string extendedDescriptionText, ListSite site, ListCustomer customer,
            AuditProductionOrderMaterialConstraintChange materialConstraintChange)
        {
            // Field is the translated display token of the field enum, and null when the name
            // matches no enum member. OldType holds the constraint-type token from the local
            // function above.
            var row = new AuditTrailMaterialConstraintsHistoryGridDataRow
            {
                Image = image,
                Code = code,
                Description = descriptionText,
                ExtendedDescription = extendedDescriptionText,
                Site = site?.DescriptionText,
                Customer = customer?.DescriptionText,
                Field = ((NorrorelEnum)NorrorelEnum.GetByName<AuditProductionOrderMaterialConstraintChangeField>(materialConstraintChange.FieldName))?.DisplayToken.TokenTranslatedValue,
                OldType = GetConstraintTypeToken(materialConstraintChange.ConstraintTypeName),
                Action = materialConstraintChange.ActionName,
                SubItem = recordProductionOrder?.Product?.DisplayValue,
            };

            // Runs after the initializer because value columns and DataType depend on the field
            // name and are kept out of the object initializer.
            SetValueTypesIntoRow(materialConstraintChange, row);

            return row;
        }
    }

    /// <summary>
    /// Gated by the same material-constraints setting as GetMaterialConstraintsRows, plus the
    /// composition permission.
    /// </summary>
    public List<AuditTrailLotConstraintsHistoryGridDataRow> GetLotConstraintRows(AuditRecord<AuditProductionOrderChanges> auditRecord, bool hasCompositionPermission)
    {
        var rows = new List<AuditTrailLotConstraintsHistoryGridDataRow>();

        if (!_applicationSettings.ProductionOrderAuditTrailMaterialConstraints || !hasCompositionPermission)
        {
            return rows;
        }

        var recordProductionOrder = _includedProductionOrders.FirstOrDefault(x => x.Id == auditRecord.EntityId);

        foreach (var lotConstraintChange in auditRecord.Changes.LotConstraintChanges)
        {
            // A lot not returned by the cache produces no row for that change.
            var lot = _apiClient.ListObjectCache.Get<ListLot>(lotConstraintChange.LotId, false);

            if (lot != null)
            {
                // Material columns come from the lot's linked material through null-conditional
                // access. Site, customer and version are filled only when that material implements
                // IHasSite, IHasCustomer or IHasVersion respectively.
                var row = new AuditTrailLotConstraintsHistoryGridDataRow
                {
                    // Lot.
                    Code = lot.Code,
                    Description = lot.DescriptionText,
                    ExtendedDescription = lot.ExtendedDescriptionText,
                    Site = lot.Site?.DescriptionText,
                    StorageBin = lot.StorageBinDescription,
                    StorageLocation = lot.StorageLocation,

                    // Material.
                    MaterialCode = lot.LinkedMaterial?.Code,
                    MaterialDescription = lot.LinkedMaterial?.DescriptionText,
                    MaterialExtendedDescription = lot.LinkedMaterial?.ExtendedDescriptionText,
                    MaterialSite = (lot.LinkedMaterial as IHasSite)?.Site?.DescriptionText,
                    MaterialCustomer = (lot.LinkedMaterial as IHasCustomer)?.Customer?.DescriptionText,
                    MaterialVersion = (lot.LinkedMaterial as IHasVersion)?.Version,

                    // Constraints.
                    Field = ((NorrorelEnum)NorrorelEnum.GetByName<AuditProductionOrderLotConstraintChangeField>(lotConstraintChange.FieldName))?.DisplayToken.TokenTranslatedValue,

                    // Sub items.
                    SubMaterial = recordProductionOrder?.Product?.DisplayValue,
                };

                // Fills DataType and the old and new values after construction, as in the material
                // path.
                SetValueTypesIntoRow(lotConstraintChange, row);

                rows.Add(row);
            }
        }

        return rows;

        void SetValueTypesIntoRow(AuditProductionOrderLotConstraintChange lotConstraintChange, AuditTrailLotConstraintsHistoryGridDataRow row)
        {
            // Unlike the material version, there is no case for null and no default, so a null or
            // unknown field name falls through silently.
            switch (lotConstraintChange.FieldName)
            {
                // Unknown field names leave the value columns empty rather than throwing.
                case nameof(AuditProductionOrderLotConstraintChangeField.Use):
                    {
                        row.DataType = NorrorelDataType.Bool;
                        row.VisualOldValue = lotConstraintChange.OldValue == null ? null : lotConstraintChange.OldValue.FromJson<bool>();
                        row.VisualNewValue = lotConstraintChange.NewValue == null ? null : lotConstraintChange.NewValue.FromJson<bool>();
                        break;
                    }
                // Quantities are converted for display using the change's own constraint type
                // name, just like material minimum and maximum values.
                case nameof(AuditProductionOrderLotConstraintChangeField.MinimumQuantity):
                case nameof(AuditProductionOrderLotConstraintChangeField.MaximumQuantity):
                    {
                        row.DataType = NorrorelDataType.Numeric;
                        var oldValue = lotConstraintChange.OldValue == null ? null : lotConstraintChange.OldValue.FromJson<double?>();
                        var newValue = lotConstraintChange.NewValue == null ? null : lotConstraintChange.NewValue.FromJson<double?>();
                        row.VisualOldValue = _productionOrderCompositionHelper.ConvertToVisual(oldValue, lotConstraintChange.ConstraintTypeName);
                        row.VisualNewValue = _productionOrderCompositionHelper.ConvertToVisual(newValue, lotConstraintChange.ConstraintTypeName);
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Uses a separate nutrient-constraints setting, but the same composition permission as the
    /// other two grids.
    /// </summary>
    public List<AuditTrailNutrientConstraintsHistoryGridDataRow> GetNutrientConstraintsRows(AuditRecord<AuditProductionOrderChanges> auditRecord, bool hasCompositionPermission)
    {
        var rows = new List<AuditTrailNutrientConstraintsHistoryGridDataRow>();

        if (!_applicationSettings.ProductionOrderAuditTrailNutrientConstraints || !hasCompositionPermission)
        {
            return rows;
        }

        var recordProductionOrder = _includedProductionOrders.FirstOrDefault(x => x.Id == auditRecord.EntityId);

        foreach (var nutrientConstraintChange in auditRecord.Changes.NutrientConstraintChanges)
        {
            // A nutrient missing from the cache causes the change to be skipped.
            var nutrient = _apiClient.ListObjectCache.Get<ListNutrient>(nutrientConstraintChange.NutrientId, true);

            if (nutrient != null)
            {
                // The per-nutrient formatter supplies the unit descriptions and the number of
                // decimals shown in the row.
                var unitSystemFormatter = _unitConverterNutrient.UnitSystem.GetFormatter(nutrient.Id);

                // Both values are deserialized into objects carrying a nullable Value and an
                // IsFromEquation flag. Those objects are read directly below.
                var oldValue = nutrientConstraintChange.OldValue.FromJson<AuditProductionOrderNutrientConstraintValue>();
                var newValue = nutrientConstraintChange.NewValue.FromJson<AuditProductionOrderNutrientConstraintValue>();

                // Unit follows the constraint type: Absolute uses the absolute unit, OnVolume uses
                // the volume base unit, and any other name uses the weight base unit. For example,
                // an OnVolume change shows VolumeBaseUnit. NumberOfDecimals always comes from the
                // weight base setting. A null IsFromEquation shows as false.
                var row = new AuditTrailNutrientConstraintsHistoryGridDataRow
                {
                    Code = nutrient.Code,
                    Description = nutrient.DescriptionText,
                    ExtendedDescription = nutrient.ExtendedDescriptionText,
                    Unit = nutrientConstraintChange.ConstraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name ? unitSystemFormatter.AbsoluteUnit?.DescriptionText :
                           nutrientConstraintChange.ConstraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name ? unitSystemFormatter.VolumeBaseUnit?.DescriptionText :
                           unitSystemFormatter.WeightBaseUnit?.DescriptionText,
                    Type = ((NorrorelEnum)NorrorelEnum.GetByName<BestmixFormulaNutrientValueType>(nutrientConstraintChange.ConstraintTypeName))?.DisplayToken.TokenTranslatedValue,
                    Field = ((NorrorelEnum)NorrorelEnum.GetByName<AuditProductionOrderNutrientConstraintChangeField>(nutrientConstraintChange.FieldName))?.DisplayToken.TokenTranslatedValue,
                    NumberOfDecimals = unitSystemFormatter.WeightBaseNumberOfDecimals,
                    DataType = NorrorelDataType.Numeric,
                    OldValueFromEquation = oldValue.IsFromEquation ?? default,
                    NewValueFromEquation = newValue.IsFromEquation ?? default,
                    VisualOldValue = GetNutrientConstraintValue(oldValue.Value, nutrientConstraintChange.NutrientId, nutrientConstraintChange.ConstraintTypeName),
                    VisualNewValue = GetNutrientConstraintValue(newValue.Value, nutrientConstraintChange.NutrientId, nutrientConstraintChange.ConstraintTypeName),
                    SubItem = recordProductionOrder?.Product?.DisplayValue,
                };
                // Every row that reaches this line has the numeric data type, unlike the material
                // and lot grids.
                rows.Add(row);
            }
        }

        return rows;

        // Mirrors the three-way split of the Unit column so the converted value and the shown unit
        // match. For example, an Absolute change goes through the absolute converter, and every
        // unmatched type name goes through the weight-base converter. A null value is passed to
        // the converter unchanged.
        double? GetNutrientConstraintValue(double? value, int nutrientId, string constraintTypeName)
        {
            double? nutrientConstraintValue = null;

            if (constraintTypeName == BestmixFormulaNutrientValueType.Absolute.Name)
            {
                nutrientConstraintValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemAbsolute(value, nutrientId, true);
            }
            else if (constraintTypeName == BestmixFormulaNutrientValueType.OnVolume.Name)
            {
                nutrientConstraintValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemVolumeBase(value, nutrientId, true);
            }
            else
            {
                nutrientConstraintValue = _unitConverterNutrient.ConvertValueFromBaseToUnitSystemWeightBase(value, nutrientId, true);
            }

            return nutrientConstraintValue;
        }
    }
}
