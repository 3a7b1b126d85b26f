namespace MeldaLix.Domain.Enums;

/// <summary>
/// How a session's claims are priced: from the system fee schedules the applicability rules pick,
/// or from the custom fee schedule uploaded to the session.
/// </summary>
public enum FeeScheduleApplicationMode
{
    SystemFs = 1,
    CustomFs = 2
}
