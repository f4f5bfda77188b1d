using UnityEngine;

/// <summary>The build index's "delete this level?" prompt; its buttons are wired in the scene and the index hides it on open.</summary>
public class ConfirmDeleteModal : MonoBehaviour
{
}
