/*
 * List entry for a data language. It adds a nullable display sequence that raises a change
 * notification only when the value really changes. Its display text, domain key and security key
 * come from the inherited code, description and folder.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Extensions;
using System.Resources;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    public class ListDataLanguage : ListObjectWithCodeDescFolder<DomainObjects.DataLanguage>, IDataLanguage
    {
        private double? displaySequence;

        public double? DisplaySequence
        {
            get => displaySequence;
            set
            {
                if (displaySequence == value) return;
                displaySequence = value;
                NotifyOfPropertyChange();
            }
        }

        [JsonIgnore]
        public override string DisplayValue => $"{Code} - {DescriptionText.DescriptionOrNoDescription()}";

        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);
    }
}
