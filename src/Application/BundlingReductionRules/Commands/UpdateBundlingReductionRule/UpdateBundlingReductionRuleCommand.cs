/*
 * Carries replacement values for an existing bundling reduction rule through MediatR; its handler
 * returns no response value.
 */
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.BundlingReductionRules.Commands.UpdateBundlingReductionRule;

/// <summary>
/// Id selects the rule to change, while both effective dates are nullable and may be omitted.
/// </summary>
public record UpdateBundlingReductionRuleCommand(
    Guid Id,
    string PrimaryCptCode,
    string SecondaryCptCode,
    decimal ReductionFactor,
    bool Modifier59Override,
    BundlingReductionRuleType RuleType,
    string RuleName,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : IRequest;
