/*
 * Describes row filters as a three-level tree: a Filter names a table and holds Conditions, each
 * Condition names a table and holds Values, and each Value names a column with an operator, field
 * type and text values. Each level is keyed by its name, Table or Column, and its setters compare
 * strings ignoring case. Only Filter has HasValue, and FilterCollection.WithoutEmpty uses it to
 * keep filters with a non-blank table and at least one condition. List fields start empty, so a
 * new object never has a null list until one is assigned.
 */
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
    public class Filter : BlobValue
    {
        private string _table;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
            public string Table
        {
            get { return _table; }
            set
            {
                // Case-insensitive: setting "Orders" over "orders" keeps the old casing and sends
                // no notification.
                if(string.Equals(_table, value, StringComparison.OrdinalIgnoreCase)) return;
                _table = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                // HasValue and DomainKey read Table, so both are reported with it.
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Table));
            }
        }

        /// <summary>
        /// Starts empty so HasValue is false on a new filter; a null assigned later is handled by
        /// HasValue as no conditions.
        /// </summary>
        private List<Condition> _conditions = new List<Condition>();

        [DatabaseField]
        [JsonProperty]
        public List<Condition> Conditions
        {
            get { return _conditions; }
            set
            {
                // List<T> compares by reference, so only assigning the same instance is skipped;
                // adding to the list in place bypasses this setter and reports no HasValue change.
                if(Equals(_conditions, value)) return;
                _conditions = value;
                NotifyOfPropertyChange(nameof(HasValue));
                NotifyOfPropertyChange(nameof(Conditions));
            }
        }

        [JsonIgnore]
        public bool HasValue => !string.IsNullOrWhiteSpace(Table) && Conditions?.Any() == true;

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Table);
    }
    public class Condition : BlobValue
    {
        private string _table;

        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
        public string Table
        {
            get { return _table; }
            set
            {
                // Same case-insensitive rule as Filter.Table: a change of casing alone is ignored.
                if (string.Equals(_table, value, StringComparison.OrdinalIgnoreCase)) return;
                _table = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Table));
            }
        }


        /// <summary>
        /// Starts empty so a new condition has a usable, non-null list.
        /// </summary>
        private List<Value> _values = new List<Value>();
        [DatabaseField]
        [JsonProperty]
        public List<Value> Values
        {
            get { return _values; }
            set
            {
                // Reference comparison: in-place changes to the list raise no notification.
                if(Equals(_values, value)) return;
                _values = value;
                NotifyOfPropertyChange(nameof(Values));
            }
        }
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Table);
    }

    public class Value : BlobValue
    {
        private string _column;
        [DatabaseField]
        [DomainKeyField(1)]
        [JsonProperty]
        public string Column
        {
            get { return _column; }
            set
            {
                // Column is the key of a value, so a real change also reports DomainKey; a change
                // of casing alone is ignored.
                if (string.Equals(_column, value, StringComparison.OrdinalIgnoreCase)) return;
                _column = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Column));
            }
        }

        private string _operator;
        [DatabaseField]
        [JsonProperty]
        public string Operator
        {
            get { return _operator; }
            set
            {
                // Compared ignoring case, so "IN" over "in" is no change.
                if (string.Equals(_operator, value, StringComparison.OrdinalIgnoreCase)) return;
                _operator = value;
                NotifyOfPropertyChange(nameof(Operator));
            }
        }

        /// <summary>
        /// Starts empty so a new value has a non-null list of texts.
        /// </summary>
        private List<string> _textValues = new List<string>();
        [DatabaseField]
        [JsonProperty]
        public List<string> TextValues
        {
            get { return _textValues; }
            set
            {
                // Only a different list instance counts as a change; editing the list in place
                // raises nothing.
                if(Equals(_textValues, value)) return;
                _textValues = value;
                NotifyOfPropertyChange(nameof(TextValues));
            }
        }

        private string _fieldType;
        [DatabaseField]
        [JsonProperty]
        public string FieldType
        {
            get { return _fieldType; }
            set
            {
                // Compared ignoring case like the other string fields here.
                if(string.Equals(_fieldType, value, StringComparison.OrdinalIgnoreCase)) return;
                _fieldType = value;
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
        
        /// <summary>
        /// Hands the filters straight to the base constructor.
        /// </summary>
        public FilterCollection(IEnumerable<Filter> filters) : base(filters)
        {
        }

        public override BlobValueCollection<Filter> WithoutEmpty()
        {
            // Returns a new collection; example: filters for "A" with one condition and "B" with
            // none give a collection holding only "A".
            return new FilterCollection(this.Where(x=>x.HasValue));
        }
    }
}
