/*
 * Deletes one fee schedule line by key, throws NotFoundException when no row matches, and saves
 * the removal at once.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeScheduleLine;

public class DeleteFeeScheduleLineCommandHandler : IRequestHandler<DeleteFeeScheduleLineCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteFeeScheduleLineCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteFeeScheduleLineCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns an already tracked entity without a query; otherwise it looks the line
        // up by primary key.
        var line = await _context.FeeScheduleLines.FindAsync(new object[] { request.Id }, cancellationToken);
        if (line == null)
        {
            throw new NotFoundException(nameof(FeeScheduleLine), request.Id);
        }

        // Remove only marks the entity Deleted; nothing reaches the database until
        // SaveChangesAsync runs.
        _context.FeeScheduleLines.Remove(line);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
