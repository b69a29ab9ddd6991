/*
 * Checks the entity side of the working-copy client against a fresh LoopbackApiServer per test,
 * with the server answering each request with canned JSON. The static constructor fills the enum
 * catalogues and the framework meta model once, before any test runs. Each test then builds a
 * fully authorised client through CreateClient. It drives the list cache, the notification handler
 * or Open/ExecuteFunction, and checks both the requests the server recorded and the state the
 * client kept.
 */
using System.Reflection;
using Newtonsoft.Json.Linq;
using Norrorel.Framework.ApiClient.ApiClients;
using Norrorel.Framework.ApiClient.Cache;
using Norrorel.Framework.ApiClient.Proxies;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainMetaModel;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.DomainObjects.System;
using Norrorel.Framework.Enums;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.ListObjects;
using Norrorel.Framework.Notifications;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Security;
using Norrorel.Framework.Session;
using Xunit;

namespace Bestmix.Tests.ApiClient;

/// <summary>
/// The entity side of the API client (list cache, open, function calls with patches), on the
/// framework's own Session domain type, against a listener on 127.0.0.1.
/// </summary>
// The framework's catalogues and meta model are process-wide and filled once, as at program
// start; the classes that fill them run one after another.
[Collection("NorrorelCatalogues")]
public class EntityApiClientTests
{
    /// <summary>The working-copy client with the domain a program supplies.</summary>
    class EntityClient(INorrorelClientContext context, EnvironmentTarget target)
        : NorrorelRestApiClientWithWorkingCopy(context, new ApiClientSharedState(), new ClientCacheSharedState(), null, null,
            new NorrorelApiSessionExpirationData(context), target)
    {
        /// <summary>
        /// NorrorelApiClientBase leaves the domain to the subclass, and the tests use the
        /// framework's Test domain.
        /// </summary>
        protected override NorrorelDomain Domain => NorrorelDomain.Test;
    }

    /// <summary>
    /// Runs once, before the first test of the class; EnsureCurrentApplication comes first so the
    /// domain, application and dataset-key enums exist before the enums and meta model below are
    /// registered.
    /// </summary>
    static EntityApiClientTests()
    {
        NorrorelApiClientTests.EnsureCurrentApplication();
        NorrorelEnumInitializer.InitEnum<NorrorelImage, NorrorelImage>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelTranslateToken, NorrorelTranslateToken>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelDomainCategory, NorrorelDomainCategory>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelDomainNavigationCategory, NorrorelDomainNavigationCategory>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelDomainType, NorrorelDomainType>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelFunctionPermission, NorrorelFunctionPermission>("Framework");
        NorrorelEnumInitializer.InitEnum<NorrorelApiFunction, NorrorelApiFunction>("Framework");
        // The program registers the meta model of the framework's classes (then the domain's) at
        // start-up, as InitMetaModelFromAssembly does first.
        var initializeClass = typeof(NorrorelMetaModelInitializer).GetMethod("InitializeClass", BindingFlags.NonPublic | BindingFlags.Static)!;
        // Only concrete types implementing IMetaModelObject from the framework's domain-object
        // assembly are registered, which is the set the Session domain type and its list object
        // belong to.
        foreach (var type in typeof(DomainObject).Assembly.ExportedTypes.Where(t => t.Is<IMetaModelObject>() && !t.IsInterface && !t.IsAbstract))
        {
            // The meta model is process-wide and may already hold a type from another class in the
            // collection, so a type is registered only when no ClassInfo for it exists yet.
            if (NorrorelMetaModel.GetAllClassInfos().All(x => x.ClassType != type))
            {
                // InitializeClass is private to the initializer, so it is reached by reflection
                // with the type as its single argument.
                initializeClass.Invoke(null, [type]);
            }
        }
    }

    /// <summary>
    /// Builds a client whose permission set fully authorises the Test domain, so no permission
    /// check stands in the way of Open or Save.
    /// </summary>
    static EntityClient CreateClient(LoopbackApiServer server)
    {
        // The token and user name travel with the session.
        var session = new NorrorelSession { SessionToken = "token-1", Username = "anna" };
        session.PermissionInfo.PermissionSet = PermissionSet.FullyAuthorized(NorrorelDomain.Test);
        var context = new NorrorelClientContext
        {
            Session = session,
            WorkingDataset = new() { [NorrorelWorkingDatasetKey.CurrentDataLanguageId] = 3 },
            CurrentTimeZoneId = "UTC"
        };
        // A non-legacy target pointing at the loopback server, so every call lands in
        // server.Requests.
        return new EntityClient(context, new EnvironmentTarget(server.Url, "TST01", isLegacy: false));
    }

    /// <summary>
    /// Builds a notification about a ListSession record from another user; the tests pass ascending
    /// sequence numbers within a batch.
    /// </summary>
    static EntityNotification Notification(EntityAction action, int id, string key, uint sequence) =>
        new(action, new ListSession { Id = id, Key = key }, "bob", "token-of-bob", "T1") { Sequence = sequence };

    [Fact]
    public async Task List_IsFetchedOnce_ThenKeptUpToDateByTheServersNotifications()
    {
        // Every request gets the same two-record answer, so any second fetch would show up as a
        // second recorded request.
        using var server = new LoopbackApiServer(_ => new(200, "[{\"Id\":1,\"Key\":\"a\"},{\"Id\":2,\"Key\":\"b\"}]"));
        var client = CreateClient(server);

        var list = await client.ListObjectCache.GetList<ListSession>();
        // The second GetList must be served from the cache.
        await client.ListObjectCache.GetList<ListSession>();

        // One request proves the list was fetched once.
        var request = Assert.Single(server.Requests);
        Assert.Equal("GET", request.Method);
        Assert.Equal("/api/Session", request.Path);
        Assert.Equal(new[] { "a", "b" }, list!.Select(x => x.Key));

        // The server announces records it created or deleted as Create and Delete.
        await client.NotificationHandler.UpdateForNotification([Notification(EntityAction.Create, 3, "c", 1), Notification(EntityAction.Delete, 1, "a", 2)]);

        // After Create 3 and Delete 1, the cached list holds b and c; the keys are sorted because
        // the test does not rely on where the new record was inserted.
        Assert.Equal(new[] { "b", "c" }, list.Select(x => x.Key).OrderBy(x => x));
        Assert.Equal("c", client.ListObjectCache.Get<ListSession>(3).Key);
        // The notifications changed the cache without a refetch.
        Assert.Single(server.Requests);
    }

    [Fact]
    public async Task OwnAddOfACachedRecord_DoesNotStopTheRestOfTheBatch()
    {
        using var server = new LoopbackApiServer(_ => new(200, "[{\"Id\":1,\"Key\":\"a\"},{\"Id\":2,\"Key\":\"b\"}]"));
        var client = CreateClient(server);
        var list = await client.ListObjectCache.GetList<ListSession>();

        // The client's own save comes back as an Add of a record it already holds.
        var ownAdd = Notification(EntityAction.Create, 1, "a", 1);
        // Marks the Add as coming from this client; it names record 1, which the list already
        // holds.
        ownAdd.IsSelfOriginated = true;
        await client.NotificationHandler.UpdateForNotification([ownAdd, Notification(EntityAction.Delete, 2, "b", 2)]);

        // The Delete of record 2 still took effect and record 1 was not added twice, so only "a"
        // is left.
        Assert.Equal(new[] { "a" }, list!.Select(x => x.Key));
    }

    [Fact]
    public async Task FunctionOnAnOpenedEntity_SendsOnlyTheLocalEdits_AndTakesTheServersChanges()
    {
        // Builds the working-copy envelope the server returns: the full entity on Open, or a JSON
        // patch on a function call, with WorkingCopyId 42 in both.
        string Payload(string jsonEntity, string jsonPatch) => new JObject
        {
            ["WorkingCopyId"] = 42,
            ["JsonEntity"] = jsonEntity,
            ["JsonPatch"] = jsonPatch,
            ["FunctionResponse"] = new JObject { ["Success"] = true }
        }.ToString();
        // Open gets entity 7 with Value "old"; any other call gets a patch replacing /Key, whose
        // value is the JSON text of the new key, which the test expects to come out as "k2".
        using var server = new LoopbackApiServer(r => r.Path.EndsWith("/Open")
            ? new(200, Payload("{\"Id\":7,\"Key\":\"k\",\"Value\":\"old\"}", null))
            : new(200, Payload(null, "[{\"op\":\"replace\",\"path\":\"/Key\",\"value\":\"\\\"k2\\\"\"}]")));
        var client = CreateClient(server);

        var session = (Session)await client.Open(NorrorelDomainType.Session, 7);
        Assert.Equal(42, session.WorkingCopyId);
        // A freshly opened entity has no local edits.
        Assert.False(client.HasChanges(session));

        session.Value = "new";
        Assert.True(client.HasChanges(session));
        // Save goes out as a function call on the opened working copy.
        var response = await client.ExecuteFunction(NorrorelApiFunction.Save, session);

        Assert.True(response.Success);
        // Requests[0] is the Open, so the Save is the second request.
        var save = server.Requests[1];
        Assert.Equal("/api/Session/7/Save", save.Path);
        var sent = JObject.Parse(save.BodyText);
        Assert.Equal(42, (int)sent["WorkingCopyId"]!);
        // JsonPatch travels as a string holding a JSON array, so it is parsed a second time.
        var patch = JArray.Parse(sent["JsonPatch"]!.ToString());
        // Only the local edit of Value is sent, not the whole entity.
        var operation = Assert.Single(patch);
        Assert.Equal("/Value", operation["path"]!.ToString());

        // The server's patch to Key was applied to the local entity, and afterwards the client
        // reports no pending changes.
        Assert.Equal("k2", session.Key);
        Assert.False(client.HasChanges(session));
    }
}
