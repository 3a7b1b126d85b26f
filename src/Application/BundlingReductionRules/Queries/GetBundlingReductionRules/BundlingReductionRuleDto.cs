/*
 * Shapes one bundling reduction rule for query responses and is shared by the list query and the
 * by-id query.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

/// <summary>
/// Unlike the update command, the code and name strings are nullable here, so consumers must handle
/// missing values.
/// </summary>
public record BundlingReductionRuleDto(
    Guid Id,
    string? PrimaryCptCode,
    string? SecondaryCptCode,
    decimal ReductionFactor,
    bool Modifier59Override,
    BundlingReductionRuleType RuleType,
    string? RuleName,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : AuditableListItemDto;
