/*
 * Request for a single modifier by Id, answered with the same ModifierDto used under the
 * GetModifiers namespace.
 */
using MeldaLix.Application.Modifiers.Queries.GetModifiers;

namespace MeldaLix.Application.Modifiers.Queries.GetModifierById;

public record GetModifierByIdQuery(Guid Id) : IRequest<ModifierDto>;
