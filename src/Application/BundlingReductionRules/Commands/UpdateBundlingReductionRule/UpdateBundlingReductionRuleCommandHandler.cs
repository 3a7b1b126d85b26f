/*
 * Applies an update command to an existing bundling reduction rule: it loads the rule by Id,
 * overwrites every editable field from the request, and saves. An unknown Id raises
 * NotFoundException, so nothing is saved.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;

namespace MeldaLix.Application.BundlingReductionRules.Commands.UpdateBundlingReductionRule;

public class UpdateBundlingReductionRuleCommandHandler : IRequestHandler<UpdateBundlingReductionRuleCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateBundlingReductionRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateBundlingReductionRuleCommand request, CancellationToken cancellationToken)
    {
        // FindAsync looks up by primary key and returns a tracked entity, so the plain assignments
        // below are detected as changes when SaveChangesAsync runs.
        var entity = await _context.BundlingReductionRules
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity == null)
            throw new Common.Exceptions.NotFoundException(nameof(Domain.Entities.BundlingReductionRule), request.Id);

        entity.PrimaryCptCode = request.PrimaryCptCode.Trim();
        entity.SecondaryCptCode = request.SecondaryCptCode.Trim();
        entity.ReductionFactor = request.ReductionFactor;
        entity.Modifier59Override = request.Modifier59Override;
        entity.RuleType = request.RuleType;
        // A blank or whitespace-only name is stored as null; any other name is trimmed, e.g. "
        // Knee " becomes "Knee".
        entity.RuleName = string.IsNullOrWhiteSpace(request.RuleName) ? null : request.RuleName.Trim();
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
    }
}
