/*
 * A MediatR request that carries the whole list of tier inputs; its handler answers with an
 * Ardalis Result that holds no value.
 */
using System.Collections.Generic;
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;

public record ReplaceRecoveryServiceFeeTiersCommand(
    IReadOnlyList<RecoveryServiceFeeTierInput> Tiers
) : IRequest<Result>;
