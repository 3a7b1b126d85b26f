/*
 * Entity Framework context over PostgreSQL that exposes the application's tables and maps every
 * string property to citext. Per-organization query filters read the tenant context at query time.
 * Entity configuration comes from the configuration classes in this assembly, and the tenant
 * filters are added after them. On save, a signed-in user's changes to auditable rows are first
 * logged as general audit rows. Added and modified auditable rows then get creation or update
 * stamps, and one base save writes everything together.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Data;

public class ApplicationDbContext : DbContext, IApplicationDbContext
{
    /// <summary>
    /// Its Id string is parsed as a Guid for the caller and the audit log user, but written
    /// unparsed into the CreatedBy and UpdatedBy stamps.
    /// </summary>
    private readonly IUser _user;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Read through instance properties inside the query filters, so each query uses the tenant
    /// state of this context instance when it runs.
    /// </summary>
    private readonly ITenantContext _tenantContext;

    public ApplicationDbContext(DbContextOptions<ApplicationDbContext> options, IUser user, TimeProvider timeProvider, ITenantContext tenantContext)
        : base(options)
    {
        _user = user;
        _timeProvider = timeProvider;
        _tenantContext = tenantContext;
    }

    /// <summary>
    /// The organization the tenant filters keep to; null when the filter is bypassed or there is
    /// neither a tenant nor a caller (the start, background runs). A signed-in caller without an
    /// organization gets Guid.Empty, which no organization's rows carry.
    /// </summary>
    private Guid? TenantOrganizationId => _tenantContext.BypassTenantFilter
        ? null
        : _tenantContext.CurrentOrganizationId ?? (CallerId == null ? null : Guid.Empty);

    /// <summary>
    /// A null or non-Guid id counts as no caller; with no current organization,
    /// TenantOrganizationId is then null and the filters let every row through.
    /// </summary>
    private Guid? CallerId => Guid.TryParse(_user.Id, out var id) ? id : null;

    /// <summary>
    /// Each property returns the context's set for that entity type.
    /// </summary>
    public DbSet<User> Users => Set<User>();
    public DbSet<UserInvite> UserInvites => Set<UserInvite>();
    public DbSet<Organization> Organizations => Set<Organization>();
    public DbSet<Token> Tokens => Set<Token>();
    public DbSet<OrganizationSetting> OrganizationSettings => Set<OrganizationSetting>();
    public DbSet<UserSession> UserSessions => Set<UserSession>();
    public DbSet<Role> Roles => Set<Role>();
    public DbSet<Module> Modules => Set<Module>();
    public DbSet<RolePermission> RolePermissions => Set<RolePermission>();
    public DbSet<UserModule> UserModules => Set<UserModule>();
    public DbSet<Entity> Entities => Set<Entity>();
    public DbSet<EntityProvider> EntityProviders => Set<EntityProvider>();
    public DbSet<EntityLocation> EntityLocations => Set<EntityLocation>();
    public DbSet<EntityProviderLink> EntityProviderLinks => Set<EntityProviderLink>();
    public DbSet<EntityLocationLink> EntityLocationLinks => Set<EntityLocationLink>();
    public DbSet<EntityFeeSchedule> EntityFeeSchedules => Set<EntityFeeSchedule>();
    public DbSet<EntityFeeScheduleCustomLine> EntityFeeScheduleCustomLines => Set<EntityFeeScheduleCustomLine>();
    public DbSet<Facility> Facilities => Set<Facility>();
    public DbSet<Payer> Payers => Set<Payer>();
    public DbSet<PayerAddress> PayerAddresses => Set<PayerAddress>();
    public DbSet<PayerPhone> PayerPhones => Set<PayerPhone>();
    public DbSet<PayerEmail> PayerEmails => Set<PayerEmail>();
    public DbSet<Plan> Plans => Set<Plan>();
    public DbSet<GroupProviderPlanParticipation> GroupProviderPlanParticipations => Set<GroupProviderPlanParticipation>();
    public DbSet<EntityPlanParticipation> EntityPlanParticipations => Set<EntityPlanParticipation>();
    public DbSet<FacilityPlanParticipation> FacilityPlanParticipations => Set<FacilityPlanParticipation>();
    public DbSet<RenderingProviderPlanParticipation> RenderingProviderPlanParticipations => Set<RenderingProviderPlanParticipation>();
    public DbSet<FeeSchedule> FeeSchedules => Set<FeeSchedule>();
    public DbSet<FeeScheduleLine> FeeScheduleLines => Set<FeeScheduleLine>();
    public DbSet<ZipGeoMapping> ZipGeoMappings => Set<ZipGeoMapping>();
    public DbSet<FeeScheduleApplicabilityRule> FeeScheduleApplicabilityRules => Set<FeeScheduleApplicabilityRule>();
    public DbSet<IcdCode> IcdCodes => Set<IcdCode>();
    public DbSet<NdcCode> NdcCodes => Set<NdcCode>();
    public DbSet<CptHcpcsCode> CptHcpcsCodes => Set<CptHcpcsCode>();
    public DbSet<AddOnCode> AddOnCodes => Set<AddOnCode>();
    public DbSet<Modifier> Modifiers => Set<Modifier>();
    public DbSet<FinancialModifier> FinancialModifiers => Set<FinancialModifier>();
    public DbSet<BundlingReductionRule> BundlingReductionRules => Set<BundlingReductionRule>();
    public DbSet<ProcedureGroupingRule> ProcedureGroupingRules => Set<ProcedureGroupingRule>();
    public DbSet<ARAnalysisSession> ARAnalysisSessions => Set<ARAnalysisSession>();
    public DbSet<ArAnalysisClaimDetail> ArAnalysisClaimDetails => Set<ArAnalysisClaimDetail>();
    public DbSet<ArAnalysisClaimLineDetail> ArAnalysisClaimLineDetails => Set<ArAnalysisClaimLineDetail>();
    public DbSet<ARAnalysisStageSummary> ARAnalysisStageSummaries => Set<ARAnalysisStageSummary>();
    public DbSet<ARAnalysisSessionEvent> ARAnalysisSessionEvents => Set<ARAnalysisSessionEvent>();
    public DbSet<RecoveryServiceFeeTier> RecoveryServiceFeeTiers => Set<RecoveryServiceFeeTier>();
    public DbSet<ArSessionCustomFeeScheduleLine> ArSessionCustomFeeScheduleLines => Set<ArSessionCustomFeeScheduleLine>();
    public DbSet<ArMerSkipLog> ArMerSkipLogs => Set<ArMerSkipLog>();
    public DbSet<ArDiagnosticEntry> ArDiagnosticEntries => Set<ArDiagnosticEntry>();
    public DbSet<MfaAuditLog> MfaAuditLogs => Set<MfaAuditLog>();
    public DbSet<GeneralAuditLog> GeneralAuditLogs => Set<GeneralAuditLog>();
    public DbSet<UserColumnPreference> UserColumnPreferences => Set<UserColumnPreference>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // Registers the citext extension that the column type chosen in ConfigureConventions
        // relies on.
        modelBuilder.HasPostgresExtension("citext");
        modelBuilder.ApplyConfigurationsFromAssembly(typeof(ApplicationDbContext).Assembly);

        // Tenant filters: a signed-in user sees their own organization, its users (and always
        // themselves) and its roles besides the shared ones; queries that must reach further call
        // IgnoreQueryFilters().
        modelBuilder.Entity<Organization>().HasQueryFilter(o => TenantOrganizationId == null || o.Id == TenantOrganizationId);
        // A caller whose organization resolves to Guid.Empty still sees their own User row, but no
        // Organization row and no other organization's users.
        modelBuilder.Entity<User>().HasQueryFilter(u => TenantOrganizationId == null || u.OrganizationId == TenantOrganizationId || u.Id == CallerId);
        // Roles with no organization are shared and visible to every tenant.
        modelBuilder.Entity<Role>().HasQueryFilter(r => TenantOrganizationId == null || r.OrganizationId == null || r.OrganizationId == TenantOrganizationId);
        // Each of the following filters keeps rows whose OrganizationId equals the tenant
        // organization; a row with a null OrganizationId shows only while the filter is off.
        modelBuilder.Entity<Entity>().HasQueryFilter(e => TenantOrganizationId == null || e.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityProvider>().HasQueryFilter(p => TenantOrganizationId == null || p.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityProviderLink>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityLocation>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityLocationLink>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<Facility>().HasQueryFilter(f => TenantOrganizationId == null || f.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityFeeSchedule>().HasQueryFilter(f => TenantOrganizationId == null || f.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityFeeScheduleCustomLine>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<RecoveryServiceFeeTier>().HasQueryFilter(t => TenantOrganizationId == null || t.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<Payer>().HasQueryFilter(p => TenantOrganizationId == null || p.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<Plan>().HasQueryFilter(p => TenantOrganizationId == null || p.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<EntityPlanParticipation>().HasQueryFilter(p => TenantOrganizationId == null || p.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<FacilityPlanParticipation>().HasQueryFilter(p => TenantOrganizationId == null || p.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<OrganizationSetting>().HasQueryFilter(s => TenantOrganizationId == null || s.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<GeneralAuditLog>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<MfaAuditLog>().HasQueryFilter(l => TenantOrganizationId == null || l.OrganizationId == TenantOrganizationId);
        modelBuilder.Entity<ARAnalysisSession>().HasQueryFilter(s => TenantOrganizationId == null || s.OrganizationId == TenantOrganizationId);
    }

    /// <summary>
    /// Conventions set defaults, so a column type set explicitly in a configuration class takes
    /// precedence over citext.
    /// </summary>
    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // Text compares and searches without regard to letter case, as under SQL Server's default collation.
        configurationBuilder.Properties<string>().HaveColumnType("citext");
    }

    /// <summary>
    /// Stamps the audit columns of every added or changed row with the signed-in user and the
    /// clock before writing.
    /// </summary>
    public override Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        // One timestamp serves every stamp and audit row written by this save.
        var now = _timeProvider.GetUtcNow().UtcDateTime;
        // Audit rows are added before the stamping loop, so any of them that is a
        // BaseAuditableEntity is stamped along with the rest. Without a parseable user id, changes
        // are saved with no audit rows.
        if (Guid.TryParse(_user.Id, out var userId))
            AddGeneralAuditLogs(userId, now);

        // Only BaseAuditableEntity rows are stamped; deleted rows are left as they are, and
        // modified rows keep their creation stamps.
        foreach (var entry in ChangeTracker.Entries<BaseAuditableEntity>())
        {
            if (entry.State == EntityState.Added)
            {
                entry.Entity.CreatedAt = now;
                entry.Entity.CreatedBy = _user.Id;
            }
            else if (entry.State == EntityState.Modified)
            {
                entry.Entity.UpdatedAt = now;
                entry.Entity.UpdatedBy = _user.Id;
            }
        }

        // Entity changes and the new audit rows go to the database in this single save.
        return base.SaveChangesAsync(cancellationToken);
    }

    /// <summary>
    /// Adds to the acting organization's general audit log one row for each row the signed-in
    /// user adds, changes or deletes; sign-in bookkeeping and the logs themselves are not logged.
    /// </summary>
    private void AddGeneralAuditLogs(Guid userId, DateTime now)
    {
        // ToList materializes the logs before AddRange, which would otherwise add to the tracked
        // set while it is being enumerated. Sign-in bookkeeping and the log types themselves are
        // excluded.
        var logs = ChangeTracker.Entries<BaseAuditableEntity>()
            .Where(e => e.State is EntityState.Added or EntityState.Modified or EntityState.Deleted
                && e.Entity is not (GeneralAuditLog or MfaAuditLog or Token or UserSession))
            .Select(e =>
            {
                // The filter above leaves only Deleted for the default branch.
                var action = e.State switch
                {
                    EntityState.Added => "Created",
                    EntityState.Modified => "Updated",
                    _ => "Deleted"
                };
                // The CLR type name, such as Payer, so a summary reads like "Updated Payer"
                // followed by the row's id.
                var entityName = e.Metadata.ClrType.Name;
                return new GeneralAuditLog
                {
                    Id = Guid.NewGuid(),
                    OrganizationId = _tenantContext.CurrentOrganizationId,
                    EntityName = entityName,
                    EntityId = e.Entity.Id.ToString(),
                    Action = action,
                    Summary = $"{action} {entityName} {e.Entity.Id}",
                    PerformedByUserId = userId,
                    PerformedAt = now
                };
            })
            .ToList();
        // AddRange marks the logs as Added, so the base save inserts them with the changes they
        // describe.
        GeneralAuditLogs.AddRange(logs);
    }
}
