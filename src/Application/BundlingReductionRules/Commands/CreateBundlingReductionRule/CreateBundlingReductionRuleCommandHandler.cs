/*
 * Builds a bundling reduction rule from the create command, saves it through the application
 * database context and returns its new identifier.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;

public class CreateBundlingReductionRuleCommandHandler : IRequestHandler<CreateBundlingReductionRuleCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateBundlingReductionRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateBundlingReductionRuleCommand request, CancellationToken cancellationToken)
    {
        // CPT codes are trimmed, so " 12345 " is stored as "12345". A null, empty or
        // whitespace-only rule name is stored as null rather than an empty string. All other
        // values are copied from the command unchanged.
        var entity = new BundlingReductionRule
        {
            Id = Guid.NewGuid(),
            PrimaryCptCode = request.PrimaryCptCode.Trim(),
            SecondaryCptCode = request.SecondaryCptCode.Trim(),
            ReductionFactor = request.ReductionFactor,
            Modifier59Override = request.Modifier59Override,
            RuleType = request.RuleType,
            RuleName = string.IsNullOrWhiteSpace(request.RuleName) ? null : request.RuleName.Trim(),
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            IsActive = request.IsActive
        };

        _context.BundlingReductionRules.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);
        // The Id was generated in the initializer before saving, so it is returned directly and
        // needs no read-back from the database.
        return entity.Id;
    }
}
