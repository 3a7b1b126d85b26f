/*
 * Immutable positional record shaping add-on code data for query results; either date bound may be
 * null.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using AutoMapper;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

/// <summary>
/// Returned by GetAddOnCodeByIdQuery, and extends the AuditableListItemDto base record.
/// </summary>
public record AddOnCodeDto
(
    Guid Id,
    string Code,
    string ShortDescription,
    string LongDescription,
    CptHcpcsCodeType CodeType,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsActive
) : AuditableListItemDto;
