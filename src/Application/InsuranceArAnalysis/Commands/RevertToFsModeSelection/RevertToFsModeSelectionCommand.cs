/*
 * MediatR request that carries only a session Guid and gets back a Result with no value.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.RevertToFsModeSelection;

public record RevertToFsModeSelectionCommand(Guid SessionId) : IRequest<Result>;
