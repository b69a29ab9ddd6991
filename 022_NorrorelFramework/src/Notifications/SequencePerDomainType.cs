using System.Collections.Concurrent;

namespace Norrorel.Framework.Notifications;

/// <summary>
/// Thread-safe counter per domain type name; a name not yet seen starts at 0.
/// </summary>
public class SequencePerDomainType
{
    private readonly ConcurrentDictionary<string, uint> _sequenceMap; // key, lastused sequence, begins at 0

    public SequencePerDomainType()
    {
        _sequenceMap = [];
    }

    /// <summary>
    /// Get the sequence for the provided domaintype name.
    /// </summary>
    /// <param name="domainTypeName"></param>
    public uint GetSequence(string domainTypeName)
    {
        // The lock also serialises the read against IncrementSequence and SetSequence.
        lock (_sequenceMap)
        {
            // Reading an unknown name stores 0 for it.
            return _sequenceMap.GetOrAdd(domainTypeName, 0);
        }
    }

    /// <summary>
    /// Increments the sequence for the provided domaintype name.
    /// </summary>
    /// <param name="domainTypeName"></param>
    public uint IncrementSequence(string domainTypeName)
    {
        lock (_sequenceMap)
        {
            // Returns the new value; the first increment of an unknown name gives 1. uint wraps to
            // 0 after its maximum in unchecked code.
            return _sequenceMap.AddOrUpdate(domainTypeName, 1, (_, current) => current + 1);
        }
    }

    /// <summary>
    /// Sets the sequence for the provided domaintype name.
    /// </summary>
    /// <param name="domainTypeName"></param>
    /// <param name="sequence"></param>
    public void SetSequence(string domainTypeName, uint sequence)
    {
        lock (_sequenceMap)
        {
            // Overwrites whatever value is stored, including lowering it.
            _sequenceMap.AddOrUpdate(domainTypeName, sequence, (_, _) => sequence);
        }
    }
}
