/*
 * Turns a create command into a new procedure grouping rule and saves it. It trims the code and
 * name strings, assigns a fresh Guid, and copies the remaining fields unchanged. It then returns
 * that Guid to the caller.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;

namespace MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;

public class CreateProcedureGroupingRuleCommandHandler : IRequestHandler<CreateProcedureGroupingRuleCommand, Guid>
{
    private readonly IApplicationDbContext _context;

    public CreateProcedureGroupingRuleCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Guid> Handle(CreateProcedureGroupingRuleCommand request, CancellationToken cancellationToken)
    {
        var entity = new ProcedureGroupingRule
        {
            Id = Guid.NewGuid(),
            GroupCode = request.GroupCode.Trim(),
            GroupName = request.GroupName.Trim(),
            CptHcpcsCode = request.CptHcpcsCode.Trim(),
            SortOrder = request.SortOrder,
            EffectiveStartDate = request.EffectiveStartDate,
            EffectiveEndDate = request.EffectiveEndDate,
            IsActive = request.IsActive
        };

        _context.ProcedureGroupingRules.Add(entity);
        await _context.SaveChangesAsync(cancellationToken);

        // The Id is assigned in memory before saving, so it can be returned without reading
        // anything back from the database.
        return entity.Id;
    }
}
