/*
 * Collection of StatusSetting entries whose WithoutEmpty keeps only enabled settings.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class StatusSettingCollection : BlobValueCollection<StatusSetting>
    {
        public StatusSettingCollection()
        {
        }

        public StatusSettingCollection(IEnumerable<StatusSetting> content) => this.AddRange(content);

        /// <summary>
        /// A disabled setting counts as empty, so of A enabled and B disabled only A remains.
        /// </summary>
        public override BlobValueCollection<StatusSetting> WithoutEmpty() => new StatusSettingCollection(this.Where(x => x.IsEnabled));
    }
}
