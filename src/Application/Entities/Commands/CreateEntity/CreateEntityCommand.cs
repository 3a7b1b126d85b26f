/*
 * Carries the values needed to create an entity under an organization, as a request whose handler
 * answers with a Result holding a Guid.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Commands.CreateEntity;

/// <summary>
/// Positional record: callers give the nine required values in this order, and may add the status
/// and contact fields after them.
/// </summary>
public record CreateEntityCommand(
    string LegalName,
    string Dba,
    string GroupNpi,
    string TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    Guid OrganizationId,
    EntityStatus Status = EntityStatus.Verified, // default Verified
    string? ContactName = null,
    string? ContactRole = null,
    string? ContactEmail = null,
    string? ContactPhone = null) : IRequest<Result<Guid>>;
