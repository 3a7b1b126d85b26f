/*
 * Request to create a modifier, answered with a Guid; IsActive defaults to true when the caller
 * omits it.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Commands.CreateModifier;

public record CreateModifierCommand(
    string ModifierCode,
    string Description,
    ModifierType ModifierType,
    bool IsActive = true) : IRequest<Guid>;
