/*
 * Describes one material of a recipe for an allergen report and carries that material's allergens.
 * The row is keyed by material id plus material type name. Only the id, type name, optional
 * ingredient overlay text and allergen collection are stored. Every other property is computed on
 * each read: it resolves the material through GetListObject and then reaches its article,
 * customer, folder and descriptions. None of these derived values is cached, so each setter raises
 * change notifications for every property that reads the changed field, which lets bound views
 * refresh them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.DomainPropertyAttributes;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.ListObjects.Formulas;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report
{
    public class ReportRecipeBaseMaterialAllergenValue : BlobValue, IHasIngredientOverlayDescription
    {
        private int _id;
        private string _ingredientOverlayDescription;
        private string _materialTypeName;
        private AllergensCollection _allergens;

        [DomainKeyField(1)]
        public int Id
        {
            get => _id;
            set
            {
                // An equal value returns early, so assigning the same id raises no notifications.
                if (_id == value)
                    return;
                _id = value;
                // Every property computed from Id is announced here. MaterialType is left out
                // because it depends only on the type name.
                NotifyOfPropertyChange(nameof(IngredientId));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialArticle));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(Id));
                
            }
        }

        /// <summary>
        /// Gives Id only for ingredient rows and int.MinValue for any other material type, so
        /// callers can tell non-ingredient rows apart by that value.
        /// </summary>
        [JsonIgnore]
        public int IngredientId => MaterialTypeName == BestmixDomainType.Ingredient.Name ? Id : int.MinValue;

        public string IngredientOverlayDescription
        {
            get => _ingredientOverlayDescription;
            set
            {
                // The comparison is ordinal, and two nulls count as equal and skip notification.
                if (string.Equals(_ingredientOverlayDescription, value, StringComparison.Ordinal))
                    return;
                _ingredientOverlayDescription = value;
                // MaterialDescription is raised too, because a non-blank overlay replaces the
                // material's own description for ingredients.
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(IngredientOverlayDescription));
            }
        }

        [JsonIgnore]
        public NorrorelTypedId MaterialTypedId => NorrorelTypedId.Create(MaterialTypeName, Id);

        /// <summary>
        /// This is the second part of the domain key after Id. EnumNameField ties this string to
        /// the MaterialType property.
        /// </summary>
        [EnumNameField(nameof(MaterialType))]
        [DomainKeyField(2)]
        public string MaterialTypeName
        {
            get => _materialTypeName;
            set
            {
                if (string.Equals(_materialTypeName, value, StringComparison.Ordinal))
                    return;
                _materialTypeName = value;
                NotifyOfPropertyChange(nameof(IngredientId));
                NotifyOfPropertyChange(nameof(MaterialTypedId));
                NotifyOfPropertyChange(nameof(MaterialType));
                NotifyOfPropertyChange(nameof(Material));
                NotifyOfPropertyChange(nameof(MaterialArticle));
                NotifyOfPropertyChange(nameof(MaterialCustomer));
                NotifyOfPropertyChange(nameof(MaterialFolder));
                NotifyOfPropertyChange(nameof(MaterialCode));
                NotifyOfPropertyChange(nameof(MaterialDescription));
                NotifyOfPropertyChange(nameof(MaterialExtendedDescription));
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(MaterialTypeName));
            }
        }

        /// <summary>
        /// Looked up by name on every read, so it follows MaterialTypeName without a stored copy.
        /// </summary>
        [JsonIgnore]
        public NorrorelDomainType MaterialType => NorrorelDomainType.GetByName(MaterialTypeName);

        /// <summary>
        /// Both key fields go into the key, so the same id under two material types yields two
        /// distinct keys.
        /// </summary>
        public override string DomainKey => CreateDomainKey(Id, MaterialTypeName);

        /// <summary>
        /// Resolves the list object for the current type and id. The as cast yields null when that
        /// object is not an IMaterial.
        /// </summary>
        [JsonIgnore]
        public IMaterial Material => GetListObject(MaterialType, Id) as IMaterial;

        [JsonIgnore]
        public AllergensCollection Allergens
        {
            get => _allergens;
            set
            {
                // object.Equals handles null on either side. The allergens are not part of the key
                // and notify only themselves.
                if (Equals(_allergens, value))
                    return;
                _allergens = value;
                NotifyOfPropertyChange(nameof(Allergens));
            }
        }

        /// <summary>
        /// When Material is null or lacks IHasArticle, the id passed on is null. MaterialCustomer
        /// and MaterialFolder follow the same pattern with their own interfaces.
        /// </summary>
        [JsonIgnore]
        public ListArticle MaterialArticle =>
            GetListObject<ListArticle>((Material as IHasArticle)?.ArticleId, true);

        [JsonIgnore]
        public ListCustomer MaterialCustomer =>
            GetListObject<ListCustomer>((Material as IHasCustomer)?.CustomerId, true);

        [JsonIgnore]
        public ListFolder MaterialFolder => GetListObject<ListFolder>((Material as IHasFolder)?.FolderId, true);

        [JsonIgnore]
        public string MaterialCode => Material.Code;

        /// <summary>
        /// Uses the overlay only when the type is Ingredient and the overlay is non-blank.
        /// Whitespace-only text falls through to the material's own description, which is null when
        /// the material does not implement IHasDescription.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead MaterialDescription =>
            MaterialTypeName == BestmixDomainType.Ingredient.Name && !string.IsNullOrWhiteSpace(IngredientOverlayDescription) 
                ? new LanguageIndependentMultiLanguageTextRead(IngredientOverlayDescription) 
                : (Material as IHasDescription)?.Description;

        /// <summary>
        /// Null when the material does not implement IHasExtendedDescription.
        /// </summary>
        [JsonIgnore]
        public IMultiLanguageTextRead MaterialExtendedDescription => (Material as IHasExtendedDescription)?.ExtendedDescription;

        


    }
}
