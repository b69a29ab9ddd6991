/*
 * Checks the in-memory key-value store through its IKeyValueStore interface. One test takes a
 * single key from missing, through insert and update, to deleted. The other has eight tasks, each
 * with its own store instance, write 2000 keys apiece. A further new instance must then see all
 * 16000 of them, so the test expects every instance to share one backing store.
 */
using Norrorel.Framework.KeyValueStore;
using Xunit;

namespace Bestmix.Tests.NorrorelFramework;

public class MemoryKeyValueStoreTests
{
    [Fact]
    public async Task InsertGetUpdateDelete_RoundTrip()
    {
        IKeyValueStore store = new MemoryKeyValueStore();
        // Instances share one store, so a key made unique per run keeps this test apart from keys
        // that other tests write.
        var key = "kv-test-" + Guid.NewGuid();

        Assert.False(await store.Exists(key));
        Assert.Null(await store.Get(key));

        await store.Insert(key, "a");
        await store.Update(key, "b");
        Assert.True(await store.Exists(key));
        // A batch Get is expected to keep the order of the keys it was given and to put null in
        // place of the key that was never inserted.
        Assert.Equal(new[] { "b", null }, await store.Get(new[] { key, key + "-missing" }));

        await store.Delete(key);
        await store.Delete(key); // deleting a missing key is no error
        Assert.False(await store.Exists(key));
    }

    [Fact]
    public async Task Instances_ShareOneStore_AndWritesFromManyInstancesAreAllKept()
    {
        // The unique prefix lets the count below pick out only this run's keys from the shared
        // store, whatever other tests have written to it.
        var prefix = "kv-par-" + Guid.NewGuid() + "-";
        var tasks = Enumerable.Range(0, 8).Select(t => Task.Run(async () =>
        {
            var store = new MemoryKeyValueStore();
            for (var i = 0; i < 2000; i++)
            {
                await store.Insert(prefix + t + "-" + i, "v");
            }
        })).ToArray();
        await Task.WhenAll(tasks);

        var keys = await new MemoryKeyValueStore().GetAllKeys();
        // 8 tasks times 2000 inserts gives 16000. A lower count would mean concurrent inserts from
        // separate instances lost writes.
        Assert.Equal(8 * 2000, keys.Count(k => k.StartsWith(prefix)));
    }
}
