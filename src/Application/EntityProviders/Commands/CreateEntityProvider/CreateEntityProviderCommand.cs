/*
 * MediatR request to create a provider for the given entities; its handler answers with a Result
 * wrapping a Guid.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;
using System;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

/// <summary>
/// IsActive defaults to true when callers omit it.
/// </summary>
public record CreateEntityProviderCommand(
    Guid[] EntityIds,
    string ProviderName,
    string Npi,
    string Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool IsActive = true
) : IRequest<Result<Guid>>;
