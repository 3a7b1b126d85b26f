/*
 * Creates or updates an entity's fee-schedule configuration after confirming the entity belongs to
 * the request's organization. Both sides' uploaded custom files are parsed first, and the combined
 * parse errors are returned before anything is changed. Each side (Billable, then Expected) is
 * then applied to the tracked configuration, so its strategy fields are set and its custom lines
 * are removed, replaced or kept. Errors from applying a side also stop the handler before
 * SaveChangesAsync, so changes are persisted only when every check passes.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Commands.UpsertEntityFeeSchedule;

// Create-or-update one entity's fee-schedule configuration, authored as a single payload. Each amount
// side carries its commercial-in strategy plus, when the strategy is a custom file, that file to parse
// at save time.
public class UpsertEntityFeeScheduleCommandHandler : IRequestHandler<UpsertEntityFeeScheduleCommand, Result>
{
    private readonly IApplicationDbContext _context;
    private readonly IUser _user;
    private readonly ICustomFeeScheduleParser _parser;

    public UpsertEntityFeeScheduleCommandHandler(IApplicationDbContext context, IUser user, ICustomFeeScheduleParser parser)
    {
        _context = context;
        _user = user;
        _parser = parser;
    }

    public async Task<Result> Handle(UpsertEntityFeeScheduleCommand request, CancellationToken cancellationToken)
    {
        // Matching on both id and organization means an entity from another organization yields
        // NotFound, the same as a missing one.
        var entity = await _context.Entities.FirstOrDefaultAsync(e => e.Id == request.EntityId && e.OrganizationId == request.OrganizationId, cancellationToken);
        if (entity == null)
        {
            return Result.NotFound();
        }

        // CustomLines must be loaded here because RemoveLines and the existing-lines check in
        // ApplySide read this collection rather than querying.
        var config = await _context.EntityFeeSchedules.Include(f => f.CustomLines).FirstOrDefaultAsync(f => f.EntityId == request.EntityId, cancellationToken);
        // FailIfExists turns the upsert into create-only: with an existing row it rejects instead
        // of updating.
        if (config != null && request.FailIfExists)
        {
            return Result.Invalid(new ValidationError("A fee schedule already exists for this entity."));
        }

        // Parse each uploaded custom file, accumulating errors per side.
        var errors = new List<ValidationError>();
        var billableParsed = await ParseAsync(request.BillableCustomFile, "Billable", errors, cancellationToken);
        var expectedParsed = await ParseAsync(request.ExpectedCustomFile, "Expected", errors, cancellationToken);
        // Checking after both parses lets a caller see Billable and Expected file errors together,
        // and no config is created or modified when either fails.
        if (errors.Count > 0)
        {
            return Result.Invalid(errors.ToArray());
        }

        if (config == null)
        {
            config = new EntityFeeSchedule
            {
                Id = Guid.NewGuid(),
                OrganizationId = request.OrganizationId,
                EntityId = request.EntityId,
                CreatedBy = _user.Id
            };
            _context.EntityFeeSchedules.Add(config);
        }

        ApplySide(config, EntityFeeScheduleAmountKind.Billable, "Billable", request.BillableCommercialInStrategy, request.BillableMedicarePercent, billableParsed, request.BillableCustomFileName, errors);
        ApplySide(config, EntityFeeScheduleAmountKind.Expected, "Expected", request.ExpectedCommercialInStrategy, request.ExpectedMedicarePercent, expectedParsed, request.ExpectedCustomFileName, errors);

        // A side can still fail here, e.g. a custom strategy with no new file and no existing
        // lines; returning skips SaveChangesAsync.
        if (errors.Count > 0)
        {
            return Result.Invalid(errors.ToArray());
        }

        await _context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }

    // Parses the side's uploaded custom file, folding parser errors into the shared error list with a
    // side-specific prefix. Returns null when no file is supplied or parsing failed.
    private async Task<CustomFeeScheduleParseResult?> ParseAsync(Stream? file, string label, List<ValidationError> errors, CancellationToken cancellationToken)
    {
        if (file == null)
        {
            return null;
        }

        // The upload is copied into a seekable in-memory stream that this method owns and
        // disposes.
        using var copy = new MemoryStream();
        await file.CopyToAsync(copy, cancellationToken);
        // CopyToAsync leaves the copy positioned at its end; rewinding lets the parser read from
        // the start.
        copy.Position = 0;
        var parsed = await _parser.ParseAsync(copy, cancellationToken);
        if (!parsed.Success)
        {
            foreach (var err in parsed.Errors)
            {
                // Each parser message gets the side label, e.g. "Billable custom fee schedule:
                // <message>".
                errors.Add(new ValidationError($"{label} custom fee schedule: {err}"));
            }
            return null;
        }

        return parsed;
    }

    // Sets one side's strategy + the source it needs: the Medicare-percent strategy clears the custom lines
    // and keeps its Medicare %; any other strategy replaces the lines with the parsed file, or -- when no
    // new file is supplied -- keeps the existing lines under the side's existing file name.
    private void ApplySide(EntityFeeSchedule config, EntityFeeScheduleAmountKind kind, string label, CommercialInStrategy strategy,
        decimal? medicarePercent, CustomFeeScheduleParseResult? parsed, string? fileName, List<ValidationError> errors)
    {
        // The Medicare-percent strategy needs no file, so any custom lines for this side are
        // deleted and the file name is cleared.
        if (strategy == CommercialInStrategy.MedicarePercent)
        {
            SetStrategyFields(config, kind, strategy, medicarePercent, null);
            RemoveLines(config, kind);
            return;
        }

        // A successfully parsed new file replaces all of this side's lines, whether or not lines
        // already existed.
        if (parsed != null)
        {
            RemoveLines(config, kind);
            foreach (var line in parsed.Lines)
            {
                _context.EntityFeeScheduleCustomLines.Add(new EntityFeeScheduleCustomLine
                {
                    Id = Guid.NewGuid(),
                    OrganizationId = config.OrganizationId,
                    EntityFeeScheduleId = config.Id,
                    Kind = kind,
                    Cpt = line.Cpt,
                    Modifier = line.Modifier,
                    RelativeValue = line.RelativeValue,
                    Fee = line.Fee
                });
            }
            // The Medicare percent is cleared and the file name comes from the request.
            SetStrategyFields(config, kind, strategy, null, fileName);
            return;
        }

        // No new file and no stored lines: a custom strategy would have nothing to price from, so
        // this side is rejected.
        if (!config.CustomLines.Any(l => l.Kind == kind))
        {
            errors.Add(new ValidationError($"A custom fee schedule file is required for {label} amounts."));
            return;
        }

        // Example: Expected stays custom, no upload, three stored Expected lines; the lines stay
        // and the stored file name is reused, ignoring the request's file name.
        SetStrategyFields(config, kind, strategy, null, GetExistingFileName(config, kind));
    }

    private static void SetStrategyFields(EntityFeeSchedule config, EntityFeeScheduleAmountKind kind, CommercialInStrategy strategy,
        decimal? medicarePercent, string? customFileName)
    {
        // Any kind other than Billable writes the Expected fields.
        if (kind == EntityFeeScheduleAmountKind.Billable)
        {
            config.BillableCommercialInStrategy = strategy;
            config.BillableMedicarePercent = medicarePercent;
            config.BillableCustomFsFileName = customFileName;
        }
        else
        {
            config.ExpectedCommercialInStrategy = strategy;
            config.ExpectedMedicarePercent = medicarePercent;
            config.ExpectedCustomFsFileName = customFileName;
        }
    }

    private static string? GetExistingFileName(EntityFeeSchedule config, EntityFeeScheduleAmountKind kind) =>
        kind == EntityFeeScheduleAmountKind.Billable ? config.BillableCustomFsFileName : config.ExpectedCustomFsFileName;

    private void RemoveLines(EntityFeeSchedule config, EntityFeeScheduleAmountKind kind)
    {
        // ToList snapshots the matching lines so removals can't alter the collection while it is
        // being enumerated.
        foreach (var line in config.CustomLines.Where(l => l.Kind == kind).ToList())
        {
            _context.EntityFeeScheduleCustomLines.Remove(line);
        }
    }
}
