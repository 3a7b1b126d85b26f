/*
 * Builds a read-only diagnostic snapshot of one AR analysis session. The snapshot holds the
 * session's stored status and result fields, its claims with their service lines, the payer, plan,
 * provider and participation setup of the session's organization, fee schedules, applicability
 * rules, financial modifiers, bundling rules, and the session's recorded diagnostic entries.
 * Handle loads the session first and uses its OrganizationId to scope payers, plans, providers and
 * participations, while fee schedules, rules, modifiers and bundling rules are read without any
 * organization or session filter. Every entity is flattened into DTOs with enums turned to
 * strings, and four JSON text columns on the session go through small parse helpers that turn
 * blank or unreadable JSON into null.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Ardalis.Result;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

/// <summary>
/// Handles the MediatR query. The shown paths return only NotFound, for an unknown session, or
/// Success with the full snapshot. Database exceptions are not caught and propagate to the caller.
/// </summary>
public class GetArAnalysisDiagnosticsQueryHandler
    : IRequestHandler<GetArAnalysisDiagnosticsQuery, Result<ArAnalysisDiagnosticsDto>>
{
    /// <summary>
    /// The context is the handler's only state, so each Handle call reads current data and keeps
    /// nothing between calls.
    /// </summary>
    private readonly IApplicationDbContext _context;

    public GetArAnalysisDiagnosticsQueryHandler(IApplicationDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// Queries run one after another on the same context, and each is awaited before the next
    /// starts. The claim DTOs are built in memory before the diagnostic entries are read, and the
    /// entries are projected inside the database query, so only their six mapped columns are
    /// fetched.
    /// </summary>
    public async Task<Result<ArAnalysisDiagnosticsDto>> Handle(
        GetArAnalysisDiagnosticsQuery request,
        CancellationToken cancellationToken)
    {
        // Every read here uses AsNoTracking because the snapshot only reads data and never saves
        // changes.
        var session = await _context.ARAnalysisSessions
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == request.SessionId, cancellationToken);

        // An unknown session id returns NotFound before any other table is queried.
        if (session is null)
            return Result.NotFound();

        // The organization comes from the loaded session, not from the request, so the
        // configuration shown always belongs to the organization that owns the session.
        var orgId = session.OrganizationId;

        // Claims come back in their original intake row order via SourceRowIndex. Their service
        // lines are loaded eagerly, but the order of lines within a claim is not fixed by this
        // query.
        var claims = await _context.ArAnalysisClaimDetails
            .AsNoTracking()
            .Where(d => d.ArAnalysisSessionId == request.SessionId)
            .Include(d => d.LineDetails)
            .OrderBy(d => d.SourceRowIndex)
            .ToListAsync(cancellationToken);

        // Payers, like plans and providers below, have no status filter, so inactive records
        // appear in the snapshot next to active ones.
        var payers = await _context.Payers
            .AsNoTracking()
            .Where(p => p.OrganizationId == orgId)
            .ToListAsync(cancellationToken);

        // Payer is included so the plan DTO can show the payer's name. If the navigation is empty,
        // the name becomes null through the ?. access instead of throwing.
        var plans = await _context.Plans
            .AsNoTracking()
            .Where(p => p.OrganizationId == orgId)
            .Include(p => p.Payer)
            .ToListAsync(cancellationToken);

        // Every fee schedule in the table is loaded with all of its lines, whatever its
        // organization or status.
        var feeSchedules = await _context.FeeSchedules
            .AsNoTracking()
            .Include(f => f.Lines)
            .ToListAsync(cancellationToken);

        // Rules are listed in SortOrder so the diagnostic shows them in the sequence that
        // SortOrder defines.
        var rules = await _context.FeeScheduleApplicabilityRules
            .AsNoTracking()
            .OrderBy(r => r.SortOrder)
            .ToListAsync(cancellationToken);

        // The entity links and their entities are loaded eagerly because each provider's
        // EntityName is built from the linked legal names further down.
        var providers = await _context.EntityProviders
            .AsNoTracking()
            .Where(ep => ep.OrganizationId == orgId)
            .Include(ep => ep.EntityLinks)
                .ThenInclude(l => l.Entity)
            .ToListAsync(cancellationToken);

        // Participations are scoped through the plan's organization, so rows whose Plan is null
        // are left out of the snapshot entirely.
        var participations = await _context.RenderingProviderPlanParticipations
            .AsNoTracking()
            .Where(p => p.Plan != null && p.Plan.OrganizationId == orgId)
            .Include(p => p.EntityProvider)
            .Include(p => p.Plan).ThenInclude(pl => pl!.Payer)
            .ToListAsync(cancellationToken);

        // Modifiers and bundling rules are loaded whole, and IsActive is copied into each DTO so
        // inactive entries stay visible and can be told apart.
        var modifiers = await _context.FinancialModifiers
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        var bundlingRules = await _context.BundlingReductionRules
            .AsNoTracking()
            .ToListAsync(cancellationToken);

        // Nullable enums are handled in two ways. FallbackCategory and PrimarySpecialty become
        // null when unset, but ResponsiblePlanType becomes an empty string. A provider's
        // EntityName sorts the linked legal names and joins them, so links to "Beta Clinic" and
        // "Alpha Group" give "Alpha Group, Beta Clinic", and a provider with no links gets an
        // empty string.
        var config = new DiagConfigSnapshot(
            Payers: payers.Select(p => new DiagPayerDto(
                p.Id, p.PayerName, p.Aliases, p.EntityType.ToString(), p.Status.ToString()
            )).ToList(),
            Plans: plans.Select(p => new DiagPlanDto(
                p.Id, p.PayerId, p.Payer?.PayerName,
                p.PlanName, p.Aliases, p.PlanIdPrefix,
                p.IsUnclassified, p.PlanCategory.ToString(),
                p.PlanType.ToString(), p.OonBenefits,
                p.PlanResponsibilityPct, p.PatientResponsibilityPct,
                p.ProviderParticipationApplicable, p.Status.ToString()
            )).ToList(),
            FeeSchedules: feeSchedules.Select(f =>
            {
                // The lines are copied in the order the loaded collection holds them, because the
                // query sets no order for fee schedule lines.
                var lines = f.Lines.Select(l =>
                    new DiagFeeScheduleLineDto(l.CptHcpcs, l.Modifier, l.Zip, l.FeeAmount, l.Rv)
                ).ToList();

                // The line count is passed separately from the list, but both come from the same
                // f.Lines collection, so they always agree.
                return new DiagFeeScheduleDto(
                    f.Id, f.ScheduleCode,
                    f.Category.ToString(), f.State,
                    f.BillingType.ToString(), f.Years, f.Quarters,
                    f.MultiplierPct,
                    f.FallbackCategory?.ToString(),
                    f.Status.ToString(),
                    f.Lines.Count,
                    lines);
            }).ToList(),
            ApplicabilityRules: rules.Select(r => new DiagApplicabilityRuleDto(
                r.Id,
                r.SortOrder,
                r.RuleSetName,
                r.DisplayName,
                r.ResponsiblePayerEntityType,
                r.ResponsiblePlanType?.ToString() ?? string.Empty,
                r.ProviderParticipation.ToString(),
                r.PayerCategory.ToString(),
                r.FeeScheduleApplied.ToString(),
                r.MerCalculationScope.ToString(),
                r.IsActive,
                r.State,
                r.Modifier,
                r.PrimaryFeeScheduleId,
                r.MultiplierPct
            )).ToList(),
            Providers: providers.Select(ep => new DiagProviderDto(
                ep.Id,
                EntityName: string.Join(", ", ep.EntityLinks.Select(l => l.Entity.LegalName).OrderBy(n => n)),
                ep.ProviderName,
                ep.Npi,
                ep.PrimarySpecialty?.ToString(),
                ep.IsActive
            )).ToList(),
            Participations: participations.Select(p => new DiagParticipationDto(
                p.Id,
                p.EntityProvider.ProviderName,
                p.Plan?.PlanName,
                p.Plan?.Payer?.PayerName,
                p.ParticipationStatus.ToString(),
                p.IsActive,
                p.Source.ToString()
            )).ToList(),
            Modifiers: modifiers.Select(m => new DiagFinancialModifierDto(
                m.ModifierCode, m.Factor, m.Description, m.IsActive
            )).ToList(),
            BundlingRules: bundlingRules.Select(b => new DiagBundlingRuleDto(
                b.PrimaryCptCode, b.SecondaryCptCode,
                b.ReductionFactor, b.RuleType.ToString(), b.IsActive
            )).ToList());

        // Claim totals and calculated values are copied as stored on the claim detail. Nothing is
        // recomputed from the line details here.
        var diagClaims = claims.Select(d => new DiagClaimDetailDto(
            d.ClientClaimId,
            d.DateOfService,
            d.PayerName,
            d.PlanName,
            d.RenderingProviderName,
            d.ServiceLineCount,
            d.TotalBilledAmount,
            d.TotalInsurancePayment,
            d.TotalAllowedAmount,
            d.TotalAdjustmentAmount,
            d.TotalInsuranceWriteOff,
            d.TotalInsuranceBalanceAmount,
            d.TotalPatientResponsibility,
            d.PayerEntityType,
            d.PlanCategory,
            d.CommercialSubCategory,
            d.ServiceType,
            d.IsMerApplicable,
            d.ClaimMerFs,
            d.ClaimMerAllowed,
            d.ClaimMerOonAdjusted,
            d.ClaimUnderpayment,
            d.IsUnderbilled,
            d.UnderbilledAmount,
            d.NoPayDenialCategory,
            d.PriorityTier,
            d.ContingencyFeePct,
            d.ContingencyFeeAmount,
            d.LineDetails.Select(l => new DiagLineDetailDto(
                l.CptHcpcs, l.Modifiers, l.Units,
                l.BilledAmount, l.PaidAmount, l.AllowedAmount,
                l.PatientResponsibility, l.AdjustmentAmount,
                l.CptMerFs, l.CptMerAllowed, l.CptMerOonAdjusted,
                l.CptUnderpaymentFs, l.CptUnderpaymentAllowed,
                l.CptUnderpaymentOon, l.NoPayDenialCategory
            )).ToList()
        )).ToList();

        // Runs follow each other by time; the steps of one run by the order they were recorded in.
        var entries = await _context.ArDiagnosticEntries
            .AsNoTracking()
            .Where(e => e.SessionId == request.SessionId)
            .OrderBy(e => e.CreatedAt)
            .ThenBy(e => e.Sequence)
            .Select(e => new DiagEntryDto(e.ClientClaimId, e.CptHcpcs, e.Step, e.Message, e.Amount, e.CreatedAt))
            .ToListAsync(cancellationToken);

        // The DTO is built positionally, so this argument order must match its constructor
        // parameter for parameter. Swapping two values of the same type, such as two counts or two
        // storage paths, would still compile.
        return Result.Success(new ArAnalysisDiagnosticsDto(
            session.Id,
            session.SessionName,
            session.PracticeName,
            session.SessionStatus.ToString(),
            session.CurrentStage,
            session.UploadedAt,
            session.UploadedByUserId.ToString(),
            session.OrganizationId,
            session.SourceType.ToString(),
            session.IntakeFileName,
            session.IntakeFileStoragePath,
            session.TotalRowCount,
            ParseJsonArray(session.PmSourceFilesJson),
            session.ColumnValidatedCount,
            session.ColumnErrorCount,
            session.RowValidatedCount,
            session.RowErrorCount,
            session.ClaimsPassedCount,
            session.ConflictsDetectedCount,
            session.PayerValidationStatus?.ToString(),
            session.PlanValidationStatus?.ToString(),
            session.ProviderParticipationValidationStatus?.ToString(),
            session.FacilityParticipationValidationStatus?.ToString(),
            session.CategorizationStatus?.ToString(),
            session.ValueCalculationStatus?.ToString(),
            session.UnderpaymentStatus?.ToString(),
            session.RecoveryCalculationStatus?.ToString(),
            session.ConflictFileStoragePath,
            session.PayerNotFoundFileStoragePath,
            session.PlanNotFoundFileStoragePath,
            session.ProviderParticipationNotFoundFileStoragePath,
            session.FacilityParticipationNotFoundFileStoragePath,
            session.DataValidationErrorsFileStoragePath,
            ParseJsonArray(session.ExcludedClaimIdsJson),
            ParseJsonArray(session.ConflictingClaimIdsJson),
            ParseBreakdown(session.ClaimCategoryBreakdownJson),
            session.TotalUnderpayment,
            session.MaxPotentialRecovery,
            session.RiskAdjustedRecovery,
            session.HistoricalCollectionRatePct,
            session.UnderbilledClaimCount,
            session.TotalUnderbilledAmount,
            ParsePriority(session.UnderpaymentByPriorityJson),
            ParseContingency(session.ContingencyFeeScheduleJson),
            diagClaims,
            config,
            entries));
    }

    /// <summary>
    /// This helper and the three below share one rule: whitespace-only input is treated the same as
    /// null and never reaches the deserializer.
    /// </summary>
    private static IReadOnlyList<string>? ParseJsonArray(string? json)
    {
        // Whitespace is filtered out here because the deserializer would throw on it. Input "  "
        // returns null, while "[]" returns an empty list, so a stored empty array stays distinct
        // from a missing column.
        if (string.IsNullOrWhiteSpace(json)) return null;
        // A blank or malformed JSON column yields null instead of failing the whole snapshot. Null
        // therefore covers both "never written" and "unreadable", and a stored JSON literal null
        // also comes back as null.
        try { return JsonSerializer.Deserialize<List<string>>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Same pattern as ParseJsonArray, for the category breakdown. With default serializer options,
    /// property names are matched case-sensitively, so a stored key whose casing differs from the
    /// record's property is ignored and that property keeps its default value instead of causing a
    /// failure.
    /// </summary>
    private static IReadOnlyList<CategoryBreakdownEntry>? ParseBreakdown(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Any exception becomes null, so a breakdown that fails to parse looks the same to the
        // caller as one that was never stored.
        try { return JsonSerializer.Deserialize<List<CategoryBreakdownEntry>>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Same pattern, for the priority breakdown. JSON stored as an object rather than an array
    /// throws during deserialization and therefore comes back as null.
    /// </summary>
    private static IReadOnlyList<PriorityEntry>? ParsePriority(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        // A successful parse returns the deserialized List as the read-only interface, with no
        // copy made.
        try { return JsonSerializer.Deserialize<List<PriorityEntry>>(json); }
        catch { return null; }
    }

    /// <summary>
    /// Same pattern, for the contingency fee schedule. Only a top-level JSON array can produce a
    /// list here; any other shape ends in the catch and becomes null.
    /// </summary>
    private static IReadOnlyList<ContingencyEntry>? ParseContingency(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Because this catch takes every exception type, unexpected parse errors also end as null,
        // and the rest of the snapshot is still returned.
        try { return JsonSerializer.Deserialize<List<ContingencyEntry>>(json); }
        catch { return null; }
    }
}
