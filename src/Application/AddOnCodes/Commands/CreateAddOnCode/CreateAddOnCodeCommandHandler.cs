/*
 * Builds a new add-on code record from the command, with its text fields trimmed. It adds the
 * record through the application database context, saves it, and returns the generated id.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;

public class CreateAddOnCodeCommandHandler : IRequestHandler<CreateAddOnCodeCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateAddOnCodeCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateAddOnCodeCommand request, CancellationToken cancellationToken)
    {
        // Blank text is handled differently per field: a null ShortDescription becomes an empty
        // string, while a null or whitespace-only LongDescription becomes null. For example, "  "
        // gives ShortDescription "" but LongDescription null.
        var entity = new AddOnCode
        {
            Id = Guid.NewGuid(),
            Code = request.Code.Trim(),
            ShortDescription = request.ShortDescription?.Trim() ?? string.Empty,
            LongDescription = string.IsNullOrWhiteSpace(request.LongDescription) ? null : request.LongDescription.Trim(),
            CodeType = request.CodeType,
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            IsActive = request.IsActive
        };

        _context.AddOnCodes.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        // The id is set on the entity before saving, so the caller receives it without reading it
        // back.
        return entity.Id;
    }
}
