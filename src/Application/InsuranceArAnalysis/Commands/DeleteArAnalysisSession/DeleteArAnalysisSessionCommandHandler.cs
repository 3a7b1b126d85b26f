namespace MeldaLix.Application.InsuranceArAnalysis.Commands.DeleteArAnalysisSession;

public class DeleteArAnalysisSessionCommandHandler : IRequestHandler<DeleteArAnalysisSessionCommand, Result>
{
    private readonly IApplicationDbContext _context;

    public DeleteArAnalysisSessionCommandHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    public async Task<Result> Handle(DeleteArAnalysisSessionCommand request, CancellationToken cancellationToken)
    {
        // FindAsync looks up by primary key and can return an already-tracked entity without
        // querying the database.
        var session = await _context.ARAnalysisSessions
            .FindAsync(new object?[] { request.Id }, cancellationToken);

        // A missing session is reported as NotFound, not as a successful delete.
        if (session == null)
            return Result.NotFound();

        _context.ARAnalysisSessions.Remove(session);
        await _context.SaveChangesAsync(cancellationToken);

        return Result.Success();
    }
}
