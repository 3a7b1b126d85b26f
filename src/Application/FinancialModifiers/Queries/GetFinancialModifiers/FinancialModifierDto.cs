/*
 * Flat read model of a financial modifier, used as the by-Id query's response; it also carries
 * whatever members AuditableListItemDto declares.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.FinancialModifiers.Queries.GetFinancialModifiers;

public record FinancialModifierDto(
    Guid Id,
    string ModifierCode,
    decimal Factor,
    string? Description,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : AuditableListItemDto;
