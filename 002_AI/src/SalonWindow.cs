/*
 * Declares SalonWindow as a SingleMonoBehaviour singleton with no members of its own.
 */
using UnityEngine;

public class SalonWindow : SingleMonoBehaviour<SalonWindow> {
}
