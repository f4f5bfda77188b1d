/*
 * Inventory reply for a gizmo DELETE, carrying no fields.
 */
using Newtonsoft.Json;

[ResponseDELETE]
[ResponseInventory]
public class GizmoDeleteResponse
{
}
