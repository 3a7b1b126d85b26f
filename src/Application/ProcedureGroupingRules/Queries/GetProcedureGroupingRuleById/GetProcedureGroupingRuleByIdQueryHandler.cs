/*
 * Reads one procedure grouping rule by id and returns it as the ProcedureGroupingRuleDto type
 * imported from the list-query namespace. The lookup runs without change tracking, and a missing
 * id raises NotFoundException, as in the update and delete handlers.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRuleById;

public class GetProcedureGroupingRuleByIdQueryHandler : IRequestHandler<GetProcedureGroupingRuleByIdQuery, ProcedureGroupingRuleDto>
{
    private readonly IApplicationDbContext _context;

    public GetProcedureGroupingRuleByIdQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<ProcedureGroupingRuleDto> Handle(GetProcedureGroupingRuleByIdQuery request, CancellationToken cancellationToken)
    {
        // AsNoTracking keeps this read-only result out of the change tracker, and unlike
        // FindAsync, FirstOrDefaultAsync always sends a query to the database.
        var entity = await _context.ProcedureGroupingRules
            .AsNoTracking()
            .FirstOrDefaultAsync(c => c.Id == request.Id, cancellationToken)
            ?? throw new NotFoundException(nameof(ProcedureGroupingRule), request.Id);

        // The DTO is built positionally, so its arguments match by order, and reordering its
        // parameters could silently swap same-typed values such as GroupCode and GroupName.
        return new ProcedureGroupingRuleDto(
            entity.Id,
            entity.GroupCode,
            entity.GroupName,
            entity.CptHcpcsCode,
            entity.SortOrder,
            entity.EffectiveStartDate,
            entity.EffectiveEndDate,
            entity.IsActive);
    }
}
