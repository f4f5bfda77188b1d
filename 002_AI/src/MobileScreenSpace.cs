/*
 * Adds no members and serves as the singleton screen-space UI root, which TokensView searches
 * through its instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MobileScreenSpace : SingleMonoBehaviour<MobileScreenSpace>
{
}
