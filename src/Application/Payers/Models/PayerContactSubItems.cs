/*
 * Positional records hold a payer's postal addresses, phone numbers and email addresses, each with
 * an optional label; the two Dto records repeat the address and phone fields and add a Guid Id.
 */
using System;

namespace MeldaLix.Application.Payers.Models
{
    public record PayerAddressItem(
        string AddressLine1,
        string? AddressLine2,
        string City,
        string State,
        string Zip,
        string? Label
    );

    public record PayerPhoneItem(
        string PhoneNumber,
        string? Label
    );

    public record PayerEmailItem(
        string EmailAddress,
        string? Label
    );

    /// <summary>
    /// Being a record, two instances compare equal only when the Id and every field match.
    /// </summary>
    public record PayerAddressDto(
        Guid Id,
        string AddressLine1,
        string? AddressLine2,
        string City,
        string State,
        string Zip,
        string? Label
    );

    public record PayerPhoneDto(
        Guid Id,
        string PhoneNumber,
        string? Label
    );
}
