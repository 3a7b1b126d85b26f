/*
 * Edits an existing NDC code in place. The handler finds the entity by id, throws
 * NotFoundException if it is missing, overwrites each editable field from the request and saves
 * once. Optional text fields are normalised so that blank input is stored as null.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.NdcCodes.Commands.UpdateNdcCode;

public class UpdateNdcCodeCommandHandler : IRequestHandler<UpdateNdcCodeCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateNdcCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateNdcCodeCommand request, CancellationToken cancellationToken)
    {
        var ndc = await _context.NdcCodes.FindAsync([request.Id], cancellationToken);

        if (ndc is null)
            throw new NotFoundException(nameof(NdcCode), request.Id);

        // The required strings are trimmed without a null check, and UpdateNdcCodeCommandValidator
        // rejects empty values for both.
        ndc.NdcCodeValue = request.NdcCodeValue.Trim();
        ndc.Description = request.Description.Trim();
        // Null or whitespace-only input becomes null rather than an empty string. For example, "
        // " becomes null and " 10 mL " becomes "10 mL".
        ndc.PackageSize = string.IsNullOrWhiteSpace(request.PackageSize) ? null : request.PackageSize.Trim();
        ndc.UnitOfMeasure = string.IsNullOrWhiteSpace(request.UnitOfMeasure) ? null : request.UnitOfMeasure.Trim();
        ndc.EffectiveStartDate = request.EffectiveStartDate;
        ndc.EffectiveEndDate = request.EffectiveEndDate;
        ndc.IsActive = request.IsActive;

        // The entity returned by FindAsync is tracked, so the changed properties are detected and
        // written here without an explicit Update call.
        await _context.SaveChangesAsync(cancellationToken);
    }
}
