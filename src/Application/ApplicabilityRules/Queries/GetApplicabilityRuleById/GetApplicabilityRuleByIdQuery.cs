/*
 * A MediatR request that carries one applicability rule's Guid; its handler replies with a single
 * ApplicabilityRuleDto.
 */
using MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;
using MediatR;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRuleById;

public record GetApplicabilityRuleByIdQuery(Guid Id) : IRequest<ApplicabilityRuleDto>;
