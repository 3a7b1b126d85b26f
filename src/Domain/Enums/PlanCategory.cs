/*
 * Category of a plan, numbered 1 to 9, including NotApplicable and Exempt.
 */
namespace MeldaLix.Domain.Enums;

public enum PlanCategory
{
    Commercial = 1,
    Medicare = 2,
    Medicaid = 3,
    Tricare = 4,
    RailroadMedicare = 5,
    WorkersCompensation = 6,
    MotorVehicleAccident = 7,
    NotApplicable = 8,
    Exempt = 9
}
