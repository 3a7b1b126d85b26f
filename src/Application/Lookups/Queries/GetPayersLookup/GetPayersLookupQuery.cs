/*
 * MediatR request returning PayerLookupDto records, whose InsuranceSubCategory may be null.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetPayersLookup;

public record PayerLookupDto(
    Guid Id,
    string PayerName,
    PayerEntityType EntityType,
    PlanCategory? InsuranceSubCategory
);

/// <summary>
/// OrganizationId defaults to null, so a request built with no arguments carries no organization.
/// </summary>
public record GetPayersLookupQuery(
    Guid? OrganizationId = null
) : IRequest<List<PayerLookupDto>>;
