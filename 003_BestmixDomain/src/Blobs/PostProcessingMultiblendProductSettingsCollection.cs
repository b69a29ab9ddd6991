/*
 * Holds the multiblend product field settings. The parameterless constructor starts empty, and the
 * other adds the given settings through the base AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class PostProcessingMultiblendProductSettingsCollection : BlobValueCollection<PostProcessingMultiblendProductSettings>
    {
        public PostProcessingMultiblendProductSettingsCollection()
        {
            
        }

        public PostProcessingMultiblendProductSettingsCollection(IEnumerable<PostProcessingMultiblendProductSettings> action)
        {
            base.AddRange(action);
        }
    }
}
