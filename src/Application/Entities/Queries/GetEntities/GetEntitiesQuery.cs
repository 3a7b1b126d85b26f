/*
 * Defines a MediatR request for one page of entities and the flat row type each page holds. The
 * request carries optional filters for status, search text, sort, advanced fields, creation date
 * range and related ids. Because the query implements IRequest<PaginatedList<EntityListItemDto>>,
 * sending it through MediatR yields a PaginatedList of EntityListItemDto rows.
 */
using Ardalis.Result;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Constants;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Queries.GetEntities;

/// <summary>
/// Every filter, search and sort parameter is nullable and defaults to null, so callers set only
/// the ones they use. Paging defaults to page 1 with 10 items.
/// </summary>
public record GetEntitiesQuery(
    EntityStatus? Status = default,

    // --- STANDARDIZED SEARCH & SORT ---
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,

    // --- ADVANCED FILTERS ---
    string? FilterLegalName = null,
    string? FilterDba = null,
    string? FilterTaxId = null,
    string? FilterGroupNpi = null,
    EntityType? FilterType = default,
    string? FilterCreatedBy = null,
    DateTime? FilterCreatedFrom = default,
    DateTime? FilterCreatedTo = default,

    // --- RELATIONSHIP FILTERS ---
    Guid? OrganizationId = default,
    Guid? EntityProviderId = default,
    Guid? EntityLocationId = default,

    // --- PAGINATION ---
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<EntityListItemDto>>;

/// <summary>
/// Organization and primary contact data are flattened into plain fields rather than nested
/// objects. The four contact strings are declared non-nullable.
/// </summary>
public record EntityListItemDto(
    Guid Id,
    string LegalName,
    string? Dba,
    string GroupNpi,
    string TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    EntityStatus Status,

    // --- Organization ---
    Guid OrganizationId,
    string OrganizationName,

    // --- Primary Contact (Flattened) ---
    string ContactName,
    string ContactRole,
    string ContactEmail,
    string ContactPhone) : AuditableListItemDto;
