/*
 * Request carrying a modifier's Id and every editable field; unlike the create request, IsActive
 * has no default here.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Commands.UpdateModifier;

public record UpdateModifierCommand(
    Guid Id,
    string ModifierCode,
    string Description,
    ModifierType ModifierType,
    bool IsActive) : IRequest;
