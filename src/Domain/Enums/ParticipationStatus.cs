/*
 * A network participation status: in, out, or unknown or not verified.
 */
namespace MeldaLix.Domain.Enums;

public enum ParticipationStatus
{
    InNetwork = 1,
    OutOfNetwork = 2,
    UnknownOrNotVerified = 3
}
