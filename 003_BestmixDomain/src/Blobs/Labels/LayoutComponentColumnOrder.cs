/*
 * Holds one column's settings in a layout component's column layout: field name, position, width,
 * visibility, alignment and the fixed and fixed-read-only flags. Each setter stores the value and
 * raises a property-change notification only when the new value differs from the stored one.
 * Alignment is stored as a string, and AlignmentEnum exposes it as a NorrorelAlignment by parsing
 * and writing back through that string, so both names stay in step. FieldName and AlignmentEnum
 * are marked JsonIgnore, so Newtonsoft serialization leaves them out.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    public class LayoutComponentColumnOrder : OverwritableObjectWithListObjects, IHasSequence, IMetaModelObject
    {
        private string _fieldName;
        private int _sequence, _width;
        private bool _show;
        private string _alignment;
        private bool _fixed;
        private bool _isFixedReadOnly;

        [JsonIgnore]
        public string FieldName
        {
            get
            {
                return _fieldName;
            }

            set
            {
                // The comparison is ordinal, so a change in letter case alone counts as a change
                // and notifies. Two nulls compare equal, so setting null over null does nothing.
                if (string.Equals(_fieldName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _fieldName = value;
                NotifyOfPropertyChange("FieldName");
            }
        }

        [DatabaseField]
        public int Sequence
        {
            get
            {
                return _sequence;
            }

            set
            {
                if (_sequence == value)
                {
                    return;
                }

                _sequence = value;
                NotifyOfPropertyChange("Sequence");
            }
        }

        [DatabaseField]
        public int Width
        {
            get
            {
                return _width;
            }

            set
            {
                if (_width == value)
                {
                    return;
                }

                _width = value;
                NotifyOfPropertyChange("Width");
            }
        }

        [DatabaseField]
        public bool Show
        {
            get
            {
                return _show;
            }

            set
            {
                if (_show == value)
                {
                    return;
                }

                _show = value;
                NotifyOfPropertyChange("Show");
            }
        }

        [DatabaseField]
        public string Alignment
        {
            get
            {
                return _alignment;
            }

            set
            {
                if (string.Equals(_alignment, value, StringComparison.Ordinal))
                {
                    return;
                }

                _alignment = value;
                // AlignmentEnum is derived from this string, so it is notified here too. A binding
                // to either property then refreshes whether the string or the enum was set.
                NotifyOfPropertyChange("AlignmentEnum");
                NotifyOfPropertyChange("Alignment");
            }
        }

        [DatabaseField]
        public bool Fixed
        {
            get
            {
                return _fixed;
            }

            set
            {
                if (_fixed == value)
                {
                    return;
                }

                _fixed = value;
                NotifyOfPropertyChange("Fixed");
            }
        }

        /// <summary>
        /// Unlike the neighbouring flags, this one carries no DatabaseField attribute.
        /// </summary>
        public bool IsFixedReadOnly
        {
            get
            {
                return _isFixedReadOnly;
            }

            set
            {
                if (_isFixedReadOnly == value)
                {
                    return;
                }

                _isFixedReadOnly = value;
                NotifyOfPropertyChange("IsFixedReadOnly");
            }
        }

        [JsonIgnore]
        public NorrorelAlignment AlignmentEnum
        {
            get
            {
                // Parsed from the stored string on every read; no enum value is cached.
                return NorrorelAlignment.GetByName(Alignment);
            }

            set
            {
                // The new value is compared with the currently parsed alignment, so assigning the
                // same alignment is a no-op. Otherwise the Alignment setter runs, which already
                // notifies AlignmentEnum, so on this path that notification is raised twice.
                if (Equals(AlignmentEnum, value))
                {
                    return;
                }

                Alignment = value.Name;
                NotifyOfPropertyChange("AlignmentEnum");
            }
        }

        public override string ToString()
        {
            // This is null until FieldName has been assigned.
            return FieldName;
        }
    }
}
