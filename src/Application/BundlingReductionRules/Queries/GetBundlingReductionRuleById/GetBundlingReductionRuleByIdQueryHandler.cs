/*
 * Returns one bundling reduction rule as a BundlingReductionRuleDto and throws NotFoundException
 * when no row has the requested Id. The rule is read without change tracking; its fields go to the
 * DTO constructor by position and its audit timestamps through an object initializer.
 */
using MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRuleById;

public class GetBundlingReductionRuleByIdQueryHandler : IRequestHandler<GetBundlingReductionRuleByIdQuery, BundlingReductionRuleDto>
{
    private readonly IApplicationDbContext _context;

    public GetBundlingReductionRuleByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<BundlingReductionRuleDto> Handle(GetBundlingReductionRuleByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking keeps this read-only result out of the change tracker, and
        // FirstOrDefaultAsync yields null rather than throwing when no Id matches.
        var rule = await _context.BundlingReductionRules
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken);

        if (rule == null)
            throw new Common.Exceptions.NotFoundException(nameof(Domain.Entities.BundlingReductionRule), request.Id);

        // The arguments must stay in the order of the DTO constructor's parameters; CreatedAt and
        // UpdatedAt are not constructor parameters, so they are set in the initializer.
        return new BundlingReductionRuleDto(
            rule.Id,
            rule.PrimaryCptCode,
            rule.SecondaryCptCode,
            rule.ReductionFactor,
            rule.Modifier59Override,
            rule.RuleType,
            rule.RuleName,
            rule.EffectiveStartDate,
            rule.EffectiveEndDate,
            rule.IsActive)
        {
            CreatedAt = rule.CreatedAt,
            UpdatedAt = rule.UpdatedAt
        };
    }
}
