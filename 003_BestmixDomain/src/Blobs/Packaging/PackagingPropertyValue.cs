using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjects;

using Bestmix.Domain.DomainTypes;

using Newtonsoft.Json;

using System;

namespace Bestmix.Domain.Blobs.Packaging
{
    /// <summary>
    /// Domain blob value
    /// </summary>
    public class PackagingPropertyValue : Norrorel.Framework.Blobs.BlobValue
    {

        #region Construtors
        /// <summary>
        /// Initializes a new instance of the PackagingPropertyValue class.
        /// </summary>
        public PackagingPropertyValue() { }

        /// <summary>
        /// Initializes a new instance of the PackagingPropertyValue class.
        /// </summary>
        public PackagingPropertyValue(int packagingPropertyId)
            : this()
        {
            // The id is set through the property, so the change notifications fire during
            // construction as well.
            PackagingPropertyId = packagingPropertyId;
        }
        #endregion
        #region Properties
        private int packagingPropertyId;
        /// <summary>
        /// Gets or sets the packagingProperty identifier.
        /// </summary>
        /// <value>
        /// The packagingProperty identifier.
        /// </value>
        [DomainKeyField(1)]
        [JsonProperty("Id")]
        [DatabaseField]
        public int PackagingPropertyId
        {
            get { return packagingPropertyId; }
            set
            {
                if (packagingPropertyId == value)
                {
                    return;
                }

                packagingPropertyId = value;

                // IsBlocked, Folder and Unit all derive from PackagingProperty, so every dependent
                // member is notified when the id changes.
                NotifyOfPropertyChange(nameof(PackagingProperty));
                NotifyOfPropertyChange(nameof(IsBlocked));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange(nameof(Unit));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(PackagingPropertyId));
            }
        }

        /// <summary>
        /// Gets the packagingProperty.
        /// </summary>
        /// <value>
        /// The packagingProperty.
        /// </value>
        [JsonIgnore]
        public Bestmix.Domain.ListObjects.Packaging.ListPackagingProperty PackagingProperty
        {
            get { return GetListObject<Bestmix.Domain.ListObjects.Packaging.ListPackagingProperty>(PackagingPropertyId); }
        }

        /// <summary>
        /// Gets the domain key.
        /// </summary>
        /// <value>
        /// The domain key.
        /// </value>
        [JsonIgnore]
        public override string DomainKey
        {
            get { return Norrorel.Framework.Core.OverwritableObject.CreateDomainKey(PackagingPropertyId); }
        }

        private double? propertyValue;
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        [JsonProperty("V")]
        [DatabaseField]
        [FieldToken("Value")]
        public double? Value
        {
            get { return propertyValue; }
            set
            {
                // Nullable.Equals compares the wrapped doubles, so going from null to null raises
                // no event.
                if (Nullable.Equals(propertyValue, value))
                {
                    return;
                }

                propertyValue = value;

                NotifyOfPropertyChange();
            }
        }

        private double? visualValue;
        /// <summary>
        /// Gets or sets the visual value.
        /// </summary>
        /// <value>
        /// The visual value.
        /// </value>
        public double? VisualValue
        {
            get { return visualValue; }
            set
            {
                if (Nullable.Equals(visualValue, value))
                {
                    return;
                }

                visualValue = value;

                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is blocked.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is blocked; otherwise, <c>false</c>.
        /// </value>
        [JsonIgnore]
        public bool IsBlocked
        {
            // Like Folder and Unit, this tolerates a missing PackagingProperty.
            get { return PackagingProperty?.BlockedBySecurity ?? false; }
        }

        /// <summary>
        /// Gets the folder.
        /// </summary>
        /// <value>
        /// The folder.
        /// </value>
        [JsonIgnore]
        [FieldToken("Field_Folder")]
        public Bestmix.Domain.ListObjects.ListFolder Folder
        {
            // The ?. operator passes a null id when no packaging property is found. What
            // GetListObject returns for null depends on that method.
            get { return GetListObject<Bestmix.Domain.ListObjects.ListFolder>(PackagingProperty?.FolderId); }
        }

        /// <summary>
        /// Gets the unit.
        /// </summary>
        /// <value>
        /// The unit.
        /// </value>
        [JsonIgnore]
        [FieldToken("Field_Unit")]
        public Bestmix.Domain.ListObjects.ListUnit Unit
        {
            // Uses the same null-tolerant lookup as Folder.
            get { return GetListObject<Bestmix.Domain.ListObjects.ListUnit>(PackagingProperty?.UnitId); }
        }

        #endregion
    }
}
