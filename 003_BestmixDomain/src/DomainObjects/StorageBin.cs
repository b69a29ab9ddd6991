/*
 * Represents a storage bin keyed by Code and secured by FolderId. It pairs stored values
 * (StartOutlet, FlatBaseQuantity, TypeName) with Visual counterparts that carry no DatabaseField
 * attribute, plus a VisualTotalAvailableQuantity that is never null. Type is not stored. Each read
 * parses TypeName into a StorageBinType, so the TypeName setter notifies both.
 */
using System;
using System.ComponentModel;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	public class StorageBin : DomainObjectWithCodeDescFolder
	{
		public StorageBin()
		{
		}

		#region NorrorelInternal Members
        [JsonIgnore]
		public override string DomainKey
		{
			get
			{
				return CreateDomainKey(this.Code);
			}
		}
        [JsonIgnore]
		public override string SecurityKey
		{
			get
			{
				return CreateSecurityKey(this.FolderId);
			}
		}
		#endregion

		#region Overridden by StorageBin
        /// <summary>
        /// Re-declared only to attach attributes; both accessors pass straight through to the base
        /// FolderId, which SecurityKey reads.
        /// </summary>
        [Browsable(false)]
        [ProtectedField]
        [RequiredField]
        [DatabaseField]
        [FieldToken(nameof(Bestmix.Domain.TranslateTokens.BestmixToken.Field_Folder))]
        [ReadOnlyForExistingEntity]
        [AlwaysAvailableField]
        public override int FolderId
        {
            get
            {
                return base.FolderId;
            }
            set { base.FolderId = value; }
        }
		#endregion

        private double? _startOutlet;
        [DatabaseField]
        public double? StartOutlet
        {
            get { return this._startOutlet; }
            set
            {
                // Nullable.Equals treats null and 0.0 as different, so clearing a start outlet of
                // 0 to null still notifies.
                if(Nullable.Equals(this._startOutlet, value))
                    return;

                this._startOutlet = value;
                this.NotifyOfPropertyChange("StartOutlet");
            }
        }

        private double? _visualStartOutlet;
        public double? VisualStartOutlet
        {
            get { return this._visualStartOutlet; }
            set
            {
                if(Nullable.Equals(this._visualStartOutlet, value))
                    return;

                this._visualStartOutlet = value;
                this.NotifyOfPropertyChange("VisualStartOutlet");
            }
        }

        /// <summary>
        /// Unlike the other quantities, this one is non-nullable and starts at 0.
        /// </summary>
        private double _visualTotalAvailableQuantity;
        public double VisualTotalAvailableQuantity
        {
            get { return this._visualTotalAvailableQuantity; }
            set
            {
                // This is a plain == on double. NaN never equals itself, so assigning NaN again
                // notifies each time, while 0.0 and -0.0 compare equal and do not notify.
                if (this._visualTotalAvailableQuantity == value)
                    return;

                this._visualTotalAvailableQuantity = value;
                this.NotifyOfPropertyChange(nameof(this.VisualTotalAvailableQuantity));
            }
        }
        
        private string _typeName;
        [DatabaseField]
        public string TypeName
        {
            get { return this._typeName; }
            set
            {
                if (String.Equals(this._typeName, value, StringComparison.Ordinal))
                    return;

                this._typeName = value;
                // These are string literals, not nameof, so renaming Type or TypeName means
                // editing them too. Type is raised because it is derived from this field.
                this.NotifyOfPropertyChange("Type");
                this.NotifyOfPropertyChange("TypeName");
            }
        }
        [JsonIgnore]
        public NorrorelEnums.StorageBinType Type
        {
            // Resolved through the generic NorrorelEnum.GetByName on each read rather than cached.
            get { return NorrorelEnum.GetByName<NorrorelEnums.StorageBinType>(this.TypeName); }
        }

        private double? _flatBaseQuantity;
        [DatabaseField]
        public double? FlatBaseQuantity
        {
            get { return this._flatBaseQuantity; }
            set
            {
                if(Nullable.Equals(this._flatBaseQuantity, value))
                    return;

                this._flatBaseQuantity = value;
                this.NotifyOfPropertyChange("FlatBaseQuantity");
            }
        }

        private double? _visualFlatBaseQuantity;
        public double? VisualFlatBaseQuantity
        {
            get { return this._visualFlatBaseQuantity; }
            set
            {
                // Uses the same null-aware equality check as the stored FlatBaseQuantity.
                if (Nullable.Equals(this._visualFlatBaseQuantity, value))
                    return;

                this._visualFlatBaseQuantity = value;
                this.NotifyOfPropertyChange("VisualFlatBaseQuantity");
            }
        }
    }
}
