using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Payers.Queries.GetPayers;

/// <summary>
/// One row of the paged payer list, with its organization's name.
/// </summary>
public record PayerListItemDto(
    Guid Id,
    string PayerName,
    string? Aliases,
    PayerEntityType EntityType,
    PlanCategory? InsuranceSubCategory,
    PayerStatus Status,
    Guid OrganizationId,
    string? OrganizationName) : AuditableListItemDto;
