/*
 * Reference row for a modifier code with description, modifier type and an active flag.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class Modifier : BaseAuditableEntity
{
    public string ModifierCode { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public ModifierType ModifierType { get; set; }
    public bool IsActive { get; set; }
}
