/*
 * Carries a payer's edited name, aliases, type, category, status and organization as a MediatR
 * request, whose handler answers with an Ardalis Result that carries no value.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Payers.Commands.UpdatePayer;

/// <summary>
/// The trailing list parameters default to null, so callers can leave them out.
/// </summary>
public record UpdatePayerCommand(
    Guid Id,
    string PayerName,
    string? Aliases,
    PayerEntityType EntityType,
    PlanCategory? InsuranceSubCategory,
    PayerStatus Status,
    Guid OrganizationId,
    // Payer-Level Plan Associations
    List<Guid>? PlanIdsToAdd = null,
    List<Guid>? PlanIdsToRemove = null,
    // Contact Information
    List<PayerAddressItem>? Addresses = null,
    List<PayerPhoneItem>? PhoneNumbers = null,
    List<PayerEmailItem>? Emails = null
) : IRequest<Result>;
