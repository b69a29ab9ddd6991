/*
 * Declares how expression evaluation reads and writes entity values by id. GetValue returns a
 * six-part tuple of the value, a flag and four overlay modes. SetValue stores the same kinds of
 * parts plus the triggering entity, an enzyme flag and the list of used entity ids. GetValueType
 * maps an entity to a Type.
 */
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Enums;
using System;
using System.Collections.Generic;

namespace Bestmix.Business.Calculation;

// Interface for handling the value of an entity during the calculation of expressions
public interface IExpressionsEntityValue
{
    Tuple<object, bool, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode, AnalysisOverlayMode>
        GetValue(int entityId);

    Type GetValueType(IHasUserExpression entity);
    void SetValue(
        int entityId,
        int triggeredEntityId,
        object value,
        bool hasExpressions,
        bool isInfluencedByEnzyme,
        AnalysisOverlayMode analysisOverlayModeAbsolute,
        AnalysisOverlayMode analysisOverlayModeOnProduct,
        AnalysisOverlayMode analysisOverlayModeOnDryMater,
        AnalysisOverlayMode analysisOverlayModeOnReferenceNutrient,
        List<int> usedEntityIds);
}
