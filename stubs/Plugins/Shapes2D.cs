// Stand-in for the Shapes2D plug-in: the Shape component the game looks up among a slot's children (no drawing here).
using UnityEngine;

namespace Shapes2D
{
    public class Shape : MonoBehaviour { }
}
