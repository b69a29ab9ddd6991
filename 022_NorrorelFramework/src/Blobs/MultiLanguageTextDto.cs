/*
 * Stores multi-language text compactly and treats it as a value: a default Text plus optional
 * Translations, each mapping one text to a set of language ids. GetText returns the first
 * translation that lists the requested id, otherwise the default text. FromLocaleValues builds
 * this form from per-language entries and picks the text shared by the most languages as the
 * default. Text and Translations have only getters, so Clone hands back the same instance, and
 * Equals, GetHashCode and CompareTo work on the values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs;

public sealed class MultiLanguageTextDto : IMultiLanguageTextRead, ICloneable<MultiLanguageTextDto>, IComparable
{
    public MultiLanguageTextDto(string text)
    {
        Text = text;
    }
    
    /// <summary>
    /// An empty translation sequence is stored as null, so having no translations has one form for
    /// IsEmpty, GetText and Equals. The sequence is otherwise kept as given; a deferred query, such
    /// as the one FromLocaleValues passes, is evaluated again on each enumeration.
    /// </summary>
    public MultiLanguageTextDto(string text, IEnumerable<Translation> translations)
    {
        Text = text;
        Translations = translations != null && !translations.Any() ? null : translations;
    }

    public static MultiLanguageTextDto FromLocaleValues(IEnumerable<Common.LocaleValue> localeValues)
    {
        // Arrays go on as they are; other sequences are copied to an array so the overload below
        // can use Count.
        return FromLocaleValues((localeValues as Common.LocaleValue[]) ?? localeValues.ToArray());
    }
    
    public static MultiLanguageTextDto FromLocaleValues(IReadOnlyCollection<Common.LocaleValue> localeValues)
    {
        // Returns null rather than an empty DTO when there are no entries or every text is blank.
        if (localeValues.Count == 0)
        {
            return null;
        }

        if (localeValues.All(x => string.IsNullOrWhiteSpace(x.Text)))
        {
            return null;
        }
        
        //NB| if not actual text but only translations
        if (localeValues.Count == 1)
        {
            // A single entry keeps only its text and not its language id, so GetText returns that
            // text for any language.
            return new MultiLanguageTextDto(localeValues.First().Text);
        }

        //...otherwise, do our best to figure out the actual text if only translations
        var groupsOrdered = localeValues.GroupBy(x => x.Text).Select(grouping => 
                (grouping.Key, grouping.Select(x => x.LanguageId).OrderBy(languageId => languageId).ToList())
            ).OrderByDescending(x => x.Item2.Count).ThenBy(x => x.Item2.First());

        // Groups are ordered by how many languages share a text, and ties go to the group with the
        // lowest language id. Example: 1 "A", 2 "B", 3 "A", 4 "B" gives default "A" and one
        // translation "B" for languages 2 and 4.
        var text = groupsOrdered.First().Key;
        var translations=  groupsOrdered
            .Skip(1)
            .Select(x => new Translation(x.Key, x.Item2));

        return new MultiLanguageTextDto(text, translations);
    }

    /// <summary>
    /// Shared instance with null text and no translations.
    /// </summary>
    public static readonly MultiLanguageTextDto Empty = new(null);

    public string Text { get; }

    public IEnumerable<Translation> Translations { get; }

    /// <summary>
    /// Whitespace-only text is not treated as empty here, unlike the list form of
    /// MultiLanguageText.
    /// </summary>
    public bool IsEmpty()
    {
        if (string.IsNullOrEmpty(Text))
        {
            if (Translations is not null)
            {
                return Translations.All(x => string.IsNullOrEmpty(x.Text));
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Translations are checked in order and the first one that lists the id wins; languages
    /// without a translation share the default text, which may be null.
    /// </summary>
    public string GetText(int languageId)
    {
        if (Translations is not null)
        {
            foreach (var translation in Translations)
            {
                foreach (var translationLanguageId in translation.LanguageIds)
                {
                    if (Equals(translationLanguageId, languageId))
                    {
                        return translation.Text;
                    }
                }
            }
        }

        return Text;
    }
    
    public class Translation
    {
        public Translation(string text, IEnumerable<int> languageIds)
        {
            Text = text;
            LanguageIds = languageIds;
        }

        public IEnumerable<int> LanguageIds { get; }
        public string Text { get; }
        
        /// <summary>
        /// Language ids must match in the same order, not just as a set.
        /// </summary>
        protected bool Equals(Translation other)
        {
            return Text == other.Text &&
                   ((LanguageIds ?? Enumerable.Empty<int>().ToList()).SequenceEqual(other.LanguageIds ?? Enumerable.Empty<int>()));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Translation)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Text != null ? Text.GetHashCode() : 0;
                hashCode = LanguageIds != null ? LanguageIds.Aggregate(hashCode, (current, x) => (current * 397) ^ x.GetHashCode()) : 0;
                return hashCode;
            }
        }
    }
    
    public override string ToString()
    {
        return MultiLanguageTextExtensions.GetCurrentDataLanguageText(this);
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    public MultiLanguageTextDto Clone()
    {
        return this;
    }
    
    //---------| Comparison |---------
    
    private bool Equals(MultiLanguageTextDto other)
    {
        return Text == other.Text &&
               ((Translations ?? Enumerable.Empty<Translation>()).SequenceEqual(other.Translations ??
                                                                                Enumerable.Empty<Translation>()));
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        return obj is MultiLanguageTextDto other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = Text != null ? Text.GetHashCode() : 0;
            hashCode =  Translations !=null ?   Translations.Aggregate(hashCode, (current, x) => (current * 397) ^ (x != null ? x.GetHashCode() : 0)) : 0;
            return hashCode;
        }
    }

    public int CompareTo(object obj)
    {
        // Ordinal comparison of the current-language texts; an argument that is not a DTO compares
        // as null, which sorts first.
        return string.Compare(ToString(), (obj as MultiLanguageTextDto)?.ToString(), StringComparison.Ordinal);
    }
}
