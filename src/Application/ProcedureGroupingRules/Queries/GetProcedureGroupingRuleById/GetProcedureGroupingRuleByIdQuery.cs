using MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRuleById;

/// <summary>
/// Query to get a single procedure grouping rule by Id.
/// </summary>
public record GetProcedureGroupingRuleByIdQuery(Guid Id) : IRequest<ProcedureGroupingRuleDto>;
