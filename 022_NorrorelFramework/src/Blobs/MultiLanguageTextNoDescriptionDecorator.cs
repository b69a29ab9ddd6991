/*
 * Wraps any IMultiLanguageTextRead and passes each text it looks up, for a given or the current
 * data language, through the DescriptionOrNoDescription extension before returning it.
 */
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.Blobs;

public sealed class MultiLanguageTextNoDescriptionDecorator:IMultiLanguageTextRead
{
    private readonly IMultiLanguageTextRead _inner;

    public MultiLanguageTextNoDescriptionDecorator(IMultiLanguageTextRead multiLanguageTextRead)
    {
        _inner = multiLanguageTextRead;
    }

    public string GetText(int dataLanguage)
    {
        return _inner.GetText(dataLanguage).DescriptionOrNoDescription();
    }
    
    public override string ToString()
    {
        return GetText(MultiLanguageTextExtensions.GetCurrentDataLanguageId());
    }
}
