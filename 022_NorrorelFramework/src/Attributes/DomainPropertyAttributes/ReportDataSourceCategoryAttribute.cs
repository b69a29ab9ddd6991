/*
 * Attribute holding one read-only string. With no AttributeUsage, it may go on any target, once
 * per member.
 */
using System;

namespace Norrorel.Framework.Attributes.DomainPropertyAttributes
{
    public class ReportDataSourceCategoryAttribute : Attribute
    {
        public string DataSourceCategory { get; }

        public ReportDataSourceCategoryAttribute(string dataSourceCategory)
        {
            DataSourceCategory = dataSourceCategory;
        }
    }
}
