using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>
/// The fee of one procedure code (with modifier and ZIP where they matter) in a fee schedule.
/// </summary>
public class FeeScheduleLine : BaseAuditableEntity
{
    public Guid FeeScheduleId { get; set; }
    public FeeSchedule? FeeSchedule { get; set; }
    public string? Zip { get; set; }
    public string CptHcpcs { get; set; } = string.Empty;
    public string? Modifier { get; set; }
    public decimal FeeAmount { get; set; }
    public decimal? Rv { get; set; }
    public PctcIndicator? PctcIndicator { get; set; }
    public decimal? Fee50th { get; set; }
    public decimal? Fee60th { get; set; }
    public decimal? Fee70th { get; set; }
    public decimal? Fee75th { get; set; }
    public decimal? Fee80th { get; set; }
    public decimal? Fee85th { get; set; }
    public decimal? Fee90th { get; set; }
    public decimal? Fee95th { get; set; }
}
