using System.Collections.Generic;

namespace Bestmix.Frontend.ViewModels.Dtos;

public class PublicApiProblemDetails
{
    public string? Detail { get; set; }

    /// <summary>
    /// Extensions and Errors have no setter, so they are never assigned by this class.
    /// </summary>
    public IDictionary<string, object> Extensions { get; }

    public string? Instance { get; set; }

    public int? Status { get; set; }

    public string? Title { get; set; }

    public IDictionary<string, string[]>? Errors { get; }

    public string? Type { get; set; }
}
