/*
 * Lets a UI event turn off flight on the local player, when one exists.
 */
using UnityEngine;

public class SetFlightMode : MonoBehaviour
{
    public void ForceOffFlight()
    {
        if (PlayerCharacter.localInstance)
        {
            PlayerCharacter.localInstance.ForceOffFlight();

        }
    }
}
