/*
 * Requires the delete command's Id to be non-empty, meaning neither null nor its type's default
 * value. No other rule applies.
 */
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Commands.DeleteIcdCode;

public class DeleteIcdCodeCommandValidator : AbstractValidator<DeleteIcdCodeCommand>
{
    public DeleteIcdCodeCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();
    }
}
