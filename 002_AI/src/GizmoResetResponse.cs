/*
 * Declares an empty serializable inventory reply type that carries no fields.
 */
using System;

[Serializable]
[ResponseInventory]
public class GizmoResetResponse {}
