/*
 * Defines the FluentValidation rules for creating a payer: the name is required and at most 500
 * characters, aliases are at most 2000, and entity type and status must be defined enum values.
 */
using MeldaLix.Domain.Enums;
using FluentValidation;

namespace MeldaLix.Application.Payers.Commands.CreatePayer;

public class CreatePayerCommandValidator : AbstractValidator<CreatePayerCommand>
{
    public CreatePayerCommandValidator()
    {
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
