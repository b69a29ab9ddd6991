/*
 * Gives report property labels a contract without type arguments, so code can read and set their
 * reference object, binding and index settings, and read their image, size and design-time text,
 * without knowing the generic base's TVal and TRef.
 */
using System;
using System.Collections;
using System.Drawing;
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Reporting.Common
{
  public interface IReportPropertyControl
  {
    Int32? ReferenceObjectId { get; set; }
    string ReferenceObjectType { get; }
    string ReportBindingExpression { get; set; }
    string ReportPropertyName { get; set; }
    IEnumerable ValueObjects { get; }
    string ReferenceObjectName { get; set; }
    int? ValueIndex { get; set; }
    string ForeignkeyPropertyName { get; }
    NorrorelImage Image { get; }
    string GetDesignTimeText();
    Size DefaultSize { get; }
  }
}
