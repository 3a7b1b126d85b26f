/*
 * Deletes an NDC code by id. The handler loads the entity, throws NotFoundException when it is
 * missing, then removes it and saves. The validator requires a non-empty Id.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.NdcCodes.Commands.DeleteNdcCode;

public class DeleteNdcCodeCommandHandler : IRequestHandler<DeleteNdcCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public DeleteNdcCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(DeleteNdcCodeCommand request, CancellationToken cancellationToken)
    {
        // FindAsync looks up by primary key and checks entities the context already tracks before
        // it queries the database.
        var ndc = await _context.NdcCodes.FindAsync([request.Id], cancellationToken);

        if (ndc is null)
            throw new NotFoundException(nameof(NdcCode), request.Id);

        // Remove only marks the entity as deleted; nothing reaches the database until
        // SaveChangesAsync commits it.
        _context.NdcCodes.Remove(ndc);
        await _context.SaveChangesAsync(cancellationToken);
    }
}

public class DeleteNdcCodeCommandValidator : AbstractValidator<DeleteNdcCodeCommand>
{
    public DeleteNdcCodeCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
    }
}
