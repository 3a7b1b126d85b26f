/*
 * Where a participation status came from: credentialing, the entity, or assumption.
 */
namespace MeldaLix.Domain.Enums;

public enum ParticipationSource
{
    Credentialing = 1,
    EntityProvided = 2,
    InferredOrAssumed = 3
}
