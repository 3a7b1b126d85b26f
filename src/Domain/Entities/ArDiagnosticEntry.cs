using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One step of the value calculation of a session, recorded when AR diagnostics are enabled: what
/// was decided for a claim or line, and the amount it came to.
/// </summary>
public class ArDiagnosticEntry : BaseAuditableEntity
{
    public Guid SessionId { get; set; }
    public Guid OrganizationId { get; set; }
    /// <summary>The order the step was recorded in within its run.</summary>
    public int Sequence { get; set; }
    public string ClientClaimId { get; set; } = string.Empty;
    public string? CptHcpcs { get; set; }
    public string Step { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public decimal? Amount { get; set; }
}
