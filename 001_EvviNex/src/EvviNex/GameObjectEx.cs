/*
 * Adds extension helpers for GameObjects and collections of objects. They list direct children,
 * add a component only when one is missing, and toggle active state with null checks. They also
 * activate or enable whole collections, and wrap Instantiate so that the calling object's name and
 * the original are written to the Unity console before cloning.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvviNex
{
    public static class GameObjectEx
    {
        /// <summary>
        /// Returns only first-level children in transform order, with no grandchildren; a childless
        /// object yields an empty array.
        /// </summary>
        public static GameObject[] GetAllDirectChildren(this GameObject gameObject)
        {
            int childCount = gameObject.transform.childCount;
            GameObject[] children = new GameObject[childCount];
            for (int i = 0; i < childCount; i++)
            {
                children[i] = gameObject.transform.GetChild(i).gameObject;
            }
            return children;
        }

        public static T AddComponentIfNoneExists<T>(this GameObject gameObject) where T : Component
        {
            // GetComponent also finds components derived from T, so an existing subclass instance
            // is returned instead of adding a new T. The null test uses Unity's overloaded
            // equality, which also treats destroyed components as null.
            var component = gameObject.GetComponent<T>();
            if (component == null)
            {
                component = gameObject.AddComponent<T>();
            }
            return component;
        }

        /// <summary>
        /// SetActive is called only when activeSelf differs from the wanted state. activeSelf is
        /// the object's own flag, so a child under an inactive parent can still count as active
        /// here.
        /// </summary>
        public static void SetActiveIfInactive(this GameObject gameObject, bool isActive)
        {
            if (gameObject != null && gameObject.activeSelf != isActive)
                gameObject.SetActive(isActive);
        }

        public static void SetInactiveIfActive(this GameObject gameObject, bool isActive)
        {
            if (gameObject != null && gameObject.activeSelf != isActive)
                gameObject.SetActive(isActive);
        }

        public static void SetActiveIfNotNull(this GameObject gameObject, bool isActive)
        {
            // Unlike SetActiveIfInactive, this calls SetActive whenever the object exists, even if
            // it is already in that state.
            if (gameObject != null)
                gameObject.SetActive(isActive);
            SetActive((IEnumerable<GameObject>)null, true);
            SetActive((IEnumerable<GameObject>)null, true);
        }

        /// <summary>
        /// Null entries are skipped one by one, so a partly destroyed list does not stop the rest
        /// from being toggled.
        /// </summary>
        public static void SetActive(this IEnumerable<GameObject> gameObjectCollection, bool isActive)
        {
            if (gameObjectCollection.IsGreaterThanZero())
                gameObjectCollection.ForEach(go => {
                    if (go != null)
                        go.SetActive(isActive);
                });
        }

        public static void SetActive(this IEnumerable<Component> componentCollection, bool isActive)
        {
            if (componentCollection.IsGreaterThanZero() && componentCollection != null)
                componentCollection.ForEach(component => {
                    // Each non-null component switches its whole GameObject, which also affects
                    // every other component on that object.
                    if (component != null && component.gameObject != null)
                        component?.gameObject.SetActive(isActive);
                });
        }

        /// <summary>
        /// Each non-null Behaviour is passed to a single-component SetEnabled extension.
        /// </summary>
        public static void SetEnabled(this IEnumerable<Behaviour> componentCollection, bool isEnabled)
        {
            if (componentCollection.IsGreaterThanZero() && componentCollection != null)
                componentCollection.ForEach(component => {
                    if (component != null && component != null)
                        component.SetEnabled(isEnabled);
                });
        }

        /// <summary>
        /// Logs unconditionally through Debug.Log, unlike the Conditional EditorEx helpers, and
        /// then forwards the same arguments to Object.Instantiate. gameObject must be non-null
        /// because its name is read first.
        /// </summary>
        public static T InstantiateWithDebugInfo<T>(this GameObject gameObject, T original, Vector3 position, Quaternion rotation) where T : Object
        {
            Debug.Log(gameObject.name + " Is Instantiating: " + original);
            return Object.Instantiate(original, position, rotation);
        }

        /// <summary>
        /// With worldPositionStays set to true, the clone keeps its world pose when it is parented;
        /// with false, its local values are applied relative to parent.
        /// </summary>
        public static T InstantiateWithDebugInfo<T>(this GameObject gameObject, T original, Transform parent, bool worldPositionStays) where T : Object
        {
            Debug.Log(gameObject.name + " Is Instantiating: " + original);
            return Object.Instantiate(original, parent, worldPositionStays);
        }

        public static T InstantiateWithDebugInfo<T>(this GameObject gameObject, T original, Transform parent) where T : Object
        {
            Debug.Log(gameObject.name + " Is Instantiating: " + original);
            return Object.Instantiate(original, parent);
        }

        public static T InstantiateWithDebugInfo<T>(this GameObject gameObject, T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            Debug.Log(gameObject.name + " Is Instantiating: " + original);
            return Object.Instantiate(original, position, rotation, parent);
        }

        public static T InstantiateWithDebugInfo<T>(this GameObject gameObject, T original) where T : Object
        {
            Debug.Log(gameObject.name + " Is Instantiating: " + original);
            return Object.Instantiate(original);
        }
    }
}
