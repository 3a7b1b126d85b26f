/*
 * MediatR request carrying new values for the entity with the given Id, answered with an Ardalis
 * Result.
 */
namespace MeldaLix.Application.Entities.Commands.UpdateEntity;

/// <summary>
/// Callers that omit the trailing arguments get Status set to Active and the contact fields set to
/// null.
/// </summary>
public record UpdateEntityCommand(
    Guid Id,
    string LegalName,
    string Dba,
    string GroupNpi,
    string TaxId,
    MeldaLix.Domain.Enums.EntityType Type,
    List<MeldaLix.Domain.Enums.Specialty> Specialties,
    string StateLicensedFacilityType,
    string OtherTypeDescription,
    Guid OrganizationId,
    MeldaLix.Domain.Enums.EntityStatus Status = MeldaLix.Domain.Enums.EntityStatus.Active,
    string? ContactName = null,
    string? ContactRole = null,
    string? ContactEmail = null,
    string? ContactPhone = null) : MediatR.IRequest<Ardalis.Result.Result>;
