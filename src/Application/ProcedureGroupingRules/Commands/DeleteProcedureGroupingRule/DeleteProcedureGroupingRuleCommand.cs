using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.DeleteProcedureGroupingRule;

/// <summary>
/// Command to delete a procedure grouping rule.
/// </summary>
public record DeleteProcedureGroupingRuleCommand(Guid Id) : IRequest;
