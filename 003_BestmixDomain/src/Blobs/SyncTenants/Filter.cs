using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.SyncTenants
{
    /// <summary>
    /// A sync filter for one table. Its domain key is the table name, so a collection holds at most
    /// one filter per table.
    /// </summary>
    public class Filter : BlobValue
    {
        private string vba;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
            public string Table
        {
            get { return vba; }
            set
            {
                // The comparison ignores case, so changing only the casing of the table name
                // raises no notifications and keeps the old spelling.
                if(string.Equals(vba, value, StringComparison.OrdinalIgnoreCase)) return;
                vba = value;
                // DomainKey and HasValue both derive from Table, so listeners are told about them
                // as well.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Table));
            }
        }

        private List<Condition> vbb = new List<Condition>();

        [DatabaseField]
        [JsonProperty]
        public List<Condition> Conditions
        {
            get { return vbb; }
            set
            {
                // Equals on lists compares references, so assigning the same list instance after
                // changing its items raises no notification.
                if(Equals(vbb, value)) return;
                vbb = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Conditions));
            }
        }

        [JsonIgnore]
        public bool HasValue => !string.IsNullOrWhiteSpace(Table) && Conditions?.Any() == true;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Table);
    }
    /// <summary>
    /// One condition of a filter, keyed by its table name. Its values are matched by column.
    /// </summary>
    public class Condition : BlobValue
    {
        private string vbc;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
        public string Table
        {
            get { return vbc; }
            set
            {
                if (string.Equals(vbc, value, StringComparison.OrdinalIgnoreCase)) return;
                vbc = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Table));
            }
        }


        private List<Value> vbd = new List<Value>();
        [DatabaseField]
        [JsonProperty]
        public List<Value> Values
        {
            get { return vbd; }
            set
            {
                if(Equals(vbd, value)) return;
                vbd = value;
                NotifyOfPropertyChange(nameof(Values));
            }
        }
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Table);
    }

    /// <summary>
    /// One column test inside a condition. TextValues holds the operands as strings, and FieldType
    /// records how they are typed.
    /// </summary>
    public class Value : BlobValue
    {
        private string vbe;
        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
        public string Column
        {
            get { return vbe; }
            set
            {
                // As with Table, a rename that only changes case is ignored.
                if (string.Equals(vbe, value, StringComparison.OrdinalIgnoreCase)) return;
                vbe = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Column));
            }
        }

        private string vbf;
        [DatabaseField]
        [JsonProperty]
        public string Operator
        {
            get { return vbf; }
            set
            {
                if (string.Equals(vbf, value, StringComparison.OrdinalIgnoreCase)) return;
                vbf = value;
                NotifyOfPropertyChange(nameof(Operator));
            }
        }

        private List<string> vbg = new List<string>();
        [DatabaseField]
        [JsonProperty]
        public List<string> TextValues
        {
            get { return vbg; }
            set
            {
                if(Equals(vbg, value)) return;
                vbg = value;
                NotifyOfPropertyChange(nameof(TextValues));
            }
        }

        private string vbh;
        [DatabaseField]
        [JsonProperty]
        public string FieldType
        {
            get { return vbh; }
            set
            {
                if(string.Equals(vbh, value, StringComparison.OrdinalIgnoreCase)) return;
                vbh = value;
                NotifyOfPropertyChange(nameof(FieldType));
            }
        }

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Column);

    }

    public class FilterCollection : BlobValueCollection<Filter>
    {
        public FilterCollection()
        {
        }
        
        public FilterCollection(IEnumerable<Filter> filters) : base(filters)
        {
        }

        /// <summary>
        /// Filters without a table or without conditions are dropped. The result is a new
        /// collection, and this one is left unchanged.
        /// </summary>
        public override BlobValueCollection<Filter> WithoutEmpty()
        {
            return new FilterCollection(this.Where(x=>x.HasValue));
        }
    }
}
