/*
 * Shows exactly one object from a list, such as one tab of a group, after hiding all the others.
 */
using UnityEngine;

public class ToggleGroupObjects : MonoBehaviour
{
    [SerializeField] private GameObject[] toggleObjects;

    public void TogglObject( int index )
    {
        HideAll();

        if( toggleObjects.Length < 1 )
        {
            Debug.LogError( "ToggleGroupObjects::toggleObjects array is empty!" );
            return;
        }

        // An index that is out of range shows the first object; with three objects and index 5,
        // only object 0 ends up active.
        if( index < 0 || index >= toggleObjects.Length )
        {
            Debug.LogError( "ToggleGroupObjects::toggleObjects >> index is out of bounds!" );
            toggleObjects[0].SetActive( true );
            return;
        }

        toggleObjects[index].SetActive( true );
    }

    public void HideAll()
    {
        for( int i = 0; i < toggleObjects.Length; i++ ) toggleObjects[i].SetActive( false );
    }
}
