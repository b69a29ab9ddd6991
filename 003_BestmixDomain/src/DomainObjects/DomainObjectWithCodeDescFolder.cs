using System;
using System.ComponentModel;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.ListObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	/// <summary>
	/// Base class for all Bestmix domain objects that has both a CodeDesc and a Folder as search parameters
	/// </summary>
	public abstract class DomainObjectWithCodeDescFolder : DomainObjectWithCodeDesc, IHasFolder, IHasFolderId
	{
		#region Fields

		private int folderId;

		#endregion


		#region Properties
		
		[FieldToken("Field_Folder")]
		[ReadOnlyForExistingEntity, RequiredField, DatabaseField, AlwaysAvailableField, Browsable(false)]
		public virtual int FolderId
		{
			get => folderId;
			set
			{
				if (folderId == value)
					return;

				folderId = value;
				// Folder is derived from FolderId, so listeners showing the folder must be told to
				// re-read it whenever the id changes.
				NotifyOfPropertyChange(nameof(Folder));
				NotifyOfPropertyChange(nameof(FolderId));
			}
		}

		[FieldToken("Field_Folder")]
		[JsonIgnore]
		[OverviewField(4, "DisplayValue")]
		public virtual ListFolder Folder => GetListObject<ListFolder>(FolderId);

		#endregion


		#region Methods

		/// <summary>
		/// Copies the properties to the given object (i.e. setting the copy's properties
		/// in order to set a new entity.
		/// </summary>
		/// <param name="domainObject">Clone where the properties are set.</param>
		protected void CloneProperties<TDomainObject>(TDomainObject domainObject) where TDomainObject : DomainObjectWithCodeDescFolder
		{
			// Id, Ts and WorkingCopyId are copied as well, so the copy stands for the same stored
			// entity rather than a new one.
			domainObject.Id = Id;
			domainObject.Ts = Ts;
			domainObject.WorkingCopyId = WorkingCopyId;
			domainObject.Code = Code;
			domainObject.CreatedBy = CreatedBy;
			domainObject.CreatedOn = CreatedOn;
			domainObject.ModifiedBy = ModifiedBy;
			domainObject.ModifiedOn = ModifiedOn;
			// Descriptions are cloned rather than shared, so editing the copy's text leaves this
			// object's text unchanged; a null description stays null.
			domainObject.Description = Description?.Clone();
			domainObject.ExtendedDescription = ExtendedDescription?.Clone();
			domainObject.FolderId = FolderId;

			// Field errors are carried over so the copy shows the same validation state as the
			// source.
			domainObject.FieldErrors.OverwriteFrom(FieldErrors, false);
		}
		
		// ReSharper disable RedundantOverriddenMember

		/// <summary>
		/// Returns the creator edit date in local time.
		/// </summary>
		[JsonIgnore]
		public override DateTime CreatedOnLocalTime => base.CreatedOnLocalTime;

		/// <summary>
		/// Returns the name of the creator of the domain object.
		/// </summary>
		[JsonIgnore]
		public override string CreatedByUserName 
		{
			get 
			{
				// When no user matches the CreatedBy key, the raw CreatedBy value is shown instead
				// of a name.
				var createdUser = GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy));
				return createdUser != null ? createdUser.Name : CreatedBy;
			}
		}

		/// <summary>
		/// Returns the last modify date in local time.
		/// </summary>
		[JsonIgnore]
		public override DateTime ModifiedOnLocalTime => base.ModifiedOnLocalTime;

		/// <summary>
		/// Returns the name of the user who edited the domain object last.
		/// </summary>
		[JsonIgnore]
		public override string ModifiedByUserName 
		{
			get 
			{
				// Falls back to the raw ModifiedBy value when no user is found for that key.
				var modifiedUser = GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy));
				return modifiedUser != null ? modifiedUser.Name : ModifiedBy;
			}
		}

		// ReSharper restore RedundantOverriddenMember

		#endregion
	}
}
