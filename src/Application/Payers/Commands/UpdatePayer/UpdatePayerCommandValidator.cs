/*
 * Defines the FluentValidation rules for updating a payer, mirroring the create rules. It also
 * requires a non-empty Id, which for a Guid rejects Guid.Empty.
 */
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.Payers.Commands.UpdatePayer;

public class UpdatePayerCommandValidator : AbstractValidator<UpdatePayerCommand>
{
    public UpdatePayerCommandValidator()
    {
        RuleFor(x => x.Id).NotEmpty();

        RuleFor(x => x.PayerName)
            .NotEmpty()
            .MaximumLength(500);

        RuleFor(x => x.Aliases)
            .MaximumLength(2000);

        RuleFor(x => x.EntityType)
            .IsInEnum();

        RuleFor(x => x.Status)
            .IsInEnum();
    }
}
