using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// Row counts of one pipeline stage of a session, and when the user acknowledged them.
/// </summary>
public class ARAnalysisStageSummary : BaseAuditableEntity
{
    public Guid ARAnalysisSessionId { get; set; }
    public ArAnalysisPipelineStage Stage { get; set; }
    public int? RowsAnalyzed { get; set; }
    public int? RowsFlagged { get; set; }
    public int? RowsCorrected { get; set; }
    public int? RowsFinalized { get; set; }
    public int? ItemsNotFound { get; set; }
    public int? ItemsAdded { get; set; }
    public int? ItemsProcessed { get; set; }
    public DateTimeOffset? AcknowledgedAt { get; set; }
}
