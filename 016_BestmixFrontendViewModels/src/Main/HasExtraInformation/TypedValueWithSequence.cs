/*
 * Holds a typed value together with an integer sequence, both set once in the constructor and
 * read-only after that.
 */
using Norrorel.Framework.Blobs;

namespace Bestmix.Frontend.ViewModels.Main.HasExtraInformation;

public class TypedValueWithSequence
{
    public ITypedValue TypedValue { get; }

    public int Sequence { get; }

    public TypedValueWithSequence(ITypedValue typedValue, int sequence)
    {
        TypedValue = typedValue;
        Sequence = sequence;
    }
}
