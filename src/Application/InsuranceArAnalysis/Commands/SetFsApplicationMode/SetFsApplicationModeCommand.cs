using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SetFsApplicationMode;

/// <summary>
/// The commercial-in strategy is kept only with the CustomFs mode.
/// </summary>
public record SetFsApplicationModeCommand(
    Guid SessionId,
    FeeScheduleApplicationMode Mode,
    CommercialInStrategy? CommercialInStrategy = null) : IRequest<Result>;
