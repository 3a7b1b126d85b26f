using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Payers.Queries.GetPayerPlanDeletionImpact;

/// <summary>
/// Returns every rendering / group participation that would be cascade-deleted if the payer
/// were soft-deleted, without actually performing any mutation.
/// </summary>
public record GetPayerPlanDeletionImpactQuery(Guid PayerId) : IRequest<Result<PayerPlanDeletionImpactDto>>;
