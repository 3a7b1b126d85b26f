using Ardalis.Result;
using AutoMapper;
using MediatR;
using Microsoft.EntityFrameworkCore;
using MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodeById;

// ── Query ─────────────────────────────────────────────────────────────────────
public record GetIcdCodeByIdQuery(Guid Id) : IRequest<IcdCodeDto>;
