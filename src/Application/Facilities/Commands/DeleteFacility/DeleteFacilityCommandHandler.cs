/*
 * Removes a facility chosen by id and saves, or reports NotFound when no row matches.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.DeleteFacility;

public class DeleteFacilityCommandHandler : IRequestHandler<DeleteFacilityCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public DeleteFacilityCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(DeleteFacilityCommand request, CancellationToken cancellationToken)
    {
        // An unknown id gives null here, so repeating a delete returns NotFound instead of
        // throwing.
        var facility = await _context.Facilities
            .FirstOrDefaultAsync(f => f.Id == request.Id, cancellationToken);
        if (facility is null)
            return Result.NotFound();

        // Remove only marks the row for deletion, and nothing leaves the store until
        // SaveChangesAsync runs.
        _context.Facilities.Remove(facility);
        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
