using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.RevertToFsModeSelection;

/// <summary>
/// Handles the back button from the custom FS upload or Medicare percentage steps by putting value
/// calculation back to waiting for a mode choice.
/// </summary>
public class RevertToFsModeSelectionCommandHandler : IRequestHandler<RevertToFsModeSelectionCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IArSessionEventLogger _eventLogger;
    private readonly ILogger<RevertToFsModeSelectionCommandHandler> _logger;

    public RevertToFsModeSelectionCommandHandler(
        IApplicationDbContext context,
        IArSessionEventLogger eventLogger,
        ILogger<RevertToFsModeSelectionCommandHandler> logger)
    {
        _context = context;
        _eventLogger = eventLogger;
        _logger = logger;
    }

    public async Task<Result> Handle(RevertToFsModeSelectionCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        if (session == null)
            return Result.NotFound();

        // Only these two waiting states may go back. Any other status returns Invalid, so a
        // running or finished calculation is never reset.
        if (session.ValueCalculationStatus != ArValidationStepStatus.AwaitingCustomFs &&
            session.ValueCalculationStatus != ArValidationStepStatus.AwaitingMedicarePercentage)
        {
            return Result.Invalid(new ValidationError
            {
                Identifier = "ValueCalculationStatus",
                ErrorMessage = "FS mode selection can only be revised while the session is awaiting a custom FS upload or the Medicare % multiplier."
            });
        }

        // The stored mode is kept and nothing resumes here; the pipeline continues only after
        // SetFsApplicationMode runs again.
        session.ValueCalculationStatus = ArValidationStepStatus.AwaitingFsModeSelection;

        var metadata = JsonSerializer.Serialize(new { revertedToFsModeSelection = true });
        await _eventLogger.LogAsync(request.SessionId, ArSessionEventType.PipelineResumed, detailsJson: metadata, cancellationToken: cancellationToken);

        await _context.SaveChangesAsync(cancellationToken);

        _logger.LogInformation("AR session {SessionId}: reverted to AwaitingFsModeSelection (back button).", request.SessionId);

        return Result.Success();
    }
}
