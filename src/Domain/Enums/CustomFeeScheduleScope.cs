namespace MeldaLix.Domain.Enums;

/// <summary>
/// Which amounts a session's custom fee schedule gives, as an entity fee schedule's custom lines
/// do; each scope holds its own lines.
/// </summary>
public enum CustomFeeScheduleScope
{
    Billable = 1,
    Expected = 2
}
