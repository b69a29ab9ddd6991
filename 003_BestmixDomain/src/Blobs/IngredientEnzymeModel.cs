/*
 * Holds one enzyme-model assignment for a feed ingredient as a blob entry: an animal type id,
 * which forms the domain key, and an optional enzyme model id. Both ids resolve to list objects
 * through GetListObject. Every security member is read through the resolved animal type rather
 * than stored here. Setters raise change notifications for the computed properties that depend on
 * them, so bound views re-read them.
 */
namespace Bestmix.Domain.Blobs
{
    using System;
    using Norrorel.Framework.Attributes.DomainPropertyAttributes;
    using Norrorel.Framework.Blobs;
    using Norrorel.Framework.Core;
    using Norrorel.Framework.DomainObjectInterfaces;
    using Norrorel.Framework.Enums;
    using Bestmix.Domain.ListObjects;
    using Newtonsoft.Json;
    using Norrorel.Framework.Attributes;

    /// <summary>
    /// Klasse für die Enzymmodelle eines Futtermittels
    /// </summary>
    public class IngredientEnzymeModel : BlobValue, ISecurityItem
    {
        /// <summary>
        /// Referenzschlüssel
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(this.AnimalTypeId);

        /// <summary>
        /// <see cref="AnimalTypeId" />
        /// </summary>
        private int animalTypeId;

        /// <summary>
        /// <see cref="EnzymeModelId" />
        /// </summary>
        private int? enzymeModelId;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public IngredientEnzymeModel()
        {
        }

        /// <summary>
        /// ID des Tierarttyps
        /// </summary>
        [ProtectedField]
        [DomainKeyField(1)]
        [JsonProperty("ATId")]
        [RequiredField]
        [DatabaseField]
        [FieldToken("Field_AnimalType")]
        public int AnimalTypeId
        {
            get
            {
                return this.animalTypeId;
            }

            set
            {
                // Assigning the current value returns early, so a no-op set raises no
                // notifications.
                if (this.animalTypeId == value)
                {
                    return;
                }

                this.animalTypeId = value;
                // DomainKey, AnimalType and all five security members are computed from the animal
                // type id, so each is notified here; the id itself is notified last, after the
                // field already holds the new value.
                this.NotifyOfPropertyChange(nameof(this.DomainKey));
                this.NotifyOfPropertyChange(nameof(this.AnimalType));
                this.NotifyOfPropertyChange(nameof(this.BlockedBySecurity));
                this.NotifyOfPropertyChange(nameof(this.Permission));
                this.NotifyOfPropertyChange(nameof(this.HasReadPermission));
                this.NotifyOfPropertyChange(nameof(this.HasUpdatePermission));
                this.NotifyOfPropertyChange(nameof(this.HasDeletePermission));
                this.NotifyOfPropertyChange(nameof(this.AnimalTypeId));
            }
        }

        /// <summary>
        /// Tierarttyp-Objekt
        /// </summary>
        [JsonIgnore]
        public ListAnimalType AnimalType => this.GetListObject<ListAnimalType>(this.AnimalTypeId);

        /// <summary>
        /// ID des Enzymmodells
        /// </summary>
        [ProtectedField]
        [JsonProperty("EMId")]
        [DatabaseField]
        [FieldToken("Field_EnzymeModel")]
        public int? EnzymeModelId
        {
            get
            {
                return this.enzymeModelId;
            }

            set
            {
                if (this.enzymeModelId == value)
                {
                    return;
                }

                // Only EnzymeModel depends on this id. It is not part of the domain key, and the
                // collection's WithoutEmpty drops entries whose id is null.
                this.enzymeModelId = value;
                this.NotifyOfPropertyChange(nameof(this.EnzymeModel));
                this.NotifyOfPropertyChange(nameof(this.EnzymeModelId));
            }
        }

        /// <summary>
        /// Enzymmodell-Objekt
        /// </summary>
        [JsonIgnore]
        public ListEnzymeModel EnzymeModel => this.GetListObject<ListEnzymeModel>(this.EnzymeModelId);

        #region ISecurityItem Member

        /// <inheritdoc />
        [JsonIgnore]
        public bool BlockedBySecurity
        {
            get
            {
                // No flag is stored: each read takes the value from the animal type list object
                // resolved for the current AnimalTypeId.
                return this.AnimalType.BlockedBySecurity;
            }

            set
            {
                // The setter exists for the interface. Setting the value it already reports is a
                // no-op, and any other value throws NotSupportedException, because the getter only
                // reflects the animal type.
                if (this.BlockedBySecurity == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public EntityPermission Permission
        {
            get
            {
                // Permission likewise comes from the resolved animal type, and the setter below
                // follows the same rule: an equal value is accepted, any other value throws.
                return this.AnimalType.Permission;
            }

            set
            {
                if (this.Permission == value)
                {
                    return;
                }

                throw new NotSupportedException();
            }
        }

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasReadPermission => this.AnimalType.HasReadPermission;

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasUpdatePermission => this.AnimalType.HasUpdatePermission;

        /// <inheritdoc />
        [JsonIgnore]
        public bool HasDeletePermission => this.AnimalType.HasDeletePermission;

        #endregion
    }
}
