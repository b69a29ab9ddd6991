/*
 * Flattens a material price value blob into a bindable row of display text, ids, price limits,
 * site flags and permissions. The explicit conversion is the only code here that fills it: it
 * reads the blob's material through optional capability interfaces, so a field stays null, or 0
 * for an id, when the material is missing or lacks that capability. The PropertyChanged attribute
 * weaves change notification into the settable properties, and the computed HasPrice and HasValue
 * report which of the price and its limits are present.
 */
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Enums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using System.ComponentModel;
using PropertyChanged;

namespace Bestmix.Domain.Dtos.MaterialPriceLists
{
    /// <inheritdoc cref="INotifyPropertyChanged" />
    /// <inheritdoc cref="IHasSiteAvailabilityFlag" />
    /// <inheritdoc cref="IHasAssignedToSiteFlag" />
    /// <inheritdoc cref="ISecurityItem" />
    [AddINotifyPropertyChangedInterface]
    public class MaterialPriceValueDto : IHasSiteAvailabilityFlag, IHasAssignedToSiteFlag, ISecurityItem, ICanBeBlockedBySecurity
    {
        public string DomainKey { get; set; }
        public string MaterialCode { get; set; }
        public string MaterialDescription { get; set; }
        public string MaterialExtendedDescription { get; set; }
        public string MaterialFolder { get; set; }
        public string MaterialCustomer { get; set; }
        public string MaterialSite { get; set; }
        public int? MaterialVersion { get; set; }
        public string MaterialVersionInformation { get; set; }
        public string MaterialAnimalType { get; set; }

        public string MaterialArticleCode { get; set; }
        public string MaterialArticleDescription { get; set; }
        /// <summary>
        /// Filled from the blob's ingredient rather than its material; null when the ingredient,
        /// its price base or its translation token is null.
        /// </summary>
        public string MaterialPriceBase { get; set; }
        /// <summary>
        /// False when the blob has no product; otherwise copied from the product's active version
        /// flag.
        /// </summary>
        public bool MaterialIsActive { get; set; }
        public string MaterialStatus { get; set; }

        public string Unit { get; set; }
        public double? Price { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }

        /// <inheritdoc />
        public bool IsAvailableForSelectedSite { get; set; }

        /// <inheritdoc />
        public bool IsAssignedToSelectedSite { get; set; }

        /// <summary>
        /// MaterialId is copied directly, while the other ids fall back to 0 when the material
        /// lacks the matching interface.
        /// </summary>
        public int MaterialId { get; set; }
        public int MaterialFolderId { get; set; }
        public int MaterialCustomerId { get; set; }
        /// <summary>
        /// The site id is read through IHasSite, while MaterialSite text comes from
        /// IHasSiteDescription, so one can be set without the other.
        /// </summary>
        public int MaterialSiteId { get; set; }

        public bool HasPrice => this.Price.HasValue;
        /// <summary>
        /// True if any of price, minimum or maximum is set; for example Price null and Minimum 5
        /// gives HasPrice false but HasValue true.
        /// </summary>
        public bool HasValue => HasPrice || Minimum.HasValue || Maximum.HasValue;

        /// <summary>
        /// Comes from the blob's packaging material measure, so it is null for a blob without a
        /// packaging material.
        /// </summary>
        public string MaterialMeasureDescription { get; set; }

        public bool BlockedBySecurity { get; set; }

        /// <summary>
        /// Permission and the three permission flags are each copied from the blob on their own;
        /// nothing here derives one from another.
        /// </summary>
        public EntityPermission Permission { get; set; }
        public bool HasReadPermission { get; set; }
        public bool HasUpdatePermission { get; set; }
        public bool HasDeletePermission { get; set; }

        /// <summary>
        /// Builds a new DTO from the blob; blobValue itself is dereferenced without a null check,
        /// so it must not be null, while each nested material, ingredient, product or packaging
        /// link may be.
        /// </summary>
        public static explicit operator MaterialPriceValueDto(MaterialPriceValue blobValue) => new()
        {
            DomainKey = blobValue.DomainKey,
            MaterialCode = blobValue.Material?.Code,
            MaterialDescription = blobValue.Material?.DescriptionText,
            MaterialExtendedDescription = blobValue.Material?.ExtendedDescriptionText,
            MaterialFolder = (blobValue.Material as IHasFolder)?.Folder?.DisplayValue,
            MaterialSite = (blobValue.Material as IHasSiteDescription)?.SiteDescription,
            MaterialCustomer = (blobValue.Material as IHasCustomerIdDescription)?.CustomerDescription,
            MaterialVersion = (blobValue.Material as IHasVersion)?.Version,
            MaterialVersionInformation = (blobValue.Material as IHasVersionInformation)?.VersionInformationText,
            MaterialAnimalType = (blobValue.Material as IHasAnimalType)?.AnimalType?.DescriptionText,

            MaterialArticleCode = (blobValue.Material as IHasArticle)?.Article?.Code,
            MaterialArticleDescription = (blobValue.Material as IHasArticle)?.Article?.DescriptionText,
            MaterialPriceBase = blobValue.Ingredient?.PriceBase?.TranslateToken?.TokenTranslatedValue,
            MaterialIsActive = blobValue.Product?.ActiveVersion ?? false,
            MaterialStatus = (blobValue.Material as IHasStatus)?.Status?.DescriptionOrNoDescription,

            Unit = blobValue.DisplayUnit,
            Price = blobValue.VisualValue.Value,
            Minimum = blobValue.VisualMinimum,
            Maximum = blobValue.VisualMaximum,

            IsAvailableForSelectedSite = blobValue.IsAvailableForSelectedSite,
            IsAssignedToSelectedSite = blobValue.IsAssignedToSelectedSite,

            MaterialId = blobValue.MaterialId,
            MaterialFolderId = (blobValue.Material as IHasFolder)?.FolderId ?? 0,
            MaterialCustomerId = (blobValue.Material as IHasCustomerIdDescription)?.CustomerId ?? 0,
            MaterialSiteId = (blobValue.Material as IHasSite)?.SiteId ?? 0,

            MaterialMeasureDescription = blobValue.PackagingMaterial?.Measure?.DescriptionOrNoDescription,

            BlockedBySecurity = blobValue.BlockedBySecurity,

            Permission = blobValue.Permission,
            HasReadPermission = blobValue.HasReadPermission,
            HasUpdatePermission = blobValue.HasUpdatePermission,
            HasDeletePermission = blobValue.HasDeletePermission
        };
    }
}
