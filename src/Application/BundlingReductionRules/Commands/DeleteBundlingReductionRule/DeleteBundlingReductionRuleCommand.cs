/*
 * Deletes a bundling reduction rule by id and reports the outcome as an Ardalis Result. It returns
 * NotFound when no rule matches. It returns Success after the removal is saved. A
 * DbUpdateException during save becomes Conflict. Each outcome is logged.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Application.BundlingReductionRules.Commands.DeleteBundlingReductionRule;

public record DeleteBundlingReductionRuleCommand(Guid Id) : IRequest<Result>;

public class DeleteBundlingReductionRuleCommandHandler : IRequestHandler<DeleteBundlingReductionRuleCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly ILogger<DeleteBundlingReductionRuleCommandHandler> _logger;

    public DeleteBundlingReductionRuleCommandHandler(
        IApplicationDbContext context,
        ILogger<DeleteBundlingReductionRuleCommandHandler> logger)
    {
        _context = context;
        _logger = logger;
    }

    public async Task<Result> Handle(DeleteBundlingReductionRuleCommand request, CancellationToken cancellationToken)
    {
        // A null result here means no stored rule has this id.
        var entity = await _context.BundlingReductionRules
            .FirstOrDefaultAsync(r => r.Id == request.Id, cancellationToken);

        if (entity == null)
        {
            _logger.LogWarning("DeleteBundlingReductionRule: rule {RuleId} not found", request.Id);
            return Result.NotFound();
        }

        // Computed before removal so the log and conflict message can name the rule; a null or
        // whitespace RuleName falls back to the codes, e.g. primary 99213 and secondary 99214 give
        // "99213/99214".
        var displayName = !string.IsNullOrWhiteSpace(entity.RuleName)
            ? entity.RuleName
            : $"{entity.PrimaryCptCode}/{entity.SecondaryCptCode}";

        try
        {
            _context.BundlingReductionRules.Remove(entity);
            // Any DbUpdateException from this save, whatever its cause, is reported below as a
            // conflict; other exceptions propagate to the caller.
            await _context.SaveChangesAsync(cancellationToken);
            _logger.LogInformation(
                "DeleteBundlingReductionRule succeeded. RuleId: {RuleId}, Name: {Name}",
                request.Id, displayName);
            return Result.Success();
        }
        catch (DbUpdateException ex)
        {
            // The inner exception usually carries the database error, so its type and message are
            // logged; without one, "(none)" and the outer message are used.
            _logger.LogError(ex,
                "DeleteBundlingReductionRule failed at SaveChanges. RuleId: {RuleId}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
                request.Id, ex.InnerException?.GetType().FullName ?? "(none)", ex.InnerException?.Message ?? ex.Message);
            return Result.Conflict($"Cannot delete bundling reduction rule '{displayName}' — it is still referenced by related records.");
        }
    }
}
