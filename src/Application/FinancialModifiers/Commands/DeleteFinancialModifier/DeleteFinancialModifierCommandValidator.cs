/*
 * Rejects a delete command whose Id is empty, meaning null or the default value of its type,
 * before it goes any further.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.FinancialModifiers.Commands.DeleteFinancialModifier;

public class DeleteFinancialModifierCommandValidator : AbstractValidator<DeleteFinancialModifierCommand>
{
    public DeleteFinancialModifierCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();
    }
}
