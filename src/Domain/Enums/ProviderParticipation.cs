/*
 * A provider's network participation: in, out or NotApplicable, numbered from 1.
 */
namespace MeldaLix.Domain.Enums;

public enum ProviderParticipation
{
    InNetwork = 1,
    OutOfNetwork = 2,
    NotApplicable = 3
}
