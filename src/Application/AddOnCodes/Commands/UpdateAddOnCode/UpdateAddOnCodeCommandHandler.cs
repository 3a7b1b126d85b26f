/*
 * Overwrites every editable field of an existing add-on code from the command, normalizing the
 * text fields, and saves the change. An unknown Id raises NotFoundException before any field is
 * touched.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MediatR;

namespace MeldaLix.Application.AddOnCodes.Commands.UpdateAddOnCode;

public class UpdateAddOnCodeCommandHandler : IRequestHandler<UpdateAddOnCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateAddOnCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateAddOnCodeCommand request, CancellationToken cancellationToken)
    {
        var entity = await _context.AddOnCodes
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException("AddOnCode", request.Id);
        }

        entity.Code = request.Code.Trim();
        // A null short description is stored as an empty string, so this field is never set to
        // null here.
        entity.ShortDescription = request.ShortDescription?.Trim() ?? string.Empty;
        // Whitespace-only input is stored as null rather than empty; for example "  " becomes
        // null.
        entity.LongDescription = string.IsNullOrWhiteSpace(request.LongDescription) ? null : request.LongDescription.Trim();
        entity.CodeType = request.CodeType;
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
    }
}
