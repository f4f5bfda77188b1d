/*
 * Coroutine helpers and null-guarded activation helpers for Unity components. The two wait methods
 * return enumerators that do nothing until a coroutine runs them, for example through
 * StartCoroutine or by being yielded from another coroutine. The remaining methods toggle a
 * GameObject's active flag or a Behaviour's enabled flag. They skip receivers that compare equal
 * to null, which in Unity includes destroyed objects.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvviNex
{
    public static class MonoBehaviourEx
    {
        public static IEnumerator WaitForEndOfNextFrame(this MonoBehaviour monoBehaviour)
        {
            // Waits one frame, then waits until that frame has finished rendering.
            yield return null;
            yield return new WaitForEndOfFrame();
        }

        public static IEnumerator WaitForNumberOfFrames(this MonoBehaviour monoBehaviour, int numberOfFrames)
        {
            int counter = 0;
            // With a count of 3 the loop yields three single-frame waits; a count of zero or less
            // skips straight to the end of the current frame.
            while (counter < numberOfFrames)
            {
                yield return null;
                counter++;
            }
            yield return new WaitForEndOfFrame();
        }

        public static void SetActiveIfInactive(this MonoBehaviour monoBehaviour, bool isActive)
        {
            // SetActive is called only when the active flag would actually change.
            if (monoBehaviour != null && monoBehaviour.gameObject != null && monoBehaviour.gameObject.activeSelf != isActive)
                monoBehaviour.gameObject.SetActive(isActive);
        }

        public static void SetActive(this Component component, bool isActive)
        {
            if (component != null && component.gameObject != null)
                component.gameObject.SetActive(isActive);
        }

        public static void SetActive(this MonoBehaviour monoBehaviour, bool isActive)
        {
            if (monoBehaviour != null && monoBehaviour.gameObject != null)
                monoBehaviour.gameObject.SetActive(isActive);
        }

        public static void SetEnabled(this Behaviour behaviour, bool isEnabled)
        {
            if (behaviour != null && behaviour.gameObject != null)
                behaviour.enabled = isEnabled;
        }

        public static void SetEnabledRecursively<T>(this Behaviour behaviour, bool isEnabled) where T : Behaviour
        {
            if (behaviour != null && behaviour.gameObject != null)
            {
                var component = behaviour.GetComponent<T>();
                // If the receiver's own GameObject has no T, its children are left unchanged.
                if (component != null)
                {
                    component.enabled = isEnabled;
                    behaviour.GetComponentsInChildrenWithInactive<T>().ForEach((child) => child.enabled = isEnabled);
                }
            }
        }
    }
}
