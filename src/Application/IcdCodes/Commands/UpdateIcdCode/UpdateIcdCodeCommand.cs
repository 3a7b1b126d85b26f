using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.IcdCodes.Commands.UpdateIcdCode;

// ── Command ───────────────────────────────────────────────────────────────────
public record UpdateIcdCodeCommand(
    Guid Id,
    string Code,
    string Description,
    string? Version,
    DateTime? EffectiveStartDate,
    DateTime? EffectiveEndDate,
    bool IsBillable,
    bool IsActive
) : IRequest;
