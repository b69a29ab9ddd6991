/*
 * Drives TfsFacade.CreateBug against a LoopbackServer that records each request and answers by
 * path, then checks the order of the requests and the JSON Patch body. The handler reads the
 * mutable _iterations field when a request arrives, so a test replaces it before calling CreateBug
 * to change which iterations the server offers. xUnit builds a fresh instance for each test, so
 * each test has its own server and temp log file, and Dispose removes both.
 */
using System.Text.Json;
using Jaldatia.CustomerService.Tfs;
using Xunit;

namespace Bestmix.Tests.CustomerService;

public sealed class TfsFacadeTests : IDisposable
{
    /// <summary>
    /// Midnight UTC of today shifted by the given number of days; for example, InDays(3) is three
    /// days from today at 00:00:00Z.
    /// </summary>
    static string InDays(int days) => DateTime.UtcNow.Date.AddDays(days).ToString("yyyy-MM-ddT00:00:00Z");

    /// <summary>
    /// Builds the iterations response as {count, value:[{path, attributes}]}; a null finish date
    /// serializes attributes as an empty object, as for a backlog.
    /// </summary>
    static string Iterations(params (string Path, string? FinishDate)[] iterations) => JsonSerializer.Serialize(new
    {
        count = iterations.Length,
        value = iterations.Select(i => new { path = i.Path, attributes = i.FinishDate == null ? new object() : new { finishDate = i.FinishDate } }),
    });

    readonly string _file = Path.Combine(Path.GetTempPath(), $"bug-{Guid.NewGuid():N}.log");
    /// <summary>
    /// The iterations are not in date order: Sprint 1 ended yesterday and Backlog has no date, so
    /// Sprint 2 (3 days) beats Sprint 3 (17 days) as the one ending soonest.
    /// </summary>
    string _iterations = Iterations(("Bestmix\\Sprint 1", InDays(-1)), ("Bestmix\\Sprint 3", InDays(17)), ("Bestmix\\Backlog", null), ("Bestmix\\Sprint 2", InDays(3)));
    readonly LoopbackServer _server;

    public TfsFacadeTests()
    {
        // Attachment uploads get 201 with a url on this server, and that url must come back in the
        // bug's relation; every other request, including the work item POST, gets {"id":1001}.
        _server = new LoopbackServer(r => r.PathAndQuery switch
        {
            var p when p.Contains("/_apis/work/teamsettings/iterations") => new Answer(200, _iterations),
            var p when p.Contains("/_apis/wit/attachments") => new Answer(201, $$"""{"id":"a1","url":"{{ServerUrl}}tfs/DefaultCollection/_apis/wit/attachments/a1"}"""),
            _ => new Answer(200, """{"id":1001}"""),
        });
        File.WriteAllText(_file, "stack trace");
    }

    string ServerUrl => _server.BaseUrl;

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(_file);
    }

    TfsFacade Facade() => new(ServerUrl + "tfs/DefaultCollection", "Bestmix", "Support Desk <support@x.test>");

    [Fact]
    public async Task A_bug_is_created_in_the_iteration_ending_soonest_with_its_attachment()
    {
        await Facade().CreateBug("Crash", "Steps", "Windows 11", BugSeverity.High, [new TfsAttachment("crash.log", _file)]);

        var requests = _server.Requests.ToArray();
        Assert.Equal(new[]
        {
            "GET /tfs/DefaultCollection/Bestmix/_apis/work/teamsettings/iterations?api-version=5.0",
            "POST /tfs/DefaultCollection/_apis/wit/attachments?fileName=crash.log&api-version=5.0",
            "POST /tfs/DefaultCollection/Bestmix/_apis/wit/workitems/$Bug?api-version=5.0",
        }, requests.Select(r => $"{r.Method} {r.PathAndQuery}"));
        // The upload body is the raw file content written in the constructor.
        Assert.Equal("stack trace", requests[1].Text);
        Assert.StartsWith("application/json-patch+json", requests[2].Headers["Content-Type"]);
        var operations = JsonDocument.Parse(requests[2].Text).RootElement.EnumerateArray().ToArray();
        Assert.All(operations, o => Assert.Equal("add", o.GetProperty("op").GetString()));
        // High severity becomes "2 - High", and the assignee is the string given to the facade.
        Assert.Equal(new[]
        {
            "/fields/System.Title=Crash",
            "/fields/System.AssignedTo=Support Desk <support@x.test>",
            @"/fields/System.IterationPath=Bestmix\Sprint 2",
            "/fields/Microsoft.VSTS.TCM.ReproSteps=Steps",
            "/fields/Microsoft.VSTS.TCM.SystemInfo=Windows 11",
            "/fields/Microsoft.VSTS.Common.Severity=2 - High",
        }, operations.Take(6).Select(o => $"{o.GetProperty("path").GetString()}={o.GetProperty("value").GetString()}"));
        var relation = operations[6];
        Assert.Equal("/relations/-", relation.GetProperty("path").GetString());
        Assert.Equal("AttachedFile", relation.GetProperty("value").GetProperty("rel").GetString());
        Assert.Equal(ServerUrl + "tfs/DefaultCollection/_apis/wit/attachments/a1", relation.GetProperty("value").GetProperty("url").GetString());
    }

    [Fact]
    public async Task An_iteration_ending_today_still_counts()
    {
        _iterations = Iterations(("Bestmix\\Last day", InDays(0)));

        // Empty system info still yields its field operation, and no attachments means no
        // relation, so there are exactly six operations.
        await Facade().CreateBug("Crash", "Steps", "", BugSeverity.Low, []);

        var operations = JsonDocument.Parse(_server.Requests.Last().Text).RootElement.EnumerateArray().ToArray();
        Assert.Equal(@"Bestmix\Last day", operations[2].GetProperty("value").GetString());
        Assert.Equal("4 - Low", operations[5].GetProperty("value").GetString());
        Assert.Equal(6, operations.Length);
    }

    [Fact]
    public async Task Without_a_current_or_future_iteration_nothing_is_uploaded_or_created()
    {
        _iterations = Iterations(("Bestmix\\Old", InDays(-2)), ("Bestmix\\Backlog", null));

        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Facade().CreateBug("Crash", "Steps", "", BugSeverity.Critical, [new TfsAttachment("crash.log", _file)]));

        Assert.Equal("No current or future TFS-iterations could be found.", error.Message);
        // Only the iterations GET happens: the attachment is not uploaded when no iteration
        // qualifies.
        Assert.Equal("GET", Assert.Single(_server.Requests).Method);
    }

    [Fact]
    public async Task A_missing_attachment_file_fails_before_the_bug_is_created()
    {
        await Assert.ThrowsAsync<FileNotFoundException>(() => Facade().CreateBug("Crash", "Steps", "", BugSeverity.Medium, [new TfsAttachment("gone.log", _file + ".gone")]));

        Assert.DoesNotContain(_server.Requests, r => r.PathAndQuery.Contains("/workitems/"));
    }
}
