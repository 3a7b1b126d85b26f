/*
 * Deletes one fee schedule applicability rule by id through MediatR. The handler loads the rule
 * and returns NotFound if it is absent; otherwise it removes the rule and saves, turning a
 * DbUpdateException into a Conflict result instead of throwing.
 */
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.ApplicabilityRules.Commands.DeleteApplicabilityRule;

public record DeleteApplicabilityRuleCommand(Guid Id) : IRequest<Result>;

public class DeleteApplicabilityRuleCommandHandler : IRequestHandler<DeleteApplicabilityRuleCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteApplicabilityRuleCommandHandler> _logger;

    public DeleteApplicabilityRuleCommandHandler(IApplicationDbContext context, ILogger<DeleteApplicabilityRuleCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteApplicabilityRuleCommand request, CancellationToken cancellationToken)
    {
        var rule = await _context.FeeScheduleApplicabilityRules.FirstOrDefaultAsync(r => r.Id == request.Id, cancellationToken);
        if (rule == null)
        {
            _logger.LogWarning("DeleteApplicabilityRule: rule {RuleId} not found", request.Id);
            return Result.NotFound();
        }

        // The name is read before Remove so it stays available for the log and the conflict
        // message; a null, empty or whitespace DisplayName such as "  " falls back to RuleSetName.
        var displayName = !string.IsNullOrWhiteSpace(rule.DisplayName) ? rule.DisplayName! : rule.RuleSetName;

        try
        {
            _context.FeeScheduleApplicabilityRules.Remove(rule);
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation(
                "DeleteApplicabilityRule succeeded. RuleId: {RuleId}, Name: {Name}",
                request.Id, displayName);
            return Result.Success();
        }
        catch (Microsoft.EntityFrameworkCore.DbUpdateException ex)
        {
            // When there is no inner exception, the type is logged as "(none)" and the outer
            // message is used.
            _logger.LogError(ex,
                "DeleteApplicabilityRule failed at SaveChanges. RuleId: {RuleId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id,
                ex.InnerException?.GetType().FullName ?? "(none)",
                ex.InnerException?.Message ?? ex.Message);
            // Every DbUpdateException gets this Conflict result; other exceptions, such as
            // cancellation, propagate to the caller.
            return Result.Conflict($"Cannot delete applicability rule '{displayName}' — it is still referenced by related records.");
        }
    }
}
