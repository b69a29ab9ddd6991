/*
 * Reports what a formula save produced: the saved formula and its dimension, the saved sub-recipes
 * and their dimensions, and a map from formula id to dimension id. Each saved object is reduced to
 * a DomainObjectDto holding id, timestamp, audit fields and, for products, tags.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.DomainObjects;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.ListObjects;

namespace Bestmix.Domain.Dtos.Formulas;

public class SaveFormulaResult
{
    public DomainObjectDto? SavedFormula { get; set; }
    public DomainObjectDto? SavedFormulaDimension { get; set; }
    public List<DomainObjectDto>? SavedSubRecipes { get; set; }
    public List<DomainObjectDto>? SavedSubRecipeDimensions { get; set; }
    public Dictionary<int, int>? SavedSubRecipeDimensionIdsByFormulaId { get; set; }

    public class DomainObjectDto
    {
        /// <summary>
        /// Leaves every property at its default, so Id is 0 and every reference is null.
        /// </summary>
        public DomainObjectDto()
        {
        }

        /// <summary>
        /// Copies the id, timestamp and audit fields from any domain object. ProductTags and
        /// OriginalLinkedTags are filled only when the object is a Product; otherwise they stay
        /// null.
        /// </summary>
        public DomainObjectDto(DomainObject domainObject)
        {
           Id = domainObject.Id;
           Ts = domainObject.Ts;
           ModifiedOn = domainObject.ModifiedOn;
           ModifiedBy = domainObject.ModifiedBy;
           CreatedOn = domainObject.CreatedOn;
           CreatedBy = domainObject.CreatedBy;
           if (domainObject is Product product)
           {
               ProductTags = product.ProductTags;
               OriginalLinkedTags = product.OriginalLinkedTags;
           }
        }

        public int Id { get; set; }
        public string? Ts { get; set; }
        public DateTime ModifiedOn { get; set; }
        public string? ModifiedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public string? CreatedBy { get; set; }
        public ProductTagCollection? ProductTags { get; set; }
        public List<ListTag>? OriginalLinkedTags { get; set; }
    }
}
