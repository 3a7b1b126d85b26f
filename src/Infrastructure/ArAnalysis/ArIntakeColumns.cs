/*
 * Defines the intake template shared by the validator, the reader and the template download. Each
 * entry in All pairs a header with a required flag and a value kind. The validator uses the flag
 * to report missing columns and the kind to choose a cell check. The reader relies on the position
 * of each entry to fill ArIntakeRowDto, which is why the order is part of the contract. Normalize
 * is the single rule both sides use to match headers.
 */
namespace MeldaLix.Infrastructure.ArAnalysis;

/// <summary>
/// The columns of an AR intake workbook, one for each member of ArIntakeRowDto, in template order.
/// Headers match ignoring case, spaces and punctuation, so "Client Claim ID" and "ClientClaimId"
/// are the same column. The members without a default in ArIntakeRowDto are required.
/// </summary>
public static class ArIntakeColumns
{
    /// <summary>
    /// The validator checks Date, Amount and Number cells. Text cells are never type-checked.
    /// </summary>
    public enum ValueKind { Text, Date, Amount, Number }

    /// <summary>
    /// These names are constants because other code tests for them: ValueRequired, the validator's
    /// Client Entity Name capture and the claim-id filtering.
    /// </summary>
    public const string ClientClaimId = "Client Claim ID";
    public const string ClientEntityName = "Client Entity Name";
    public const string DateOfService = "Date of Service";
    public const string CptHcpcs = "CPT/HCPCS";
    public const string BilledAmount = "Billed Amount";

    /// <summary>
    /// Required means the header must be present; its cells may still be blank unless the column is
    /// in ValueRequired. The reader indexes values by position (Zip Code is index 20), so inserting
    /// or reordering entries shifts every field of ArIntakeRowDto.
    /// </summary>
    public static readonly IReadOnlyList<(string Header, bool Required, ValueKind Kind)> All =
    [
        (ClientClaimId, true, ValueKind.Text),
        (ClientEntityName, true, ValueKind.Text),
        ("Billing Provider Name", true, ValueKind.Text),
        ("Rendering Provider Name", true, ValueKind.Text),
        ("Patient Name", true, ValueKind.Text),
        ("Patient DOB", true, ValueKind.Date),
        (DateOfService, true, ValueKind.Date),
        ("Primary Payer Name", true, ValueKind.Text),
        ("Primary Plan Name", true, ValueKind.Text),
        ("Secondary Payer Name", true, ValueKind.Text),
        ("Secondary Plan Name", true, ValueKind.Text),
        ("Payer Name", true, ValueKind.Text),
        ("Plan Name", true, ValueKind.Text),
        ("Plan ID", true, ValueKind.Text),
        (BilledAmount, true, ValueKind.Amount),
        ("Insurance Payment", true, ValueKind.Amount),
        ("Location Name", true, ValueKind.Text),
        ("POS", true, ValueKind.Text),
        ("State", true, ValueKind.Text),
        ("City", true, ValueKind.Text),
        ("Zip Code", true, ValueKind.Text),
        (CptHcpcs, true, ValueKind.Text),
        ("Modifiers", true, ValueKind.Text),
        ("Units", true, ValueKind.Number),
        ("Allowed Amount", false, ValueKind.Amount),
        ("Insurance Payment Date", false, ValueKind.Date),
        ("Adjustment Amount", false, ValueKind.Amount),
        ("Insurance Write Off", false, ValueKind.Amount),
        ("Insurance Balance Amount", false, ValueKind.Amount),
        ("Patient Responsibility", false, ValueKind.Amount),
        ("Paid To Member", false, ValueKind.Amount),
        ("Patient Payment", false, ValueKind.Amount),
        ("Patient Payment Date", false, ValueKind.Date),
        ("Patient Write Off", false, ValueKind.Amount),
        ("Patient Balance Amount", false, ValueKind.Amount)
    ];

    /// <summary>Columns every row must fill.</summary>
    public static readonly IReadOnlySet<string> ValueRequired = new HashSet<string> { ClientClaimId, DateOfService, CptHcpcs, BilledAmount };

    /// <summary>
    /// Keeps only letters and digits, lower-cased: "CPT/HCPCS" becomes "cpthcpcs". A header of only
    /// punctuation or spaces normalizes to empty and is ignored.
    /// </summary>
    public static string Normalize(string header)
        => new string(header.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
}
