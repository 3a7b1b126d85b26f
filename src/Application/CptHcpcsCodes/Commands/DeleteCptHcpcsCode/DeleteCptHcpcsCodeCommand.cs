/*
 * Deletes one stored CPT/HCPCS code by its Id. The handler loads the row through the application
 * context and throws a not-found error if the Id matches nothing. Otherwise it removes the row and
 * saves.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.DeleteCptHcpcsCode;

public record DeleteCptHcpcsCodeCommand(Guid Id) : IRequest;

public class DeleteCptHcpcsCodeCommandHandler(IApplicationDbContext context) : IRequestHandler<DeleteCptHcpcsCodeCommand>
{
    public async Task Handle(DeleteCptHcpcsCodeCommand request, CancellationToken cancellationToken)
    {
        var code = await context.CptHcpcsCodes.FindAsync([request.Id], cancellationToken);
        // A missing Id raises an error rather than returning quietly, so callers can tell a
        // deletion apart from a no-op.
        if (code is null) throw new NotFoundException(nameof(CptHcpcsCode), request.Id);

        context.CptHcpcsCodes.Remove(code);
        await context.SaveChangesAsync(cancellationToken);
    }
}
