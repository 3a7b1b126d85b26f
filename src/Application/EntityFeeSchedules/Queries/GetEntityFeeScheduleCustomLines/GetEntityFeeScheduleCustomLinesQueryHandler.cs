/*
 * Looks up the fee schedule of the requested entity and returns its custom lines of the requested
 * kind, sorted by Cpt, as DTOs in a Result. A missing schedule yields NotFound.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Ardalis.GuardClauses;
using Ardalis.Result;

using Microsoft.EntityFrameworkCore;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines
{
    public class GetEntityFeeScheduleCustomLinesQueryHandler : IRequestHandler<GetEntityFeeScheduleCustomLinesQuery, Result<List<EntityFeeScheduleCustomLineDto>>>
    {
        private readonly IApplicationDbContext _context;

        public GetEntityFeeScheduleCustomLinesQueryHandler(IApplicationDbContext context)
        {
            _context = context;
        }

        public async Task<Result<List<EntityFeeScheduleCustomLineDto>>> Handle(GetEntityFeeScheduleCustomLinesQuery request, CancellationToken cancellationToken)
        {
            // Read-only lookup. If several schedules share the EntityId, whichever row the
            // database returns first is used, since no order is given.
            var config = await _context.EntityFeeSchedules
                .AsNoTracking()
                .FirstOrDefaultAsync(f => f.EntityId == request.EntityId, cancellationToken);

            if (config == null)
            {
                return Result.NotFound();
            }

            // Lines must match both the schedule and the requested Kind. The Select is the final
            // projection, so only four columns are read.
            var lines = await _context.EntityFeeScheduleCustomLines
                .AsNoTracking()
                .Where(l => l.EntityFeeScheduleId == config.Id && l.Kind == request.Kind)
                .OrderBy(l => l.Cpt)
                .Select(l => new EntityFeeScheduleCustomLineDto(l.Cpt, l.Modifier, l.RelativeValue, l.Fee))
                .ToListAsync(cancellationToken);

            // An empty list is still Success. Only a missing schedule gives NotFound.
            return Result.Success(lines);
        }
    }
}
