/*
 * Holds a portion definition: an optional weight, an optional unit reference and two boolean
 * switches, each persisted as a database column. Its lookup identity comes from Code through
 * DomainKey, and its access scope comes from FolderId through SecurityKey. Every setter compares
 * the new value with the stored one and returns early when nothing changed, so change
 * notifications fire only on a real change. The Unit lookup has no backing field; it is resolved
 * from UnitId on each read, which is why the UnitId setter also announces Unit.
 */
using System;
using Newtonsoft.Json;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.DomainObjects
{
    /// <summary>
    /// Represents the Bestmix Portion
    /// </summary>
    public class Portion : DomainObjectWithCodeDescFolder, IUsesClientSideBusinessLogic
    {
        /// <summary>
        /// Null means no weight has been set; a null unitId likewise means no unit is referenced.
        /// </summary>
        private double? portionWeight;
        private int? unitId;
        private bool useTotalWeight;
        private bool useQuantityOfReferenceNutrient;

        #region Domain Key and Security Key
        /// <summary>
        /// Returns the domainKey
        /// </summary>
        [JsonIgnore]
        public override string DomainKey
        {
            get
            {
                // The key depends only on Code, so two portions with the same code produce the
                // same domain key.
                return OverwritableObject.CreateDomainKey(this.Code);
            }
        }

        /// <summary>
        /// Returns the security key
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey
        {
            get
            {
                // The security key depends only on FolderId, so assigning a different folder
                // changes the key this object is checked against.
                return OverwritableObject.CreateSecurityKey(this.FolderId);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Column: PortionWeight
        /// </summary>
        [DatabaseField()]
        public double? PortionWeight
        {
            get { return this.portionWeight; }
            set
            {
                // Nullable.Equals treats two nulls as equal and a null as unequal to any value, so
                // 2.5 over 2.5 raises nothing while 2.5 over null notifies.
                if (Nullable.Equals(this.portionWeight, value))
                {
                    return;
                }
                this.portionWeight = value;
                this.NotifyOfPropertyChange(nameof(PortionWeight));
            }
        }

        /// <summary>
        /// Column: UnitId
        /// </summary>
        [DatabaseField()]
        [AlwaysAvailableField()]
        public int? UnitId
        {
            get { return this.unitId; }
            set
            {
                if (Nullable.Equals(this.unitId, value))
                {
                    return;
                }
                this.unitId = value;
                // Unit is derived from UnitId, so it is announced together with UnitId; without
                // this, anything bound to Unit would keep showing the previous lookup.
                this.NotifyOfPropertyChange(nameof(Unit));
                this.NotifyOfPropertyChange(nameof(UnitId));
            }
        }

        /// <summary>
        /// Lookup field to 'Unit'
        /// </summary>
        [JsonIgnore()]
        [FieldToken("Field_Unit")]
        public ListUnit Unit
        {
            // Resolved from the current UnitId on every read rather than cached in this class.
            get { return base.GetListObject<ListUnit>(this.UnitId, true); }
        }

        /// <summary>
        /// Column: UseTotalWeight
        /// </summary>
        [DatabaseField()]
        public bool UseTotalWeight
        {
            get { return this.useTotalWeight; }
            set
            {
                // The field defaults to false, so setting false on a new instance raises no
                // notification.
                if (this.useTotalWeight.Equals(value))
                {
                    return;
                }
                this.useTotalWeight = value;
                this.NotifyOfPropertyChange(nameof(UseTotalWeight));
            }
        }

        /// <summary>
        /// Column: UseQuantityOfReferenceNutrient
        /// </summary>
        [DatabaseField()]
        public bool UseQuantityOfReferenceNutrient
        {
            get { return this.useQuantityOfReferenceNutrient; }
            set
            {
                if (this.useQuantityOfReferenceNutrient.Equals(value))
                {
                    return;
                }
                this.useQuantityOfReferenceNutrient = value;
                this.NotifyOfPropertyChange(nameof(UseQuantityOfReferenceNutrient));
            }
        }

        /// <summary>
        /// Explicit interface implementation: it is reachable only through an
        /// IUsesClientSideBusinessLogic reference and forwards both ways to base.OriginalJson, so
        /// both views share one stored value.
        /// </summary>
        string IUsesClientSideBusinessLogic.OriginalJson
        {
            get { return base.OriginalJson; }
            set { base.OriginalJson = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="Portion"/> class
        /// </summary>
        public Portion()
        {
        }
        #endregion
    }
}
