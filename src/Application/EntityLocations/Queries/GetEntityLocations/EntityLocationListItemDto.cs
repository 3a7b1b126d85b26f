/*
 * Holds one list row describing a location: its identity, linked entities, name, type, address,
 * PosCode and active flag, on top of the AuditableListItemDto base. The constructor fills the
 * init-only properties in a fixed order, and Deconstruct returns them in that same order.
 */
using System;
using System.Collections.Generic;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

public record EntityLocationListItemDto : AuditableListItemDto
{
    /// <summary>
    /// Parameters share the property names, so the `this.` qualifier is what makes each assignment
    /// target the property; without it, each parameter would be assigned to itself.
    /// </summary>
    public EntityLocationListItemDto(
        Guid Id,
        IReadOnlyList<EntityLinkDto> Entities,
        string? LocationName,
        LocationType LocationType,
        string? PhysicalAddress,
        string? PosCode,
        bool IsActive)
    {
        this.Id = Id;
        this.Entities = Entities;
        this.LocationName = LocationName;
        this.LocationType = LocationType;
        this.PhysicalAddress = PhysicalAddress;
        this.PosCode = PosCode;
        this.IsActive = IsActive;
    }

    public Guid Id { get; init; }
    /// <summary>
    /// Stored exactly as passed, with no null check.
    /// </summary>
    public IReadOnlyList<EntityLinkDto> Entities { get; init; }
    public string? LocationName { get; init; }
    public LocationType LocationType { get; init; }
    public string? PhysicalAddress { get; init; }
    public string? PosCode { get; init; }
    public bool IsActive { get; init; }

    /// <summary>
    /// Keep this order identical to the constructor's; otherwise `var (id, entities, ...) = dto`
    /// would silently swap values of matching types.
    /// </summary>
    public void Deconstruct(
        out Guid Id,
        out IReadOnlyList<EntityLinkDto> Entities,
        out string? LocationName,
        out LocationType LocationType,
        out string? PhysicalAddress,
        out string? PosCode,
        out bool IsActive)
    {
        Id = this.Id;
        Entities = this.Entities;
        LocationName = this.LocationName;
        LocationType = this.LocationType;
        PhysicalAddress = this.PhysicalAddress;
        PosCode = this.PosCode;
        IsActive = this.IsActive;
    }
}
