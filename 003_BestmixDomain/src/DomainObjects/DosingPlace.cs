/*
 * Declares a dosing place, a folder-held record that takes its domain key from Code and its
 * security key from FolderId.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Core;
using Newtonsoft.Json;

namespace Bestmix.Domain.DomainObjects
{
	/// <summary>
	/// A dosing place.
	/// </summary>
	public class DosingPlace : DomainObjectWithCodeDescFolder
	{
		#region Properties

		/// <summary>
		/// The key is built from Code alone, with no sub type.
		/// </summary>
		[JsonIgnore]
		public override string DomainKey => CreateDomainKey(Code);

		/// <summary>
		/// Follows FolderId, which is marked read-only for existing entities.
		/// </summary>
		[JsonIgnore]
		public override string SecurityKey => CreateSecurityKey(FolderId);

		#endregion
	}
}
