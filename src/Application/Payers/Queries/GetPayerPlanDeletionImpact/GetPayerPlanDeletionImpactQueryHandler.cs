/*
 * Builds a read-only report of what deleting a payer's plans would touch: for each plan under the
 * payer, the rendering and group provider participations that reference it. It first confirms the
 * payer exists and then loads that payer's plans. Next it runs one query per participation table,
 * filtered by the collected plan ids, and joins the three result lists in memory. Every read is a
 * no-tracking projection, so the handler changes nothing in the context.
 */
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayerPlanDeletionImpact
{
    public class GetPayerPlanDeletionImpactQueryHandler
        : IRequestHandler<GetPayerPlanDeletionImpactQuery, Result<PayerPlanDeletionImpactDto>>
    {
        private readonly IApplicationDbContext _context;

        public GetPayerPlanDeletionImpactQueryHandler(IApplicationDbContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Returns NotFound for an unknown payer. Otherwise it returns Success with plans ordered
        /// by PlanName, each plan carrying its own rendering and group participation lists; a plan
        /// with no participations gets empty lists, not null.
        /// </summary>
        public async Task<Result<PayerPlanDeletionImpactDto>> Handle(
            GetPayerPlanDeletionImpactQuery request,
            CancellationToken cancellationToken)
        {
            // Verify Payer exists
            var payerExists = await _context.Payers
                .AnyAsync(p => p.Id == request.PayerId, cancellationToken);

            // An unknown payer is reported as NotFound, which keeps it distinct from an existing
            // payer that simply has no plans.
            if (!payerExists)
            {
                return Result.NotFound();
            }

            // Load all plans under the payer (main query)
            var plans = await _context.Plans
                .AsNoTracking()
                .Where(pl => pl.PayerId == request.PayerId)
                .Select(pl => new
                {
                    pl.Id,
                    pl.PlanName,
                    pl.PlanIdPrefix
                })
                .ToListAsync(cancellationToken);

            // Returning here skips both participation queries and gives an existing payer with no
            // plans a success result with an empty plan list.
            if (plans.Count == 0)
            {
                return Result.Success(
                    new PayerPlanDeletionImpactDto(
                        request.PayerId,
                        new List<PlanDeletionImpactDto>()
                    )
                );
            }

            // EF Core translates Contains on this list into an IN filter. Rows with a null PlanId
            // are excluded before PlanId.Value is read, and ProviderName comes back null when a
            // participation has no EntityProvider.
            var planIds = plans.Select(p => p.Id).ToList();

            // Load Rendering participation (separate query)
            var rendering = await _context.RenderingProviderPlanParticipations
                .AsNoTracking()
                .Where(p => p.PlanId != null && planIds.Contains(p.PlanId.Value))
                .Select(p => new
                {
                    p.Id,
                    PlanId = p.PlanId!.Value,
                    ProviderName =
                        p.EntityProvider != null
                            ? p.EntityProvider.ProviderName
                            : null
                })
                .ToListAsync(cancellationToken);

            // Load Group participation (separate query)
            var group = await _context.GroupProviderPlanParticipations
                .AsNoTracking()
                .Where(p => p.PlanId != null && planIds.Contains(p.PlanId.Value))
                .Select(p => new
                {
                    p.Id,
                    PlanId = p.PlanId!.Value,
                    ProviderName =
                        p.EntityProvider != null
                            ? p.EntityProvider.ProviderName
                            : null
                })
                .ToListAsync(cancellationToken);

            // Aggregate in memory
            var result = new PayerPlanDeletionImpactDto(
                request.PayerId,
                plans
                    .OrderBy(pl => pl.PlanName)
                    .Select(pl => new PlanDeletionImpactDto(
                        pl.Id,
                        pl.PlanName,
                        pl.PlanIdPrefix,

                        // Rendering
                        rendering
                            .Where(r => r.PlanId == pl.Id)
                            .Select(r =>
                                new ParticipationImpactDto(
                                    r.Id,
                                    r.ProviderName
                                ))
                            .ToList(),

                        // Group
                        group
                            .Where(g => g.PlanId == pl.Id)
                            .Select(g =>
                                new ParticipationImpactDto(
                                    g.Id,
                                    g.ProviderName
                                ))
                            .ToList()
                    ))
                    .ToList()
            );

            // Each participation appears under the one plan whose Id matches its PlanId. For
            // example, plans A and B with rendering rows for A, A and B give A two rendering
            // entries and B one.
            return Result.Success(result);
        }
    }
}
