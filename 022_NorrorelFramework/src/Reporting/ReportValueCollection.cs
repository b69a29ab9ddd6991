/*
 * Base for typed lists of blob values that a report binder can walk into. GetItemProperties builds
 * the ReportPropertyDescriptor set for the element type on its first call and keeps it in a
 * property that JSON serialization skips.
 */
using System.Collections;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Norrorel.Framework.Reporting
{
    
    public abstract class ReportValueCollection<TBlobValue> : List<TBlobValue>, IReportPropertyCollection, ITypedList
    {
        protected ReportValueCollection()
        {
            
        }

        /// <summary>
        /// A null sequence gives an empty list instead of an exception.
        /// </summary>
        protected ReportValueCollection(IEnumerable<TBlobValue> blobvalues) : base(blobvalues ?? Enumerable.Empty<TBlobValue>())
        {
            
        }
        
        protected ReportValueCollection(params TBlobValue[] blobvalues) : base(blobvalues)
        {
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return "";
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            // Built on the first call and cached; later calls return the same collection whatever
            // accessors they pass.
            return ReportPropertyDescriptorCollection ?? (ReportPropertyDescriptorCollection = NorrorelReportDataSource.GetCollectionReportPropertyDescriptors(typeof(TBlobValue)));
        }

        [JsonIgnore]
        public PropertyDescriptorCollection ReportPropertyDescriptorCollection { get; set; }
    }
}
