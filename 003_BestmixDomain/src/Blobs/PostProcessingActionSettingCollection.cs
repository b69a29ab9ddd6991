/*
 * Holds post-processing action settings. It can start empty or be filled from a sequence of
 * settings through the base AddRange.
 */
using System.Collections.Generic;
using Norrorel.Framework.Blobs;

namespace Bestmix.Domain.Blobs
{
    public class PostProcessingActionSettingCollection : BlobValueCollection<PostProcessingActionSetting>
    {
        public PostProcessingActionSettingCollection()
        {
            
        }

        public PostProcessingActionSettingCollection(IEnumerable<PostProcessingActionSetting> action)
        {
            base.AddRange(action);
        }
    }
}
