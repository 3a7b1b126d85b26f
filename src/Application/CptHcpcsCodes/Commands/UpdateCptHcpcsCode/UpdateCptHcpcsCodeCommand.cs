/*
 * Overwrites every editable field of a stored CPT/HCPCS code with the values in the request. The
 * validator checks the command's shape: a non-empty Id, length limits and a defined code type. The
 * handler loads the row by Id, throws not-found if it is absent, cleans up the text fields and
 * saves.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.UpdateCptHcpcsCode;

public record UpdateCptHcpcsCodeCommand(
    Guid Id,
    string Code,
    string ShortDescription,
    string? LongDescription,
    CptHcpcsCodeType CodeType,
    bool IsAddOn,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive) : IRequest;

public class UpdateCptHcpcsCodeCommandHandler(IApplicationDbContext context) : IRequestHandler<UpdateCptHcpcsCodeCommand>
{
    public async Task Handle(UpdateCptHcpcsCodeCommand request, CancellationToken cancellationToken)
    {
        var code = await context.CptHcpcsCodes.FindAsync([request.Id], cancellationToken);
        if (code is null) throw new NotFoundException(nameof(CptHcpcsCode), request.Id);

        code.Code = request.Code.Trim();
        code.ShortDescription = request.ShortDescription.Trim();
        // Blank long descriptions are stored as null instead of as empty text, so "   " becomes
        // null and " x " becomes "x".
        code.LongDescription = string.IsNullOrWhiteSpace(request.LongDescription) ? null : request.LongDescription.Trim();
        code.CodeType = request.CodeType;
        code.IsAddOn = request.IsAddOn;
        code.EffectiveStartDate = request.EffectiveStartDate;
        code.EffectiveEndDate = request.EffectiveEndDate;
        code.IsActive = request.IsActive;

        await context.SaveChangesAsync(cancellationToken);
    }
}

public class UpdateCptHcpcsCodeCommandValidator : AbstractValidator<UpdateCptHcpcsCodeCommand>
{
    public UpdateCptHcpcsCodeCommandValidator()
    {
        RuleFor(c => c.Id).NotEmpty();
        RuleFor(c => c.Code).NotEmpty().MaximumLength(20);
        RuleFor(c => c.ShortDescription).NotEmpty().MaximumLength(500);
        // The 2000-character limit applies only to non-empty text, and it counts characters before
        // the handler trims them. Whitespace-only text is still measured here, even though the
        // handler later stores it as null.
        RuleFor(c => c.LongDescription).MaximumLength(2000).When(c => !string.IsNullOrEmpty(c.LongDescription));
        RuleFor(c => c.CodeType).IsInEnum();
    }
}
