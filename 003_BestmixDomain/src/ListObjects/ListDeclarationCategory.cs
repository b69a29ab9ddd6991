/*
 * Holds a declaration category as a list entry, keeping its state in private fields behind
 * setters. Each setter returns early on an equal value; otherwise it raises a change notification
 * for the property and for the computed properties that read it. Code forms the domain key.
 * FolderId and DeclarationSetId together form the security key and are looked up as folder and
 * declaration set objects on each read. Type and ActionForThreshold are stored only as names and
 * resolved by name when read. Computed and resolved properties carry JsonIgnore, so JSON keeps
 * only the stored values.
 */
using System;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.NorrorelEnums;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListDeclarationCategory : ListObject<DomainObjects.DeclarationCategory>,
        IHasCode, IHasFolder, IHasDescription
    {
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Both ids feed this key, which is why the FolderId and DeclarationSetId setters each
        /// raise a SecurityKey change.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId, DeclarationSetId);

        private string code;
        public string Code
        {
            get => code;
            set
            {
                // Ordinal comparison treats a change in letter case alone as a new value, so "ab"
                // to "AB" still notifies.
                if (string.Equals(code, value, StringComparison.Ordinal)) return;
                code = value;
                // These three are raised because each is computed from Code and would otherwise
                // show a stale value in bound views.
                NotifyOfPropertyChange(nameof(DomainKey));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageTextDto description;
        public MultiLanguageTextDto Description
        {
            get => description;
            set
            {
                if (Equals(description, value)) return;
                description = value;
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(DescriptionOrNoDescriptionWithoutTags));
                NotifyOfPropertyChange(nameof(DisplayValue));
                NotifyOfPropertyChange(nameof(ListViewDisplayValue));

                NotifyOfPropertyChange(nameof(DescriptionText));
                // This name matches the explicit IHasDescription.Description implementation
                // further down, which nameof cannot express, so bindings made through the
                // interface also refresh.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
                NotifyOfPropertyChange();
            }
        }

        private MultiLanguageTextDto pluralDescription;
        public MultiLanguageTextDto PluralDescription
        {
            get => pluralDescription;
            set
            {
                if (Equals(pluralDescription, value)) return;
                pluralDescription = value;
                NotifyOfPropertyChange(nameof(PluralDescriptionText));
                NotifyOfPropertyChange();
            }
        }

        private int folderId;
        public int FolderId
        {
            get => folderId;
            set
            {
                if (folderId == value) return;
                folderId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(Folder));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The folder is looked up from FolderId on every read, so only the id has to be stored or
        /// serialized.
        /// </summary>
        [JsonIgnore]
        public ListFolder Folder => GetListObject<ListFolder>(FolderId, true);

        private int declarationSetId;
        public int DeclarationSetId
        {
            get => declarationSetId;
            set
            {
                if (declarationSetId == value) return;
                declarationSetId = value;
                NotifyOfPropertyChange(nameof(SecurityKey));
                NotifyOfPropertyChange(nameof(DeclarationSet));
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public ListDeclarationSet DeclarationSet => GetListObject<ListDeclarationSet>(DeclarationSetId, true);

        private ListDeclarationCategory declarationCategory;
        [JsonIgnore]
        public ListDeclarationCategory DeclarationCategory
        {
            get => declarationCategory;
            set
            {
                // This link lives only in memory: it is excluded from JSON and raises no change
                // for any other property.
                if (Equals(declarationCategory, value)) return;
                declarationCategory = value;
                NotifyOfPropertyChange();
            }
        }

        private string typeName;
        public string TypeName
        {
            get => typeName;
            set
            {
                if (string.Equals(typeName, value, StringComparison.Ordinal)) return;
                typeName = value;
                // Type has no field of its own and is resolved from this name, so it must be
                // notified whenever the name changes.
                NotifyOfPropertyChange(nameof(Type));
                NotifyOfPropertyChange();
            }
        }
        [JsonIgnore]
        public DeclarationCategoryType Type => NorrorelEnum.GetByName<DeclarationCategoryType>(TypeName);

        private bool printValue;
        public bool PrintValue
        {
            get => printValue;
            set
            {
                if (printValue == value) return;
                printValue = value;
                NotifyOfPropertyChange();
            }
        }

        private bool remove;
        public bool Remove
        {
            get => remove;
            set
            {
                if (remove == value) return;
                remove = value;
                NotifyOfPropertyChange();
            }
        }

        private double? threshold;
        public double? Threshold
        {
            get => threshold;
            set
            {
                // Nullable comparison treats two nulls as equal, but null and 0 as different, so
                // clearing a threshold of 0 still notifies.
                if (threshold == value) return;
                threshold = value;
                NotifyOfPropertyChange();
            }
        }

        private string actionForThresholdName;
        public string ActionForThresholdName
        {
            get => actionForThresholdName;
            set
            {
                if (string.Equals(actionForThresholdName, value, StringComparison.Ordinal)) return;
                actionForThresholdName = value;
                NotifyOfPropertyChange(nameof(ActionForThreshold));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// The only stored state is ActionForThresholdName. The getter resolves it by name, and the
        /// setter writes the value's Name back, so assigning null clears the name.
        /// </summary>
        [JsonIgnore]
        public DeclarationCategoryActionForThreshold ActionForThreshold
        {
            get => NorrorelEnum.GetByName<DeclarationCategoryActionForThreshold>(ActionForThresholdName);
            set
            {
                if (Equals(ActionForThreshold, value)) return;
                ActionForThresholdName = value?.Name;
                NotifyOfPropertyChange(nameof(ActionForThreshold));
            }
        }

        /// <summary>
        /// The parentheses end the null-conditional chain before the extension call. With a null
        /// Description, the extension therefore still runs and receives null instead of the whole
        /// expression being skipped.
        /// </summary>
        [JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.GetCurrentDataLanguageText()).DescriptionOrNoDescription();

        [JsonIgnore]
        public string DescriptionOrNoDescriptionWithoutTags
        {
            get
            {
                return RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription);
            }
        }

        /// <summary>
        /// Like DescriptionOrNoDescription, a null Description is allowed here and gives no
        /// text.
        /// </summary>
        [JsonIgnore]
        public string DescriptionText => !FullAllergenHighlight ? Description?.GetCurrentDataLanguageText() : RichTextParser.WithFullHighlight(Description?.GetCurrentDataLanguageText());

        [JsonIgnore]
        public string PluralDescriptionText => PluralDescription.GetCurrentDataLanguageText();

        /// <summary>
        /// Strips custom format tags from the description, so code "C1" with a tagged description
        /// "Milk" becomes "C1 - Milk".
        /// </summary>
        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {RichTextParser.WithoutCustomFormatTags(DescriptionOrNoDescription)}";

        /// <summary>
        /// DisplayValue is virtual, so the cast to ListObject still dispatches to the override
        /// above; both properties therefore give the same text.
        /// </summary>
        [JsonIgnore]
        public override string ListViewDisplayValue => ((ListObject)this).DisplayValue;

        [JsonIgnore]
        IMultiLanguageTextRead IHasDescription.Description => Description;

        private bool fullAllergenHighlight;
        public bool FullAllergenHighlight
        {
            get => fullAllergenHighlight;
            set
            {
                if (fullAllergenHighlight == value) return;
                fullAllergenHighlight = value;
                // DescriptionText is the only computed property that reads this flag, so it is the
                // only one notified besides the flag itself.
                NotifyOfPropertyChange(nameof(DescriptionText));
                NotifyOfPropertyChange();
            }
        }

        /// <summary>
        /// Looks up the user whose domain key is built from CreatedBy and shows that user's name.
        /// If no user matches, the stored CreatedBy value is shown unchanged.
        /// </summary>
        [JsonIgnore]
        public override string CreatedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(CreatedBy))?.Name ?? CreatedBy;

        [JsonIgnore]
        public override string ModifiedByUserName => GetListObjectByDomainKey<ListUser>(CreateDomainKey(ModifiedBy))?.Name ?? ModifiedBy;
    }
}
