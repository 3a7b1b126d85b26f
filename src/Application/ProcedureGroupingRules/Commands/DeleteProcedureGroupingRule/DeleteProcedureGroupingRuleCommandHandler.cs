/*
 * Removes one procedure grouping rule by id through a MediatR handler. It looks the row up in the
 * injected context and throws NotFoundException when the row is absent. Otherwise it marks the row
 * for removal and persists the change in one save.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.DeleteProcedureGroupingRule;

public class DeleteProcedureGroupingRuleCommandHandler : IRequestHandler<DeleteProcedureGroupingRuleCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteProcedureGroupingRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteProcedureGroupingRuleCommand request, CancellationToken cancellationToken)
    {
        // FindAsync checks already-tracked entities before querying, and a null result throws
        // instead of letting the delete silently do nothing.
        var entity = await _context.ProcedureGroupingRules.FindAsync([request.Id], cancellationToken)
            ?? throw new NotFoundException(nameof(ProcedureGroupingRule), request.Id);

        _context.ProcedureGroupingRules.Remove(entity);
        // Remove only marks the entity as deleted, and the row leaves the database when this save
        // runs.
        await _context.SaveChangesAsync(cancellationToken);
    }
}
