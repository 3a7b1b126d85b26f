/*
 * Defines the MediatR request for creating a bundling reduction rule, answered with the new rule's
 * Guid; name and effective dates default to null, and the rule defaults to active.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;

public record CreateBundlingReductionRuleCommand(
    string PrimaryCptCode,
    string SecondaryCptCode,
    decimal ReductionFactor,
    bool Modifier59Override,
    BundlingReductionRuleType RuleType,
    string? RuleName = null,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsActive = true) : IRequest<Guid>;
