/*
 * Declares the MediatR request for creating a payer within an organization; handling it yields an
 * Ardalis Result carrying a Guid.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using Ardalis.Result;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Commands.CreatePayer;

/// <summary>
/// When a caller omits them, Status defaults to Active and the plan, address, phone and email lists
/// default to null.
/// </summary>
public record CreatePayerCommand(
    string PayerName,
    string Aliases,
    PayerEntityType EntityType,
    PlanCategory? InsuranceSubCategory,
    Guid OrganizationId,
    PayerStatus Status = PayerStatus.Active,
    List<Guid>? PlanIds = null,
    List<PayerAddressItem>? Addresses = null,
    List<PayerPhoneItem>? PhoneNumbers = null,
    List<PayerEmailItem>? Emails = null
) : IRequest<Result<Guid>>;
