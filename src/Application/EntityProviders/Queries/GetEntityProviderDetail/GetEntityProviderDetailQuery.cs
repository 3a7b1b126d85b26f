/*
 * Asks MediatR for the detail of one entity provider, chosen by Id.
 */
using System;
using Ardalis.GuardClauses;
using Ardalis.Result;
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

/// <summary>
/// The reply is Result&lt;EntityProviderDetailDto&gt;, so a failure status can come back in place
/// of the DTO.
/// </summary>
public record GetEntityProviderDetailQuery(Guid Id) : IRequest<Result<EntityProviderDetailDto>>;
