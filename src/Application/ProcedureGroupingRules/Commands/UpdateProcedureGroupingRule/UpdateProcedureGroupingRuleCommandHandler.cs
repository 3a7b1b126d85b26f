/*
 * Overwrites every editable field of an existing procedure grouping rule from the command. The row
 * is fetched by id, and a missing id raises NotFoundException. The string fields are trimmed, the
 * remaining fields are copied as given, and one save writes the changes.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;

public class UpdateProcedureGroupingRuleCommandHandler : IRequestHandler<UpdateProcedureGroupingRuleCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateProcedureGroupingRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateProcedureGroupingRuleCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns a tracked entity, so change tracking detects the assignments below and
        // no explicit Update call is needed.
        var entity = await _context.ProcedureGroupingRules.FindAsync([request.Id], cancellationToken)
            ?? throw new NotFoundException(nameof(ProcedureGroupingRule), request.Id);

        // Values are trimmed before storage, so the validator's length limits apply to the untrimmed
        // input and whitespace-only codes pass NotEmpty only if they have other characters.
        entity.GroupCode = request.GroupCode.Trim();
        entity.GroupName = request.GroupName.Trim();
        entity.CptHcpcsCode = request.CptHcpcsCode.Trim();
        // These fields are copied unchanged with no trimming or range check here, so any
        // constraints on sort order or date ranges must be enforced before the handler runs.
        entity.SortOrder = request.SortOrder;
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsActive = request.IsActive;

        // A single save writes all the changed columns together.
        await _context.SaveChangesAsync(cancellationToken);
    }
}
