using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// A claim the MER calculation left out (a date of service that does not read as a date, or no
/// fee found for a line), with the reason.
/// </summary>
public class ArMerSkipLog : BaseAuditableEntity
{
    public Guid ArAnalysisSessionId { get; set; }
    public string ClientClaimId { get; set; } = string.Empty;
    public string? DateOfService { get; set; }
    public string? CptHcpcs { get; set; }
    public string Reason { get; set; } = string.Empty;
}
