/*
 * Describes a production line by its code, description and folder, plus three selection
 * collections and a constraint-relaxation switch. The constructor assigns an empty instance to
 * each collection, so a new line starts with no selections rather than null references. DomainKey
 * comes from Code and SecurityKey from FolderId. FolderId is overridden only to add attributes
 * marking it required, protected, read-only once the entity exists and hidden from property
 * browsers, while the value itself stays in the base class. Each setter returns early when the new
 * value equals the stored one and otherwise raises a change notification for that property alone.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace Bestmix.Domain.DomainObjects
{
	/// <summary>Represents the Bestmix ProductionLine</summary>
	public class ProductionLine
        : DomainObjectWithCodeDescFolder
    {
        private BlockingEntityIdWithSequenceCollection productionRuleSelections;
        private BlockingEntityIdBlobCollection siteSelections;
        private BlockingEntityIdBlobCollection storageBinSelections;
        private bool allowConstraintRelaxation;

		#region Constructors
		/// <summary>Initializes a new instance of the <see cref="ProductionLine" /> class</summary>
		public ProductionLine()
        {
            // Assigned through the properties, so the same equality check and notification path
            // runs as for later assignments.
            ProductionRuleSelections = new BlockingEntityIdWithSequenceCollection();
            SiteSelections = new BlockingEntityIdBlobCollection();
            StorageBinSelections = new BlockingEntityIdBlobCollection();
        }
		#endregion

		#region DomainKey and SecurityKey
		/// <summary>Returns the domainKey</summary>
		[JsonIgnore]
		public override string DomainKey
        {
            // Depends only on Code, so lines sharing a code share a domain key.
            get { return OverwritableObject.CreateDomainKey(this.Code); }
        }

		/// <summary>Returns the security key</summary>
		[JsonIgnore]
		public override string SecurityKey
        {
            // Because FolderId is read-only for existing entities, this key stays fixed once the
            // line has been saved.
            get { return OverwritableObject.CreateSecurityKey(this.FolderId); }
        }
		#endregion

		#region Properties
		/// <summary>Column: FolderId</summary>
		[DatabaseField()]
        [AlwaysAvailableField()]
        [RequiredField()]
        [ReadOnlyForExistingEntity()]
        [ProtectedField()]
        [FieldToken("Field_Folder")]
		[Browsable(false)]
		public override int FolderId
		{
			// Both accessors forward to the base class, so this override changes only the
			// attributes, not how the value is stored.
			get => base.FolderId;
			set => base.FolderId = value;
		}

		/// <summary>Column: ProductionRuleSelections</summary>
		[DatabaseField()]
        [RefMapId(127)]
        public BlockingEntityIdWithSequenceCollection ProductionRuleSelections
        {
            get => this.productionRuleSelections;
			set
			{
				// object.Equals returns true for two nulls and otherwise uses the collection's own
				// Equals to decide whether anything changed.
				if (object.Equals(this.productionRuleSelections, value))
					return;
				this.productionRuleSelections = value;
				this.NotifyOfPropertyChange(nameof( ProductionRuleSelections ));
			}
		}

		/// <summary>Column: SiteSelections</summary>
		[DatabaseField()]
        [RefMapId(128)]
        public BlockingEntityIdBlobCollection SiteSelections
        {
            get { return this.siteSelections; }
            set
            {
                if (object.Equals(this.siteSelections, value))
                    return;
                this.siteSelections = value;
                this.NotifyOfPropertyChange(nameof(SiteSelections));
            }
        }
		
		/// <summary>Column: StorageBinSelections</summary>
		[DatabaseField()]
        [RefMapId(239)]
        public BlockingEntityIdBlobCollection StorageBinSelections
        {
            get { return this.storageBinSelections; }
            set
            {
                // Same equality rule as the other selection setters: two nulls count as unchanged.
                if (object.Equals(this.storageBinSelections, value))
                    return;
                this.storageBinSelections = value;
                this.NotifyOfPropertyChange(nameof(StorageBinSelections));
            }
        }
		
		/// <summary>Column: AllowConstraintRelaxation</summary>
		[DatabaseField()]
        [FieldToken("Field_AllowConstraintRelaxation")]
        public bool AllowConstraintRelaxation
        {
            get { return this.allowConstraintRelaxation; }
            set
            {
                // The flag defaults to false, so assigning false to a new line raises no
                // notification.
                if (this.allowConstraintRelaxation == value)
                    return;
                this.allowConstraintRelaxation = value;
                this.NotifyOfPropertyChange(nameof(AllowConstraintRelaxation));
            }
        }
        #endregion
    }
}
