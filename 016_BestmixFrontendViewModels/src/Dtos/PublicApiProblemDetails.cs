using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class PublicApiProblemDetails
{
    public string? Detail { get; set; }

    /// <summary>
    /// Extensions and Errors are assigned when the response is deserialized.
    /// </summary>
    public IDictionary<string, object> Extensions { get; set; } = new Dictionary<string, object>();

    public string? Instance { get; set; }

    public int? Status { get; set; }

    public string? Title { get; set; }

    public IDictionary<string, string[]>? Errors { get; set; }

    public string? Type { get; set; }
}
