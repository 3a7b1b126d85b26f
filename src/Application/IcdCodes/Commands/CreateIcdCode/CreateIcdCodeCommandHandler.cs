/*
 * Builds a new IcdCode from the create command, trims its text fields, adds the entity to the
 * context and saves it. It then returns the generated id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;

public class CreateIcdCodeCommandHandler : IRequestHandler<CreateIcdCodeCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateIcdCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateIcdCodeCommand request, CancellationToken cancellationToken)
    {
        // The id is set here rather than by the database, so it is known before saving. A null,
        // empty or whitespace Version falls back to ICD-10; for example, "  " becomes "ICD-10".
        var entity = new IcdCode
        {
            Id = Guid.NewGuid(),
            Code = request.Code.Trim(),
            Description = request.Description.Trim(),
            Version = string.IsNullOrWhiteSpace(request.Version) ? "ICD-10" : request.Version.Trim(),
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            IsBillable = request.IsBillable,
            IsActive = request.IsActive
        };

        _context.IcdCodes.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        return entity.Id;
    }
}
