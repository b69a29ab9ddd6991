/*
 * Lets the expression engine read and write nutrient analysis values through an analysis
 * calculator. GetValue returns a nutrient's absolute value together with its enzyme flag and the
 * overlay modes of its four display values. SetValue stores a computed value on the product basis.
 * When the value is not triggered by another entity, it also marks the value as calculated, writes
 * back the flag and the overlay modes, and may lock the value as read-only. Values are always
 * typed as double.
 */
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Calculation;

internal class ExpressionsAnalysisValue : IExpressionsEntityValue
{
    private readonly IAnalysisCalculator _analysisCalculator;
    private readonly bool _calculateValuesOnEndProduct;

    public ExpressionsAnalysisValue(IAnalysisCalculator analysisCalculator, bool calculateValuesOnEndProduct = false)
    {
        _analysisCalculator = analysisCalculator;
        _calculateValuesOnEndProduct = calculateValuesOnEndProduct;
    }

    public Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode> GetValue(int entityId)
    {
        var analysisValue = _analysisCalculator.GetAnalysisValue(entityId);
        // The constructor flag decides whether the absolute value is taken on the end product.
        var value = _analysisCalculator.GetValueAbsolute(analysisValue, _calculateValuesOnEndProduct);
        // With no analysis value for the entity, the flag is false and every overlay mode falls
        // back to the enum default.
        var isInfluencedByEnzyme = analysisValue?.IsInfluencedByEnzyme ?? false;
        var analysisOverlayModeAbsolute = analysisValue?.DisplayValueAbsolute?.OverlayMode ?? default;
        var analysisOverlayModeOnProduct = analysisValue?.DisplayValueOnProduct?.OverlayMode ?? default;
        var analysisOverlayModeOnDryMater = analysisValue?.DisplayValueOnDryMatter?.OverlayMode ?? default;
        var analysisOverlayModeOnReferenceNutrient = analysisValue?.DisplayValueOnReferenceNutrient?.OverlayMode ?? default;
        return new Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>(value, isInfluencedByEnzyme, analysisOverlayModeAbsolute, analysisOverlayModeOnProduct, analysisOverlayModeOnDryMater, analysisOverlayModeOnReferenceNutrient);
    }

    public Type GetValueType(IHasUserExpression entity)
    {
        return typeof(double);
    }

    public void SetValue(int entityId, int triggeredEntityId, object value, bool hasExpressions, bool isInfluencedByEnzyme, AnalysisOverlayMode analysisOverlayModeAbsolute, AnalysisOverlayMode analysisOverlayModeOnProduct, AnalysisOverlayMode analysisOverlayModeOnDryMater, AnalysisOverlayMode analysisOverlayModeOnReferenceNutrient, List<int> usedEntityIds)
    {
        // A value that is not a double becomes null here, and that null is stored as it is.
        var doubleValue = value as double?;

        // Null and zero skip the weight-base conversion, since zero stays zero; only non-zero
        // values are converted before they are stored on the product basis.
        if (doubleValue.HasValue && doubleValue != 0)
            doubleValue = _analysisCalculator.ConvertValueToDisplayValueWeightBase(doubleValue, entityId);

        var analysisValue = _analysisCalculator.SetAnalysisValue(BestmixAnalysisBase.OnProduct, entityId, doubleValue, false);

        // Metadata is updated only when triggeredEntityId is 0.
        if (triggeredEntityId == 0)
        {
            analysisValue.IsCalculatedValue = true;
            analysisValue.IsInfluencedByEnzyme = isInfluencedByEnzyme;

            // Each display value can be null, so an overlay mode is written only to the display
            // values that exist.
            if (analysisValue.DisplayValueAbsolute != null)
                analysisValue.DisplayValueAbsolute.OverlayMode = analysisOverlayModeAbsolute;

            if (analysisValue.DisplayValueOnProduct != null)
                analysisValue.DisplayValueOnProduct.OverlayMode = analysisOverlayModeOnProduct;

            if (analysisValue.DisplayValueOnDryMatter != null)
                analysisValue.DisplayValueOnDryMatter.OverlayMode = analysisOverlayModeOnDryMater;

            if (analysisValue.DisplayValueOnReferenceNutrient != null)
                analysisValue.DisplayValueOnReferenceNutrient.OverlayMode = analysisOverlayModeOnReferenceNutrient;

            var subType = _analysisCalculator.NutrientsById[entityId].DomainSubTypeName;

            // Sum nutrients are always locked, while ratio nutrients are locked only when they
            // have no expressions.
            if (subType == BestmixNutrientType.SumNutrient.Name || (subType == BestmixNutrientType.RatioNutrient.Name && !hasExpressions))
            {
                analysisValue.IsReadOnly = true;
            }
        }
    }
}
