using FluentValidation;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.DeleteCptHcpcsCode;

/// <summary>
/// Validation rules for the delete CPT/HCPCS code command.
/// </summary>
public class DeleteCptHcpcsCodeCommandValidator : AbstractValidator<DeleteCptHcpcsCodeCommand>
{
    public DeleteCptHcpcsCodeCommandValidator()
    {
        // NotEmpty on a Guid rejects Guid.Empty, so a default or omitted Id fails validation
        // before any lookup.
        RuleFor(c => c.Id).NotEmpty();
    }
}
