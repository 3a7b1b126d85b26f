/*
 * Applies an update command to a stored financial modifier and defines the validation rules for
 * that command. The handler loads the entity by key and throws NotFoundException when it is
 * missing. Otherwise it copies the request's fields onto the entity, trimming the text fields, and
 * saves through the same context. The validator limits the code and description lengths and keeps
 * the effective period in order.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using FluentValidation;

namespace MeldaLix.Application.FinancialModifiers.Commands.UpdateFinancialModifier;

public class UpdateFinancialModifierCommandHandler
    : IRequestHandler<UpdateFinancialModifierCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateFinancialModifierCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateFinancialModifierCommand request, CancellationToken cancellationToken)
    {
        // FindAsync returns a tracked entity, so the assignments below are detected and written by
        // SaveChangesAsync without an explicit Update call.
        var entity = await _context.FinancialModifiers
            .FindAsync(new object[] { request.Id }, cancellationToken);

        if (entity is null)
        {
            throw new NotFoundException(nameof(FinancialModifier), request.Id);
        }

        entity.ModifierCode = request.ModifierCode.Trim();
        entity.Factor = request.Factor;
        // A null, empty or whitespace-only description is stored as null rather than as an empty
        // string.
        entity.Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim();
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
    }
}

public class UpdateFinancialModifierCommandValidator : AbstractValidator<UpdateFinancialModifierCommand>
{
    public UpdateFinancialModifierCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();

        RuleFor(c => c.ModifierCode)
            .NotEmpty()
            .MaximumLength(10);

        RuleFor(c => c.Description)
            .MaximumLength(200)
            .When(c => !string.IsNullOrEmpty(c.Description));

        // The end date is checked only when both dates are given, so an open-ended period passes;
        // an end date equal to the start date passes, and one before it fails.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
