/*
 * A parameterless MediatR request whose handler returns the tiers as a read-only list of DTOs.
 */
using System.Collections.Generic;
using MediatR;


namespace MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;

public record GetRecoveryServiceFeeTiersQuery : IRequest<IReadOnlyList<RecoveryServiceFeeTierDto>>;
