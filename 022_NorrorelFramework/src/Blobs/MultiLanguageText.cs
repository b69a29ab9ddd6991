/*
 * Holds one text per data language in one of two forms. At first it keeps a compact
 * MultiLanguageTextDto, and reads go straight to it. Enumeration, SetText, SetTextAll and
 * WithoutEmpty convert it into a list of LocaleValue entries, one per available data language, and
 * drop the DTO; after that, reads, trimming and GetDto work from the list. The set of languages
 * comes from a static delegate shared by all instances, so it drives initialization, equality and
 * hashing. Change notifications go to PropertyChanged subscribers and, for the current language,
 * on to the NotifyParent callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Norrorel.Framework.BlobInterfaces;
using Norrorel.Framework.Cloning;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects.Common;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Newtonsoft.Json;

namespace Norrorel.Framework.Blobs;

public sealed class MultiLanguageText : INotifyPropertyChanged, IBlob, IMetaModelObject, IEnumerable<Common.LocaleValue>, IComparable, IMultiLanguageTextRead, ICloneable<MultiLanguageText>
{
    private MultiLanguageTextDto _dto;
    private List<Common.LocaleValue> _localeValues;

    //default is empty set.
    public static Func<IEnumerable<IDataLanguage>> GetAvailableDataLanguages { get; private set; } =
        static () => [];

    /// <summary>
    /// Logs the caller's member, file and line, then replaces the language source for every
    /// instance; instances already in list form adjust to the new set on their next conversion
    /// call.
    /// </summary>
    public static void SetAvailableDataLanguagesFunc(
        Func<IEnumerable<IDataLanguage>> value,
        [CallerMemberName] string callerName = "",
        [CallerFilePath] string callerFilePath = "",
        [CallerLineNumber] int callerLineNumber = 0)
    {
        Tracking.NorrorelTracker.TrackTrace(Tracking.NorrorelTrackCategory.None,
            $"SetAvailableDataLanguagesFunc called from: {callerName} in {callerFilePath} at line {callerLineNumber}",
            Tracking.NorrorelTrackSeverity.Information, null);
        GetAvailableDataLanguages = value;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    
    /// <summary>
    /// Starts as a no-op so NotifyTextChanged has something to invoke when no owner has set a
    /// callback.
    /// </summary>
    private Action _notifyParent = () => { };

    public MultiLanguageText()
    {
    }

    public MultiLanguageText(MultiLanguageTextDto dto)
    {
        _dto = dto;
    }

    public MultiLanguageText(string text)
    {
        _dto = new MultiLanguageTextDto(text);
    }

    public MultiLanguageText(IEnumerable<Common.LocaleValue> values)
    {
        _dto = MultiLanguageTextDto.FromLocaleValues(values);
    }

    public MultiLanguageText(params Common.LocaleValue[] values)
    {
        _dto = MultiLanguageTextDto.FromLocaleValues(values);
    }

    [JsonIgnore]
    public string Text 
    { 
        get => GetText(MultiLanguageTextExtensions.GetCurrentDataLanguageId());
        set
        {
            // Compares with the current-language text ordinally and skips both the write and the
            // notifications when nothing changes; SetText gets no copy flag, so it may copy the
            // value to every language.
            if (string.Equals(Text, value, StringComparison.Ordinal))
            {
                return;
            }

            SetText(MultiLanguageTextExtensions.GetCurrentDataLanguageId(),value);
            NotifyOfPropertyChange(nameof(TextOrNoDescription));
            NotifyOfPropertyChange(nameof(Text));
        }
    }
    
    /// <summary>
    /// In list form a new DTO is built on each call; it is null when the list is empty or every
    /// text is blank.
    /// </summary>
    public MultiLanguageTextDto GetDto()
    {
        if (_localeValues is null)
        {
            return _dto;
        }

        return MultiLanguageTextDto.FromLocaleValues(_localeValues);
    }

    /// <summary>
    /// In list form whitespace-only texts count as empty; in DTO form that is left to
    /// MultiLanguageTextDto.IsEmpty, which checks only for null or empty.
    /// </summary>
    public bool IsEmpty()
    {
        if (_localeValues is null)
        {
            return _dto is null || _dto.IsEmpty();
        }

        return _localeValues.All(x => string.IsNullOrWhiteSpace(x.Text));
    }

    /// <summary>
    /// Reading never converts the DTO; a language missing from the list yields null, while the DTO
    /// falls back to its default text.
    /// </summary>
    public string GetText(int forLanguageId)
    {
        if (_localeValues is null)
        {
            return _dto?.GetText(forLanguageId);
        }

        var localeValue = _localeValues.FirstOrDefault(x => x.LanguageId == forLanguageId);

        //must be subscribed to here.
        if (localeValue is not null && forLanguageId == MultiLanguageTextExtensions.GetCurrentDataLanguageId())
        {
           localeValue.NotifyParent = NotifyTextChanged;
        }

        return localeValue?.Text;
    }

    [JsonIgnore]
    public string TextOrNoDescription => !string.IsNullOrEmpty(Text) ? Text : (string)NorrorelEnums.NorrorelTranslateToken.NoDescription;

    /// <summary>
    /// Converts to list form first, so a language that is not currently available is ignored and
    /// nothing changes. Example: languages 1, 2 and 3 all hold "A", and SetText(2, "B") sets all
    /// three to "B"; with "A", "C", "A" only language 2 becomes "B".
    /// </summary>
    public void SetText(int languageId, string text, bool? forceCopyToOthers = null)
    {
        EnsureLocaleValuesAreInitializedAndContainCorrectLanguages();
        
        var localeValue = _localeValues.SingleOrDefault(x => x.LanguageId == languageId);

        if (localeValue is null)
        {
            return;
        }
        
        // Must be decided before the assignment below, otherwise the check would already see the
        // new text; the AreAllSame extension makes the call.
        forceCopyToOthers ??= _localeValues.Select(x => x.Text).AreAllSame();
        
        localeValue.Text = text;
        // Re-subscribes the entry of the current language so that later changes made through it
        // raise Text here as well.
        if(languageId == MultiLanguageTextExtensions.GetCurrentDataLanguageId())
        {
            localeValue.NotifyParent = NotifyTextChanged;
        }

        if (forceCopyToOthers.Value == false)
        {
            return;
        }

        foreach (var value in _localeValues)
        {
            value.Text = text;
        }
    }

    /// <summary>
    /// Writes one text for all available languages; this method itself raises no PropertyChanged
    /// event.
    /// </summary>
    public void SetTextAll(string text)
    {
        EnsureLocaleValuesAreInitializedAndContainCorrectLanguages();

        foreach (var value in _localeValues)
        {
            value.Text = text;
        }
    }

    [JsonIgnore]
    public Action NotifyParent
    {
        get => _notifyParent;
        set
        {
            // A new callback re-raises Text and TextOrNoDescription so bindings refresh.
            if (Equals(_notifyParent, value))
            {
                return;
            }

            _notifyParent = value;
            NotifyOfPropertyChange(nameof(Text));
            NotifyOfPropertyChange(nameof(TextOrNoDescription));
            NotifyOfPropertyChange(nameof(NotifyParent));
        }
    }

    /// <summary>
    /// Forces list form and returns a new list holding the same entry objects whose text the
    /// IsNotNullOrEmpty extension accepts.
    /// </summary>
    public List<Common.LocaleValue> WithoutEmpty()
    {
        EnsureLocaleValuesAreInitializedAndContainCorrectLanguages();
        return _localeValues.Where(x => x.Text.IsNotNullOrEmpty()).ToList();
    }

    //NB| only call when neccessary. Resource intensive
    private void EnsureLocaleValuesAreInitializedAndContainCorrectLanguages()
    {
        // A null result from the delegate counts as no languages, which leaves an empty list and
        // turns SetText into a no-op.
        var availableDataLanguageIds = GetAvailableDataLanguages()?.Select(x => x.Id) ?? [];
        
        if (_localeValues is not null)
        {
            // In list form the list is reconciled: new languages get an entry with no text, and
            // entries of languages no longer available are removed along with their text.
            var existingIds = new HashSet<int>(_localeValues.Select(x => x.LanguageId));
            var validDataLanguageIds = new HashSet<int>(availableDataLanguageIds);

            //add missing
            foreach (var validId in validDataLanguageIds)
            {
                if (!existingIds.Contains(validId))
                {
                    _localeValues.Add(new Common.LocaleValue
                    {
                        LanguageId = validId
                    });
                }
            }

            //remove not in language set
            foreach (var existingId in existingIds)
            {
                if (!validDataLanguageIds.Contains(existingId))
                {
                    _localeValues.RemoveAll(x => x.LanguageId == existingId);
                }
            }
        }
        else //.... init object with dto 
        {
            // Example: a DTO with default "Hello" and translation "Hallo" for language 2, with
            // languages 1, 2 and 3 available, becomes 1 "Hello", 2 "Hallo", 3 "Hello".
            _localeValues = new List<Common.LocaleValue>();

            foreach (var languageId in availableDataLanguageIds)
            {
                var text = _dto?.GetText(languageId);
                _localeValues.Add(new Common.LocaleValue(languageId, text));
            }

            // The DTO is dropped so that every later read and GetDto use the list.
            _dto = null;
        }
    }
    
    /// <summary>
    /// Called back by the current-language entry; informs this object's listeners first, then the
    /// owner through NotifyParent.
    /// </summary>
    private void NotifyTextChanged()
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
        NotifyParent?.Invoke();
    }

    private void NotifyOfPropertyChange(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// In DTO form a trimmed copy replaces the DTO without converting to list form; in list form
    /// each entry is trimmed in place.
    /// </summary>
    public void TrimEnd()
    {
        if (_localeValues is null)
        {
            if (_dto is null)
            {
                return;
            }

            _dto = CreateTrimmedCopy(_dto);
        }
        else
        {
            foreach (var locale in _localeValues)
            {
                locale.Text = locale.Text?.TrimEnd();
            }
        }
    }
    
    /// <summary>
    /// Serializes a trimmed copy and leaves this object's text as it is; an absent DTO, as with
    /// only blank texts, is written as an empty JSON object.
    /// </summary>
    public string ToDbJson()
    {
        var dto = GetDto();
        if (dto is null)
        {
            return "{}";
        }

        return CreateTrimmedCopy(dto).ToJson();
    }

    private static MultiLanguageTextDto CreateTrimmedCopy(MultiLanguageTextDto dto)
    {
        return new MultiLanguageTextDto(
            dto.Text?.TrimEnd(), 
            dto.Translations?.Select(x => 
                new MultiLanguageTextDto.Translation(x.Text?.TrimEnd(), x.LanguageIds)));
    }

    object ICloneable.Clone()
    {
        return Clone();
    }

    /// <summary>
    /// The copy starts with no PropertyChanged subscribers and the default no-op NotifyParent;
    /// MultiLanguageTextDto.Clone returns the same instance, so the DTO is shared.
    /// </summary>
    public MultiLanguageText Clone()
    {
        return new MultiLanguageText
        {
            _dto = _dto?.Clone(),
            _localeValues = _localeValues is null ? null : NorrorelCloner.Clone(_localeValues)
        };
    }

    //---------| Comparison |---------

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public IEnumerator<Common.LocaleValue> GetEnumerator()
    {
        // Enumerating converts to list form, so the entries reflect the current language set.
        EnsureLocaleValuesAreInitializedAndContainCorrectLanguages();

        return _localeValues.GetEnumerator();
    }

    public override string ToString()
    {
        return Text;
    }

    public int CompareTo(object obj)
    {
        if (Text is null)
        {
            // When this text is null and the other is not, the arguments are swapped, so the result
            // is negated to keep the sign consistent with the branch below.
            return (obj as MultiLanguageText)?.Text is null ? 0 : -(obj as MultiLanguageText)!.Text.CompareTo(Text);
        }

        // Culture-sensitive comparison of the current-language texts; an argument that is not a
        // MultiLanguageText counts as null text, and a non-null text sorts after null.
        return Text.CompareTo((obj as MultiLanguageText)?.Text);
    }

    /// <summary>
    /// Null and empty count as equal, so a language left blank in one text and absent in the other
    /// does not break equality.
    /// </summary>
    public static bool Equal(string aText, string bText)
    {
        return aText == bText || (aText.IsNullOrEmpty() && bText.IsNullOrEmpty());
    }

    public static bool operator ==(MultiLanguageText a, MultiLanguageText b)
    {
        if (ReferenceEquals(a, b))
        {
            return true;
        }

        if (a is null || b is null)
        {
            return false;
        }
        
        // Compares language by language through GetText, so languages outside the current set are
        // ignored; with no available languages any two non-null instances are equal.
        var availableDataLanguages = GetAvailableDataLanguages();
        foreach (var dataLanguage in availableDataLanguages)
        {
            var aText = a.GetText(dataLanguage.Id);
            var bText = b.GetText(dataLanguage.Id);

            if (!Equal(aText, bText))
            {
                return false;
            }
        }

        return true;
    }

    public static bool operator !=(MultiLanguageText a, MultiLanguageText b)
    {
        return !(a == b);
    }

    public bool Equals(MultiLanguageText other)
    {
        return this == other;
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

        // The type check rejects other types before the call goes on to the operator.
        if (obj.GetType() != GetType())
        {
            return false;
        }

        return Equals((MultiLanguageText) obj);
    }

    public override int GetHashCode()
    {
        // The hash uses the text of each available language through GetText, as equality does,
        // so both forms give the same result. Null and empty text hash alike.
        var hashCode = GetAvailableDataLanguages().Aggregate(0, (current, x) => current * 397 ^ (GetText(x.Id) is { Length: > 0 } text ? text.GetHashCode() : 0));

        return hashCode;
    }
}
