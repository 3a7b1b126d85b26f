/*
 * Defines the data shapes for reading one payer: a MediatR request carrying the payer's Id,
 * answered with an Ardalis Result that wraps a PayerDetailDto. The DTO also carries the audit
 * fields of AuditableDetailDto, its contact lists, its plan Ids and a summary of each linked plan.
 */
using Ardalis.Result;
using AutoMapper;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayerDetail;

// ------------------- DTO -------------------
public record PayerDetailDto(
    Guid Id,
    Guid? OrganizationId,
    string? PayerName,
    string? Aliases,
    PayerEntityType EntityType,
    PlanCategory? InsuranceSubCategory,
    PayerStatus Status,
    IReadOnlyList<PayerAddressDto> Addresses,
    IReadOnlyList<PayerPhoneDto> PhoneNumbers,
    IReadOnlyList<PayerEmailDto> Emails,
    IReadOnlyList<Guid> PlanIds,
    IReadOnlyList<PayerLinkedPlanDto> LinkedPlans) : AuditableDetailDto;

/// <summary>
/// Summarises one plan linked to the payer. PlanCategory is required here, while the payer's
/// InsuranceSubCategory may be null.
/// </summary>
public record PayerLinkedPlanDto(
    Guid Id,
    string? PlanName,
    string? LinkedPayerName,
    PlanCategory PlanCategory,
    string? PlanIdPrefix,
    PlanType PlanType);

// ------------------- Query -------------------
public record GetPayerDetailQuery(Guid Id) : IRequest<Result<PayerDetailDto>>;
