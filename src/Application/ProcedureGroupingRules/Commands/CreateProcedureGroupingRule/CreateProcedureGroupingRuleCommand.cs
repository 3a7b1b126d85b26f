using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;

/// <summary>
/// Command to create a new procedure grouping rule.
/// </summary>
public record CreateProcedureGroupingRuleCommand(
    string GroupCode,
    string GroupName,
    string? CptHcpcsCode,
    int SortOrder = 0,
    DateTime? EffectiveStartDate = null,
    DateTime? EffectiveEndDate = null,
    bool IsActive = true) : IRequest<Guid>;
