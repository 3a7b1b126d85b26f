/*
 * Immutable record holding one payer email's id, address and label.
 */
using System;

namespace MeldaLix.Application.Payers.Models;

public record PayerEmailDto(Guid Id, string EmailAddress, string Label);
