/*
 * Per-row player ID, admin flag and name label that ChatAllPlayersList fills.
 */
using TMPro;
using UnityEngine;

public class ChatAllPlayersListItem : MonoBehaviour
{
	public int uGID;

	public bool IsAdmin;

	public TMP_Text Text;
}
