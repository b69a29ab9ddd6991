/*
 * A serializable collection of ConfigurationTagValue entries, created either empty or filled
 * through AddRange from the given sequence.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    [Serializable]
    public class ConfigurationTagCollection : BlobValueCollection<ConfigurationTagValue>
    {
        public ConfigurationTagCollection() { }

        public ConfigurationTagCollection(IEnumerable<ProductTagValue> content) => AddRange(content);
    }
}
