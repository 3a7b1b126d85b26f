/*
 * Reference row for one NDC code with description, optional package size and unit, an optional
 * effective range and an active flag.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public class NdcCode : BaseAuditableEntity
{
    public string NdcCodeValue { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string? PackageSize { get; set; }
    public string? UnitOfMeasure { get; set; }
    public DateTime? EffectiveStartDate { get; set; }
    public DateTime? EffectiveEndDate { get; set; }
    public bool IsActive { get; set; }
}
