using System;
using Norrorel.Framework.Blobs;
using Norrorel.Framework.Core;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Utilities;
using Bestmix.Domain.DomainObjects;
using Newtonsoft.Json;

namespace Bestmix.Domain.ListObjects
{
    /// <summary>
    /// List entry for a claim, keyed by Code and secured by its folder. JSON skips both keys, so
    /// they are rebuilt from Code and FolderId after loading.
    /// </summary>
    [Serializable]
    public sealed class ListClaim : ListObjectWithCodeDescFolder<Claim>
    {
        /// <summary>
        /// Key value for addressing the ListObject. From OverwritableObject. Returns a string concatenation of Code.
        /// </summary>
        [JsonIgnore]
        public override string DomainKey => CreateDomainKey(Code);

        /// <summary>
        /// Key value for addressing privileges to one ListObject. From OverwritableObject. Returns FolderId.
        /// </summary>
        [JsonIgnore]
        public override string SecurityKey => CreateSecurityKey(FolderId);

        private MultiLanguageText fixedText;
        public MultiLanguageText FixedText
        {
            get => fixedText;
            set
            {
                // Uses == on the MultiLanguageText reference, so assigning the same instance again
                // raises no notification.
                if (fixedText == value) return;
                fixedText = value;
                NotifyOfPropertyChange("FixedText");
            }
        }

    }
}
