/*
 * Carries a session id and its CommercialMedicareMultiplierPct value, answered with a plain
 * success or failure Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SubmitArAnalysisInputs;

public record SubmitArAnalysisInputsCommand(Guid SessionId, decimal CommercialMedicareMultiplierPct) : IRequest<Result>;
