using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;

/// <summary>
/// Command to update an existing procedure grouping rule.
/// </summary>
public record UpdateProcedureGroupingRuleCommand(
    Guid Id,
    string GroupCode,
    string GroupName,
    string? CptHcpcsCode,
    int SortOrder,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive) : IRequest;
