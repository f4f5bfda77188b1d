/*
 * Marker seat type, detected by type checks in GizmoSeat.
 */
namespace u
{
    public class SteeringWheel : GizmoSeat
    {
    }
}
