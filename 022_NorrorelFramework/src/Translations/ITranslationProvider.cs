
/*
 * Translates a key; cultureInfo is optional and defaults to null.
 */
namespace Norrorel.Framework.Translations;

public interface ITranslationProvider
{
    string Translate(string key, System.Globalization.CultureInfo cultureInfo = null);
}
