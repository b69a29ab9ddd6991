/*
 * A list entry for a packaging set. Unlike its siblings, it derives from ListObject directly and
 * implements its description members itself. The domain key is a Guid, and the security key comes
 * from the owning recipe id. DisplayValue and the description-or-placeholder strings are all
 * computed from Description on read, so the Description setter notifies each of them.
 */
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using Bestmix.Domain.ListObjects.Formulas;
using Norrorel.Framework;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Utilities;
using Formulas_ListRecipe = Bestmix.Domain.ListObjects.Formulas.ListRecipe;

namespace Bestmix.Domain.ListObjects
{
    [DebuggerDisplay("DomainKey:{DomainKey}, Description:{Description?.Text}, Created by: {CreatedByUserName}, {CreatedByUserName}")]
    public sealed class ListPackagingSet : ListObject<PackagingSet>, IHasDescription
    {
        public ListPackagingSet()
        {
        }

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(RecipeId);
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(PackagingSetGuid);

        MultiLanguageTextDto description;

        public MultiLanguageTextDto Description
        {
            get { return this.description; }
            set
            {
                if (Equals(description, value)) return;
                description = value;
                NotifyOfPropertyChange(() => DescriptionOrNoDescription);
                NotifyOfPropertyChange(() => DescriptionOrNoDescriptionWithoutTags);
                NotifyOfPropertyChange(() => DisplayValue);
                NotifyOfPropertyChange(() => DescriptionText);
                // The explicit IHasDescription.Description member is announced under its fully
                // qualified name as a string. A lambda on this type cannot name that explicit
                // implementation directly.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
                NotifyOfPropertyChange(() => Description);
            }
        }

        int recipeId;

        public int RecipeId
        {
            get => recipeId;
            set
            {
                if (recipeId == value) return;
                recipeId = value;
                // SecurityKey is built from RecipeId, so changing the recipe also changes the
                // security key and is announced.
                NotifyOfPropertyChange(() => SecurityKey);
                NotifyOfPropertyChange(() => Recipe);
                NotifyOfPropertyChange(() => RecipeId);
            }
        }

        Guid packagingSetGuid;

        public Guid PackagingSetGuid
        {
            get => packagingSetGuid;
            set
            {
                if (packagingSetGuid == value) return;
                packagingSetGuid = value;
                // DomainKey is built from the Guid, so it is notified with it.
                NotifyOfPropertyChange(() => DomainKey);
                NotifyOfPropertyChange(() => PackagingSetGuid);
            }
        }

        [JsonIgnore]
        public Formulas_ListRecipe Recipe => GetListObject<Formulas_ListRecipe>(RecipeId);

        [JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.GetCurrentDataLanguageText()).DescriptionOrNoDescription();

        [JsonIgnore]
        public string DescriptionOrNoDescriptionWithoutTags => RichTextParser.WithoutCustomFormatTags(this.DescriptionOrNoDescription);

        [JsonIgnore]
        public string DescriptionText => Description?.Text;

        [JsonIgnore]
        IMultiLanguageTextRead IHasDescription.Description => Description;

        /// <summary>
        /// This repeats the user-name lookup with fallback to the raw CreatedBy value, because this
        /// type does not derive from the folder-based base class.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;

        [JsonIgnore]
        public override string DisplayValue => DescriptionOrNoDescription;
    }
}
