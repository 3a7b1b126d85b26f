/*
 * Whether a procedure code is a CPT or an HCPCS code.
 */
namespace MeldaLix.Domain.Enums;

public enum CptHcpcsCodeType
{
    CPT = 1,
    HCPCS = 2
}
