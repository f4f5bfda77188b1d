/*
 * Declares an empty SingleMonoBehaviour singleton with no members of its own.
 */
using Photon.Pun;
using Firebase;
using TMPro;
using UnityEngine;
using Photon.Realtime;
using EvviNex.TRoutines;

public class ProgressionLoader : SingleMonoBehaviour<ProgressionLoader>
{
}
