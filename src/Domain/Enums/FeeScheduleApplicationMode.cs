namespace MeldaLix.Domain.Enums;

/// <summary>
/// Which fee schedules the value stage prices a session's claims from: the entities' own, or a
/// custom schedule uploaded for the session (with commercial in-network claims priced by the
/// session's commercial-in strategy).
/// </summary>
public enum FeeScheduleApplicationMode
{
    EntityFs = 1,
    CustomFs = 2
}
