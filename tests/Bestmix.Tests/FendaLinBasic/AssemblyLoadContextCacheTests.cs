/*
 * Loads the file of the assembly holding NetDef twice through _AssemblyLoadContextCache into a
 * collectible AssemblyLoadContext. Both loads should give the same Assembly, placed in that
 * context, and a path with no file should give null.
 */
using System.IO;
using System.Runtime.Loader;
using FendaLin.Basic;
using Xunit;

namespace Bestmix.Tests.FendaLinBasic;

public class AssemblyLoadContextCacheTests
{
    [Fact]
    public void LoadAssembly_loads_a_file_once_into_the_context_and_skips_missing_files()
    {
        var alc = new AssemblyLoadContext("fendalin-test", isCollectible: true);
        var cache = new _AssemblyLoadContextCache(new NetFactory(), alc);
        try
        {
            var path = typeof(NetDef).Assembly.Location;

            var first = cache.LoadAssembly(alc, path);
            var second = cache.LoadAssembly(alc, path);

            Assert.Same(first, second);
            Assert.Same(alc, AssemblyLoadContext.GetLoadContext(first));
            Assert.Null(cache.LoadAssembly(alc, Path.Combine(Path.GetDirectoryName(path)!, "NoSuchAssembly.dll")));
        }
        finally
        {
            // Runs in finally so a failed assertion still detaches the cache and unloads the
            // context. The cache is detached before the unload.
            cache.Detach();
            alc.Unload();
        }
    }
}
