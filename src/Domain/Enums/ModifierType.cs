/*
 * Whether a modifier affects pricing or is informational only, from 1.
 */
namespace MeldaLix.Domain.Enums;

public enum ModifierType
{
    Pricing = 1,
    Informational = 2
}
