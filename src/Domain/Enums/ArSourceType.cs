namespace MeldaLix.Domain.Enums;

/// <summary>
/// Where a session's claims come from.
/// </summary>
public enum ArSourceType
{
    FileIntake = 0,
    PmSourceReports = 1
}
