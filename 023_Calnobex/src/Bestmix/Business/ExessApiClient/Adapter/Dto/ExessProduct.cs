/*
 * Holds one product's codes, mixture flag, physical state and descriptions, with no logic of its
 * own.
 */
using System.Collections.Generic;

namespace Bestmix.Business.ExessApiClient.Adapter.Dto;

/// <summary>
/// Exess product data returned from the API.
/// </summary>
public class ExessProduct
{
    public string? ProductCode { get; set; }
    public bool IsMixture { get; set; }
    public ExessPhysicalState PhysicalState { get; set; }
    public string? CasNumber { get; set; }
    public string? EcNumber { get; set; }
    public string? EcIndexNumber { get; set; }
    /// <summary>
    /// Starts as an empty list, so a new instance has no null Descriptions unless a caller assigns
    /// one.
    /// </summary>
    public List<ExessDescription> Descriptions { get; set; } = new();
}
