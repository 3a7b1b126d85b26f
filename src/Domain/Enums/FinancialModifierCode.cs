using Ardalis.SmartEnum;

namespace MeldaLix.Domain.Enums;

/// <summary>
/// The claim modifiers that reduce or raise payment, with the share of the allowed amount each
/// one leaves; the FinancialModifiers table is seeded from these.
/// </summary>
public sealed class FinancialModifierCode : SmartEnum<FinancialModifierCode>
{
    public static readonly FinancialModifierCode Bilateral = new("50", 1, 1.50m, "Bilateral procedure");
    public static readonly FinancialModifierCode MultipleProcedures = new("51", 2, 0.50m, "Multiple procedures");
    public static readonly FinancialModifierCode CoSurgeons = new("62", 3, 0.625m, "Two surgeons");
    public static readonly FinancialModifierCode AssistantSurgeon = new("80", 4, 0.16m, "Assistant surgeon");
    public static readonly FinancialModifierCode NonPhysicianAssistant = new("AS", 5, 0.136m, "Non-physician assistant at surgery");

    private FinancialModifierCode(string name, int value, decimal factor, string description)
        : base(name, value)
    {
        Factor = factor;
        Description = description;
    }

    public decimal Factor { get; }

    public string Description { get; }
}
