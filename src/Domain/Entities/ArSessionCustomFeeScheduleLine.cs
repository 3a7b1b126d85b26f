using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// One line of the custom fee schedule uploaded for an AR analysis session.
/// </summary>
public class ArSessionCustomFeeScheduleLine : BaseAuditableEntity
{
    public Guid ArAnalysisSessionId { get; set; }
    public Guid OrganizationId { get; set; }
    public CustomFeeScheduleScope Scope { get; set; }
    public string Cpt { get; set; } = string.Empty;
    public string? Modifier { get; set; }
    public decimal? RelativeValue { get; set; }
    public decimal Fee { get; set; }
}
