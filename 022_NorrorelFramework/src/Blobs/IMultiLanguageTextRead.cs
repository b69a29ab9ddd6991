/*
 * Returns text for a data language given as an integer.
 */
namespace Norrorel.Framework.Blobs
{
    public interface IMultiLanguageTextRead
    {
        string GetText(int dataLanguage);
    }
}
