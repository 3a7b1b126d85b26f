using Ardalis.Result;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

// ── DTO ──────────────────────────────────────────────────────────────────────
public record IcdCodeDto(
    Guid Id,
    string Code,
    string Description,
    string? Version,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsBillable,
    bool IsActive
);
