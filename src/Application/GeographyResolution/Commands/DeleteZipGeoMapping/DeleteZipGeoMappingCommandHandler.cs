/*
 * Deletes one ZIP geography mapping by its key. The row is looked up first, a NotFoundException is
 * thrown when no row matches, and otherwise the entity is removed and the change is saved.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Commands.DeleteZipGeoMapping;

public class DeleteZipGeoMappingCommandHandler : IRequestHandler<DeleteZipGeoMappingCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteZipGeoMappingCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteZipGeoMappingCommand request, CancellationToken cancellationToken)
    {
        var mapping = await _context.ZipGeoMappings
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (mapping is null)
        {
            throw new NotFoundException(nameof(ZipGeoMapping), request.Id);
        }

        // Remove only marks the tracked entity as deleted; the row leaves the database when
        // SaveChangesAsync runs.
        _context.ZipGeoMappings.Remove(mapping);
        await _context.SaveChangesAsync(cancellationToken);
    }
}
