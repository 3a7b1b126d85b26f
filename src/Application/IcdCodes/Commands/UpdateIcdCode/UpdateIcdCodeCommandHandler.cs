/*
 * Loads one ICD code by key, overwrites its editable fields from the command, and saves them. A
 * missing key raises NotFoundException before any field is changed, so nothing is saved in that
 * case.
 */
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.IcdCodes.Commands.UpdateIcdCode;

public class UpdateIcdCodeCommandHandler : IRequestHandler<UpdateIcdCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateIcdCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateIcdCodeCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns a tracked entity, reusing one already in the change tracker if
        // present, so SaveChangesAsync detects the assignments below without an explicit Update
        // call.
        var entity = await _context.IcdCodes.FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity == null)
        {
            throw new NotFoundException(nameof(Domain.Entities.IcdCode), request.Id);
        }

        // The three string fields are trimmed before storing, so " A01 " is saved as "A01". Dates
        // and flags are copied exactly as given.
        entity.Code = request.Code.Trim();
        entity.Description = request.Description.Trim();
        entity.Version = request.Version.Trim();
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsBillable = request.IsBillable;
        entity.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
    }
}
