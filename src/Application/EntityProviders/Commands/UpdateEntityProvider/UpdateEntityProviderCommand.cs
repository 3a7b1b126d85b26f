/*
 * Defines the MediatR request for changing an existing entity provider. Its reply is a Result with
 * no value.
 */
using System;
using Ardalis.GuardClauses;
using Ardalis.Result;
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;

/// <summary>
/// This is a positional record, so all eight values are set through the constructor and instances
/// compare by value.
/// </summary>
public record UpdateEntityProviderCommand(
    Guid Id,
    Guid[] EntityIds,
    string ProviderName,
    string? Npi,
    string? Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool IsActive) : IRequest<Result>;
