using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using FluentValidation;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;

public record UpdateProcedureGroupingRuleCommand(
    Guid Id,
    string GroupCode,
    string GroupName,
    string CptHcpcsCode,
    int SortOrder,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive) : IRequest;

public class UpdateProcedureGroupingRuleCommandHandler : IRequestHandler<UpdateProcedureGroupingRuleCommand>
{
    private readonly IApplicationDbContext _context;

    public UpdateProcedureGroupingRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task Handle(UpdateProcedureGroupingRuleCommand request, CancellationToken cancellationToken)
    {
        // FindAsync checks already-tracked entities before querying, and the result stays tracked
        // so the assignments below are saved.
        var entity = await _context.ProcedureGroupingRules.FindAsync([request.Id], cancellationToken)
            ?? throw new NotFoundException(nameof(ProcedureGroupingRule), request.Id);

        // Values are trimmed before storage, so the length limits below apply to the untrimmed
        // input and whitespace-only codes pass NotEmpty only if they have other characters.
        entity.GroupCode = request.GroupCode.Trim();
        entity.GroupName = request.GroupName.Trim();
        entity.CptHcpcsCode = request.CptHcpcsCode.Trim();
        entity.SortOrder = request.SortOrder;
        // Null dates are written through, so omitting a date clears it rather than keeping the old
        // value.
        entity.EffectiveStartDate = request.EffectiveStartDate;
        entity.EffectiveEndDate = request.EffectiveEndDate;
        entity.IsActive = request.IsActive;

        await _context.SaveChangesAsync(cancellationToken);
    }
}

public class UpdateProcedureGroupingRuleCommandValidator : AbstractValidator<UpdateProcedureGroupingRuleCommand>
{
    public UpdateProcedureGroupingRuleCommandValidator()
    {
        RuleFor(c => c.Id)
            .NotEmpty();

        RuleFor(c => c.GroupCode)
            .NotEmpty()
            .MaximumLength(50);

        RuleFor(c => c.GroupName)
            .NotEmpty()
            .MaximumLength(200);

        RuleFor(c => c.CptHcpcsCode)
            .NotEmpty()
            .MaximumLength(20);

        RuleFor(c => c.SortOrder)
            .GreaterThanOrEqualTo(0);

        // End must not precede start; the check runs only when both dates are set, so an
        // open-ended period on either side passes.
        RuleFor(c => c.EffectiveEndDate)
            .GreaterThanOrEqualTo(c => c.EffectiveStartDate!.Value)
            .When(c => c.EffectiveStartDate.HasValue && c.EffectiveEndDate.HasValue);
    }
}
