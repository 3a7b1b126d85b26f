/*
 * Deletes an AR analysis session by id, returning NotFound if absent: it gathers storage keys from
 * the session's events and its own path fields, removes and saves the session, then deletes each
 * distinct file.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.DeleteArAnalysisSession;

public class DeleteArAnalysisSessionCommandHandler : IRequestHandler<DeleteArAnalysisSessionCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IFileStorageService _fileStorage;

    public DeleteArAnalysisSessionCommandHandler(IApplicationDbContext context, IFileStorageService fileStorage)
    {
        _context = context;
        _fileStorage = fileStorage;
    }

    public async Task<Result> Handle(DeleteArAnalysisSessionCommand request, CancellationToken cancellationToken)
    {
        var session = await _context.ARAnalysisSessions
            .FindAsync(new object?[] { request.Id }, cancellationToken);

        if (session == null)
            return Result.NotFound();

        // The session's files: those it points at now and every file its history names, such as
        // intake files replaced by a later upload.
        var fileKeys = await _context.ARAnalysisSessionEvents
            .Where(e => e.SessionId == request.Id && e.FileStoragePath != null)
            .Select(e => e.FileStoragePath!)
            .ToListAsync(cancellationToken);
        // OfType<string> drops null path fields, so only paths the session actually set are added.
        fileKeys.AddRange(new[]
        {
            session.IntakeFileStoragePath, session.DataValidationErrorsFileStoragePath, session.ConflictFileStoragePath,
            session.PayerNotFoundFileStoragePath, session.PlanNotFoundFileStoragePath,
            session.ProviderParticipationNotFoundFileStoragePath, session.FacilityParticipationNotFoundFileStoragePath,
            session.CustomFeeScheduleStoragePath
        }.OfType<string>());

        _context.ARAnalysisSessions.Remove(session);
        // The row is saved as deleted before any file is touched, so a failed save leaves every
        // file in place, while a file delete that throws leaves the session already gone.
        await _context.SaveChangesAsync(cancellationToken);

        // Distinct stops a key from being deleted twice, such as a current intake path that an
        // event also recorded.
        foreach (var key in fileKeys.Distinct())
            await _fileStorage.DeleteAsync(key, cancellationToken);

        return Result.Success();
    }
}
