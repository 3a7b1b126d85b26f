/*
 * Read model for one modifier: its Id plus the same fields the create and update requests carry,
 * with the members of AuditableListItemDto added through inheritance.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Queries.GetModifiers;

public record ModifierDto(Guid Id, string ModifierCode, string Description, ModifierType ModifierType, bool IsActive) : AuditableListItemDto;
