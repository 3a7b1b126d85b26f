using Ardalis.Result;
using AutoMapper;
using AutoMapper.QueryableExtensions;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

/// <summary>
/// Query to retrieve detailed entity information for a specific entityId.
/// </summary>
/// <param name="Id">The id of the entity to retrieve.</param>
public record GetEntityDetailQuery(Guid Id) : IRequest<Result<EntityDetailDto>>;
