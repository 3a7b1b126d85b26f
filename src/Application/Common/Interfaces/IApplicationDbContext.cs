using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// Abstraction over the EF Core context so application handlers can query and save without
/// depending on the concrete persistence type.
/// </summary>
public interface IApplicationDbContext
{
    DbSet<User> Users { get; }
    DbSet<UserInvite> UserInvites { get; }
    DbSet<Organization> Organizations { get; }
    DbSet<Token> Tokens { get; }
    DbSet<OrganizationSetting> OrganizationSettings { get; }
    DbSet<UserSession> UserSessions { get; }
    DbSet<Role> Roles { get; }
    DbSet<Module> Modules { get; }
    DbSet<RolePermission> RolePermissions { get; }
    DbSet<UserModule> UserModules { get; }
    DbSet<Entity> Entities { get; }
    DbSet<EntityProvider> EntityProviders { get; }
    DbSet<EntityLocation> EntityLocations { get; }
    DbSet<EntityProviderLink> EntityProviderLinks { get; }
    DbSet<EntityLocationLink> EntityLocationLinks { get; }
    DbSet<EntityFeeSchedule> EntityFeeSchedules { get; }
    DbSet<EntityFeeScheduleCustomLine> EntityFeeScheduleCustomLines { get; }
    DbSet<Facility> Facilities { get; }
    DbSet<Payer> Payers { get; }
    DbSet<PayerAddress> PayerAddresses { get; }
    DbSet<PayerPhone> PayerPhones { get; }
    DbSet<PayerEmail> PayerEmails { get; }
    DbSet<Plan> Plans { get; }
    DbSet<GroupProviderPlanParticipation> GroupProviderPlanParticipations { get; }
    DbSet<EntityPlanParticipation> EntityPlanParticipations { get; }
    DbSet<FacilityPlanParticipation> FacilityPlanParticipations { get; }
    DbSet<RenderingProviderPlanParticipation> RenderingProviderPlanParticipations { get; }
    DbSet<FeeSchedule> FeeSchedules { get; }
    DbSet<FeeScheduleLine> FeeScheduleLines { get; }
    /// <summary>ZIP to CMS geographic locality mappings (from MAR Excel).</summary>
    DbSet<ZipGeoMapping> ZipGeoMappings { get; }
    DbSet<FeeScheduleApplicabilityRule> FeeScheduleApplicabilityRules { get; }
    DbSet<IcdCode> IcdCodes { get; }
    /// <summary>NDC from Drug Package 2025 (manual upload; no audit columns).</summary>
    DbSet<NdcCode> NdcCodes { get; }
    DbSet<CptHcpcsCode> CptHcpcsCodes { get; }
    DbSet<AddOnCode> AddOnCodes { get; }
    /// <summary>Modifiers master (from updated Modifiers.xlsx; no audit columns).</summary>
    DbSet<Modifier> Modifiers { get; }
    /// <summary>Financial claim degradation (Ardalis SmartEnum Value/Name from Value).</summary>
    DbSet<FinancialModifier> FinancialModifiers { get; }
    /// <summary>National procedure bundling: primary/component with modifier-based reduction.</summary>
    DbSet<BundlingReductionRule> BundlingReductionRules { get; }
    /// <summary>Rendering Provider procedure grouping: primary/component codes for same-provider reduction.</summary>
    DbSet<ProcedureGroupingRule> ProcedureGroupingRules { get; }
    DbSet<ARAnalysisSession> ARAnalysisSessions { get; }
    DbSet<ArAnalysisClaimDetail> ArAnalysisClaimDetails { get; }
    DbSet<ArAnalysisClaimLineDetail> ArAnalysisClaimLineDetails { get; }
    DbSet<ARAnalysisStageSummary> ARAnalysisStageSummaries { get; }
    /// <summary>Audit/timeline of session uploads, versions, CSV generations, and workflow transitions.</summary>
    DbSet<ARAnalysisSessionEvent> ARAnalysisSessionEvents { get; }
    /// <summary>Recovery service fee tiers: recovery amount range to fee percentage (less contractual).</summary>
    DbSet<RecoveryServiceFeeTier> RecoveryServiceFeeTiers { get; }
    /// <summary>Custom fee schedule lines uploaded per session for MER fallback.</summary>
    DbSet<ArSessionCustomFeeScheduleLine> ArSessionCustomFeeScheduleLines { get; }
    /// <summary>Audit log for claims skipped in MER calculation due to invalid dates.</summary>
    DbSet<ArMerSkipLog> ArMerSkipLogs { get; }
    /// <summary>Steps of the value calculation recorded while AR diagnostics are enabled.</summary>
    DbSet<ArDiagnosticEntry> ArDiagnosticEntries { get; }
    DbSet<MfaAuditLog> MfaAuditLogs { get; }
    DbSet<GeneralAuditLog> GeneralAuditLogs { get; }
    DbSet<UserColumnPreference> UserColumnPreferences { get; }
    /// <summary>
    /// Changes made through any set above are written only when this is awaited; handlers add
    /// entities and then call it once.
    /// </summary>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken);
}
