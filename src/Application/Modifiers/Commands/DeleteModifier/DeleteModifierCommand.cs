/*
 * Request to delete the modifier with the given Id; it returns no value.
 */
namespace MeldaLix.Application.Modifiers.Commands.DeleteModifier;

public record DeleteModifierCommand(Guid Id) : IRequest;
