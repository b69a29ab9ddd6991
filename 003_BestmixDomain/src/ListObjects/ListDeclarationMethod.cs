/*
 * Holds one declaration method as a list entry: a Code, a multi-language Description and the id of
 * the declaration set it belongs to. Each setter returns early when the new value equals the
 * current one. Otherwise it stores the value and raises change notifications for the property and
 * for every computed member that reads it, so DomainKey and DisplayValue follow Code, and the
 * description texts follow Description. Lookups and computed text carry JsonIgnore, so only the
 * stored values are serialized.
 */
using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public sealed class ListDeclarationMethod : ListObject<DeclarationMethod>, IHasCode, IHasDescription {

[JsonIgnore]
        public override string DomainKey {
            get { return CreateDomainKey(Code); }
        }
[JsonIgnore]
        public override string SecurityKey {
            // Unlike the folder-based list objects in this group, the security key is created
            // without any argument.
            get { return CreateSecurityKey(); }
        }
        private int _DeclarationSetId;
        public int DeclarationSetId {
            get { return _DeclarationSetId; }
            set {
                if (_DeclarationSetId == value)
                    return;
                _DeclarationSetId = value;
                // DeclarationSet is notified too because that lookup is resolved from this id on
                // each read.
                NotifyOfPropertyChange("DeclarationSet");
                NotifyOfPropertyChange("DeclarationSetId");
            }
        }
        [JsonIgnore]
        public ListDeclarationSet DeclarationSet
        {
            get {
                // Resolved from DeclarationSetId on every get; nothing is cached in this class.
                return GetListObject<ListDeclarationSet>(DeclarationSetId);
            }
        }

        private string _Code;
        public string Code
        {
            get { return _Code; }
            set
            {
                // The comparison ignores case, so changing "ab" to "AB" returns early: the stored
                // Code stays "ab" and no notification is raised.
                if (string.Equals(_Code, value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _Code = value;
                NotifyOfPropertyChange(nameof(this.DomainKey));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange(nameof(this.Code));
            }
        }
        private MultiLanguageTextDto _Description;
        public MultiLanguageTextDto Description
        {
            get { return _Description; }
            set
            {
                // Static object.Equals accepts null on either side; an equal value or the same
                // instance returns early.
                if (Equals(_Description, value))
                    return;

                _Description = value;
                NotifyOfPropertyChange(nameof(this.DescriptionOrNoDescription));
                NotifyOfPropertyChange(nameof(this.DisplayValue));
                NotifyOfPropertyChange(nameof(this.DescriptionText));
                // The interface member is implemented explicitly, so its full name is notified
                // separately for listeners bound through IHasDescription.
                NotifyOfPropertyChange("Norrorel.Framework.DomainObjectInterfaces.IHasDescription.Description");
                NotifyOfPropertyChange(nameof(this.Description));
            }
        }
[JsonIgnore]
        public override string DisplayValue {
            // For Code "M1" and description text "Wet", this gives "M1 - Wet".
            get { return $"{Code} - {DescriptionOrNoDescription}"; }
        }
[JsonIgnore]
        public string DescriptionOrNoDescription => (Description?.GetCurrentDataLanguageText()).DescriptionOrNoDescription();
/// <summary>
/// Unlike DescriptionOrNoDescription, this returns empty text when Description is null.
/// </summary>
[JsonIgnore]
        public string DescriptionText => Description?.GetCurrentDataLanguageText() ?? string.Empty;
[JsonIgnore]
        IMultiLanguageTextRead IHasDescription.Description => Description;
    }
}
