/*
 * Row contract for internal material constraints, with typed values and constraints, display
 * order, read-only and decimal settings, and a custom row colour.
 */
using System.Collections.Generic;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.Dtos.Formulas;

public interface IInternalMaterialConstraintRow: IHasCustomRowColor
{
    /// <summary>
    /// Values come both keyed by string here and as the list below; both are settable on their own,
    /// so an implementer has to keep them consistent.
    /// </summary>
    Dictionary<string, ExtraConstraintTypedValue> VisualValuesDic { get; set; }
    List<ExtraConstraintTypedValue> VisualValues { get; set; }

    Dictionary<string, InternalMaterialConstraint> InternalMaterialConstraintsDic { get; set; }

    int? NumberOfDecimals { get; }

    bool IsMaterial { get; }
    string FieldName  { get; set; }
    bool IsReadOnly { get; }

    string TokenName { get; set; }

    string ExtraConstraintTypeName { get; set; }
    double? DisplaySequence { get; set; }
}
