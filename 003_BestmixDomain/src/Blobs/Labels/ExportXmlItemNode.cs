/*
 * Represents one node in a parent-linked hierarchy. Each node has a persisted and serialized Id,
 * an optional ParentId and a SiblingPosition, plus a Code that alone forms DomainKey and
 * DisplayValue. Sequence is an in-memory index that is not a database field, and HierarchicalId
 * mirrors Id. Setters return early on unchanged values and announce every property derived from
 * the one changed.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Newtonsoft.Json;

namespace Bestmix.Domain.Blobs.Labels
{
    public class ExportXmlItemNode : BlobValue, IHierarchical, IHasDisplayToken, IHasImage, IHasCode, IDisplayHierarchical, IHasId, IHasSequence
    {
        public ExportXmlItemNode()
        { }

        /// <summary>
        /// Assigns through the setters, so a new node raises the Id, HierarchicalId, Code,
        /// DomainKey and DisplayValue events. The exception is an id of 0 or a null code, which
        /// match the defaults and return early.
        /// </summary>
        public ExportXmlItemNode(int id, string code)
        {
            Id = id;
            Code = code;
        }

        public override string DomainKey => OverwritableObject.CreateDomainKey(Code);

        public override string DisplayValue => Code;

        private int _id;

        [DatabaseField]
        [JsonProperty("Id")]
        public int Id
        {
            get => _id;
            set
            {
                if (_id == value) { return; }

                _id = value;
                // HierarchicalId is computed from Id, so it must be announced whenever Id changes.
                NotifyOfPropertyChange(nameof(HierarchicalId));
                NotifyOfPropertyChange("Id");
            }
        }

        private string _code;

        [DomainKeyField(1)]
        [DatabaseField]
        [JsonProperty("Code")]
        public string Code
        {
            get => _code;
            set
            {
                if (string.Equals(_code, value)) { return; }

                _code = value;
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(Code));
            }
        }

        [JsonIgnore]
        public int HierarchicalId => Id;

        private int? _parentId;

        /// <summary>
        /// Serialized under "ParentIdId", which differs from the property name, so renaming the
        /// property keeps that key.
        /// </summary>
        [DatabaseField]
        [JsonProperty("ParentIdId")]
        public int? ParentId
        {
            get => _parentId;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against any value as
                // different, so going from null to 0 raises the event.
                if (Nullable.Equals(_parentId, value)) { return; }

                _parentId = value;
                NotifyOfPropertyChange(nameof(ParentId));
            }
        }

        private int _siblingPosition;

        [DatabaseField]
        [JsonProperty("SiblingPosition")]
        public int SiblingPosition
        {
            get => _siblingPosition;
            set
            {
                if (_siblingPosition == value) { return; }

                _siblingPosition = value;
                NotifyOfPropertyChange(nameof(SiblingPosition));
            }
        }

        private int _sequence = 0;

        /// <summary>
        /// Get/Set the sequence of records (i.e index in a list sorted sibling position)
        /// </summary>
        [NonDatabaseField]
        public int Sequence
        {
            get => _sequence;
            set
            {
                if (_sequence == value) { return; }

                _sequence = value;
                NotifyOfPropertyChange(nameof(Sequence));
            }
        }

        /// <summary>
        /// Images.None by default.
        /// </summary>
        [JsonIgnore]
        public NorrorelImage Image => NorrorelImage.None;

        /// <summary>
        /// Returns Code through DisplayValue, so a node without a Code gives null.
        /// </summary>
        public override string ToString()
        { return DisplayValue; }

        /// <summary>
        /// With this explicit implementation, callers using IHasDisplayToken get the base class
        /// DisplayToken, while DisplayValue is overridden to Code.
        /// </summary>
        NorrorelTranslateToken IHasDisplayToken.DisplayToken => base.DisplayToken;
    }
}
