using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.DomainObjects.Domainkeys;

namespace Norrorel.Framework.ListObjects
{
    /// <summary>
    /// A list object is the lightweight row form of a domain record, and it carries the identity,
    /// audit, image, security and display contracts in one type. Filtering and security helpers can
    /// therefore take any row without casting.
    /// </summary>
    public interface IListObject :
        IHasId,
        IHasAuditFields,
        IHasImage,
        ISecurityItem,
        ICanBeBlockedBySecurity,
        IOverwritable,
        IHasDomainKey,
        IMapsToDomainType,
        IHasDisplayValue,
        IHasDisplayToken,
        IHasListViewDisplayValue,
        IHasSecurityKey,
        IHasUnblockedDomainKeyAndCode
    {
        /// <summary>
        /// Debug information about the list object
        /// </summary>
        string DebugValue { get; }
        /// <summary>
        /// Returns the id together with its type, so that ids from different domain types cannot be
        /// confused.
        /// </summary>
        NorrorelTypedId GetTypedId();

        /// <summary>
        /// This is the text shown when the object appears as a relation on another record, which
        /// can differ from DisplayValue.
        /// </summary>
        string DisplayValueAsRelation { get; }

        /// <summary>
        /// Setting this replaces the image that IHasImage would normally give for this row.
        /// </summary>
        NorrorelEnums.NorrorelImage OverrideImage { get; set; }

        /// <summary>
        /// Blanks the row for a user without access to it.
        /// </summary>
        void ConvertToObjectWithoutPermissions(bool forRetrievalById = false);
    }

    /// <summary>
    /// This interface is used for the common pattern of most list objects that have Code and one or more descriptions
    /// </summary>
    public interface IListObjectWithCodeDesc : IHasCode, IListObject
    {
        /// <summary>
        /// Stores the resolved description text, which DescriptionText and ExtendedDescriptionText
        /// then return without reading the blob again.
        /// </summary>
        void SetCachedDescriptions(string description);

        /// <summary>
        /// Returns a placeholder when there is no description, so callers never get an empty cell.
        /// </summary>
        string DescriptionOrNoDescription { get; }

        /// <summary>
        /// Points to the standard Description represented as a string and cached in the list object.
        /// </summary>
        string DescriptionText { get; }

        /// <summary>
        /// Points to the standard ExtendedDescription represented as a string and cached in the list object.
        /// </summary>
        string ExtendedDescriptionText { get; }

        /// <summary>
        /// Points to the standard Description represented as a Blob in the list object.
        /// </summary>
        MultiLanguageTextDto Description { get; set; }

        /// <summary>
        /// Points to the standard ExtendedDescription represented as a Blob in the list object.
        /// </summary>
        MultiLanguageTextDto ExtendedDescription { get; set; }
    }

    /// <summary>
    /// Links a list object back to the domain type it summarises, so that security and navigation
    /// can be checked against that type.
    /// </summary>
    public interface IMapsToDomainType
    {
        NorrorelDomainType GetMappedDomainType();
    }
}
