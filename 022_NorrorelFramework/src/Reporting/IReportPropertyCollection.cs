/*
 * An ITypedList that also exposes a settable PropertyDescriptorCollection of report properties.
 */
using System.ComponentModel;

namespace Norrorel.Framework.Reporting;

public interface IReportPropertyCollection : ITypedList
{
    PropertyDescriptorCollection ReportPropertyDescriptorCollection { get; set; }
}
