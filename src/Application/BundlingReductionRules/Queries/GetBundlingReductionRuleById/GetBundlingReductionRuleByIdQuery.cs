/*
 * Asks MediatR for one bundling reduction rule by Guid, reusing the list query's DTO as the
 * result.
 */
using MediatR;
using MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRuleById;

public record GetBundlingReductionRuleByIdQuery(
    Guid Id
) : IRequest<BundlingReductionRuleDto>;
