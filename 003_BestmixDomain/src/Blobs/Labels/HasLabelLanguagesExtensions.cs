/*
 * Moves the fixed second and third label languages into the extra-language list, but only when
 * that list is empty, and then clears both fixed slots.
 */
using Norrorel.Framework.Extensions;
using System;
using System.Linq;

namespace Bestmix.Domain.Blobs.Labels
{
    public static class HasLabelLanguagesExtensions
    {
        public static void MoveLanguage2And3ToExtraLanguagesIfNeeded(this IHasLabelLanguages e)
        {
            if (e.ExtraLanguageIds.EntityIds.IsNullOrEmpty())
            {
                if (e.Language2Id != null)
                {
                    // A language equal to Language1Id is dropped rather than added, but its slot
                    // is still cleared.
                    if (e.Language2Id.Value != e.Language1Id)
                    {
                        e.ExtraLanguageIds.EntityIds.Add(e.Language2Id.Value);
                    }
                    e.Language2Id = null;
                }
                if (e.Language3Id != null)
                {
                    if (e.Language3Id.Value != e.Language1Id)
                    {
                        // Keeps the same id from being added twice when Language2 and Language3
                        // match.
                        if (!e.ExtraLanguageIds.EntityIds.Contains(e.Language3Id.Value))
                        {
                            e.ExtraLanguageIds.EntityIds.Add(e.Language3Id.Value);
                        }
                    }
                    e.Language3Id = null;
                }
            }
        }
    }
}
