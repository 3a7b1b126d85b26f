namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

/// <summary>
/// Something the dry run found that would keep a claim (ClientClaimId) or the whole session (null)
/// from being priced, and what the user can do about it.
/// </summary>
public record DryRunIssue(DryRunIssueSeverity Severity, string? ClientClaimId, string Message, DryRunActionType Action);
