/*
 * Randomizes an object's position, rotation and uniform scale between configured bounds, on Awake,
 * on OnEnable, or both. With both flags set, it rolls twice on first activation. Each of the three
 * settings applies only when its own use flag is set.
 */
using System;
using UnityEngine;

public class RandomTransformDynamics : MonoBehaviour
{
    [SerializeField]
    private bool _onAwake;

    [SerializeField]
    private bool _onEnable;

    [SerializeField]
    private Vector3FromTo _position;
    [SerializeField]
    private Vector3FromTo _rotation;
    [SerializeField]
    private FloatFromTo _scale;

    private void Awake()
    {
        if ( _onAwake )
        {
            Randomize();
        }
    }

    private void OnEnable()
    {
        if ( _onEnable )
        {
            Randomize();
        }
    }

    private void Randomize()
    {
        if ( _position.use )
        {
            // This is an exact type check. A RectTransform gets a random anchored position, and
            // any other transform gets a random world position.
            if ( transform.GetType() == typeof(RectTransform) )
            {
                ((RectTransform)transform).anchoredPosition3D = GetVector3(_position);
            }
            else
            {
                transform.position = GetVector3( _position );
            }
        }

        if ( _rotation.use )
        {
            // Sets the world rotation in degrees.
            transform.eulerAngles = GetVector3( _rotation );
        }

        if ( _scale.use )
        {
            transform.localScale = GetFloat( _scale );
        }
    }

    private Vector3 GetVector3( Vector3FromTo vector3FromTo )
    {
        Vector3 value = Vector3.zero;
        // Each axis rolls independently within its own from–to pair.
        value.x = UnityEngine.Random.Range( vector3FromTo.from.x, vector3FromTo.to.x );
        value.y = UnityEngine.Random.Range( vector3FromTo.from.y, vector3FromTo.to.y );
        value.z = UnityEngine.Random.Range(  vector3FromTo.from.z, vector3FromTo.to.z);
        return value;
    }

    private Vector3 GetFloat( FloatFromTo floatFromTo)
    {
        // One roll is applied to all three axes, so the scale stays uniform. For example, a range
        // of 0.5 to 2 might give (1.3, 1.3, 1.3).
        return Vector3.one * UnityEngine.Random.Range( floatFromTo.from, floatFromTo.to );
    }

    private class FromTo
    {
        [SerializeField]
        internal bool use;
    }

    [Serializable]
    private class Vector3FromTo : FromTo
    {
        [SerializeField]
        internal Vector3 from;
        [SerializeField]
        internal Vector3 to;
    }

    [Serializable]
    private class FloatFromTo : FromTo
    {
        [SerializeField]
        internal float from;
        [SerializeField]
        internal float to;
    }


}
