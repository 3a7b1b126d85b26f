/*
 * Builds an NdcCode from the create request with trimmed text and blank optional fields set to
 * null, saves it, and returns the id it generated.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;

public class CreateNdcCodeCommandHandler : IRequestHandler<CreateNdcCodeCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateNdcCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateNdcCodeCommand request, CancellationToken cancellationToken)
    {
        var entity = new NdcCode
        {
            Id = Guid.NewGuid(),
            NdcCodeValue = request.NdcCodeValue.Trim(),
            Description = request.Description.Trim(),
            PackageSize = string.IsNullOrWhiteSpace(request.PackageSize) ? null : request.PackageSize.Trim(),
            UnitOfMeasure = string.IsNullOrWhiteSpace(request.UnitOfMeasure) ? null : request.UnitOfMeasure.Trim(),
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            IsActive = request.IsActive
        };

        _context.NdcCodes.Add(entity);
        // The id is assigned in code above, so it can be returned without reading back a
        // database-generated value.
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}
