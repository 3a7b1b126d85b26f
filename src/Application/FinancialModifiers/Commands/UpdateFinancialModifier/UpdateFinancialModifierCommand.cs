/*
 * MediatR command carrying replacement values for the financial modifier with the given Id; it
 * returns no response.
 */
using MediatR;

namespace MeldaLix.Application.FinancialModifiers.Commands.UpdateFinancialModifier;

public record UpdateFinancialModifierCommand(
    Guid Id,
    string ModifierCode,
    decimal Factor,
    string? Description,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : IRequest;
