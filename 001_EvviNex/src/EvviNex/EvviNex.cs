using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace EvviNex
{
    public static class TransformEx
    {
        /// <summary>
        /// Resets this transform's position, rotation and scale to origin
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetTransform(this Transform transform)
        {
            // Position is set in world space but scale is local, so under a scaled parent the
            // result is not an identity world transform.
            transform.ResetPosition();
            transform.ResetRotation();
            transform.ResetScale();
        }
        
        /// <summary>
        /// Resets this transform's position to origin (0, 0, 0)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetPosition(this Transform transform)
        {
            // World position; under a moved parent the local position will be whatever cancels the
            // parent's offset.
            transform.position = Vector3.zero;
        }
        
        /// <summary>
        /// Resets this transform's rotation to origin (0, 0, 0)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetRotation(this Transform transform)
        {
            transform.rotation = Quaternion.identity;
        }
        
        /// <summary>
        /// Resets this transform's scale to origin (1, 1, 1)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetScale(this Transform transform)
        {
            // Only local scale can be set directly, so lossy scale still depends on the parents.
            transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Resets this transform to origin
        /// </summary>
        public static void ResetLocal(this Transform transform)
        {
            // Unlike ResetTransform, every step here is relative to the parent, so the object sits
            // exactly on its parent's pivot.
            transform.ResetLocalPosition();
            transform.ResetLocalRotation();
            transform.ResetLocalScale();
        }
        
        /// <summary>
        /// Resets this transform's local position to origin (0, 0, 0)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetLocalPosition(this Transform transform)
        {
            transform.localPosition = Vector3.zero;
        }
        
        /// <summary>
        /// Resets this transform's local rotation to origin (0, 0, 0)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetLocalRotation(this Transform transform)
        {
            transform.localRotation = Quaternion.identity;
        }
        
        /// <summary>
        /// Resets this transform's Local Scale to origin (1, 1, 1)
        /// </summary>
        /// <param name="transform">This transform</param>
        public static void ResetLocalScale(this Transform transform)
        {
            transform.localScale = Vector3.one;
        }
        
        /// <summary>
        /// Sets this transform's position, rotation and scale to that of the given transform
        /// </summary>
        /// <param name="transform">This transform</param>
        /// <param name="newTransform">The target transform</param>
        public static void SetTransform(this Transform transform, Transform newTransform)
        {
            // Position and rotation are copied in world space but scale is copied as local scale,
            // so the sizes only match when both parents have the same scale.
            transform.position = newTransform.position;
            transform.rotation = newTransform.rotation;
            transform.localScale = newTransform.localScale;
        }
        
        /// <summary>
        /// Set the transform's position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="position"></param>
        public static void SetPosition(this Transform transform, Vector3 position)
        {
            transform.position = position;
        }
        
        /// <summary>
        /// Set a transform's position and rotation
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        public static void SetPositionAndRotation(this Transform transform, Vector3 position, Vector3 rotation)
        {
            transform.position = position;
            // Euler angles are applied in world space in Unity's Z, X, Y order, so the same
            // rotation can read back as different angles.
            transform.eulerAngles = rotation;
        }
        
        /// <summary>
        /// Set a transform's rotation
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="rotation"></param>
        public static void SetRotation(this Transform transform, Quaternion rotation)
        {
            transform.rotation = rotation;
        }
        
        /// <summary>
        /// Set a transform's euler angles. Same as SetRotation, but uses Vector3 instead of Quaternion to set a transform's rotation.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="eulerAngles"></param>
        public static void SetEulerAngles(this Transform transform, Vector3 eulerAngles)
        {
            transform.eulerAngles = eulerAngles;
        }

        /// <summary>
        /// Set a transform's position, rotation and scale
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="localScale"></param>
        public static void SetTransform(this Transform transform, Vector3 position, Vector3 rotation, Vector3 localScale)
        {
            // Position is set before rotation; neither affects the other, so the order can be
            // swapped without changing the result.
            transform.position = position;
            transform.eulerAngles = rotation;
            transform.localScale = localScale;
        }

        /// <summary>
        /// Sets this transform's position and rotation to that of the given transform, without altering scale
        /// </summary>
        /// <param name="transform">This transform</param>
        /// <param name="newTransform">The target transform</param>
        public static void SetTransformWithoutScale(this Transform transform, Transform newTransform)
        {
            transform.position = newTransform.position;
            transform.rotation = newTransform.rotation;
        }
        
        /// <summary>
        /// Sets this transform's local position, rotation and scale to that of the given transform
        /// </summary>
        /// <param name="transform">This transform</param>
        /// <param name="newTransform">The target transform</param>
        public static void SetLocal(this Transform transform, Transform newTransform)
        {
            transform.localPosition = newTransform.localPosition;
            transform.localRotation = newTransform.localRotation;
            transform.localScale = newTransform.localScale;
        }
        
        /// <summary>
        /// Sets the local position of a transform. Same as Transform.localPosition, but set globally.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="localPosition"></param>
        public static void SetLocalPosition(this Transform transform, Vector3 localPosition)
        {
            transform.localPosition = localPosition;
        }
        
        /// <summary>
        /// Sets the local rotation of a transform. Same as Transform.localRotation, but set globally. 
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="localRotation"></param>
        public static void SetLocalRotation(this Transform transform, Quaternion localRotation)
        {
            transform.localRotation = localRotation;
        }
        
        /// <summary>
        /// Sets the local euler angles. Same as SetLocalRotation, but uses a Vector3 instead of a Quaternion. 
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="localEulerAngles"></param>
        public static void SetLocalEulerAngles(this Transform transform, Vector3 localEulerAngles)
        {
            transform.localEulerAngles = localEulerAngles;
        }
        
        /// <summary>
        /// Sets the local euler angle x. Same as SetLocalRotation, but sets just the x of the angles.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        public static void SetLocalEulerAngleX(this Transform transform, float x)
        {
            // Reading localEulerAngles gives values Unity has normalised to 0 to 360, and it may
            // return an equivalent triple different from what was last written, so the other two
            // axes can change form.
            Vector3 angles = transform.localEulerAngles;
            angles.x = x;
            transform.localEulerAngles = angles;
        }
        
        /// <summary>
        /// Sets the local euler angle y. Same as SetLocalRotation, but sets just the y of the angles.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="y"></param>
        public static void SetLocalEulerAngleY(this Transform transform, float y)
        {
            Vector3 angles = transform.localEulerAngles;
            angles.y = y;
            transform.localEulerAngles = angles;
        }
        
        /// <summary>
        /// Sets the local euler angle z. Same as SetLocalRotation, but sets just the z of the angles.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="z"></param>
        public static void SetLocalEulerAngleZ(this Transform transform, float z)
        {
            Vector3 angles = transform.localEulerAngles;
            angles.z = z;
            transform.localEulerAngles = angles;
        }

        /// <summary>
        /// Sets the local scale of a transform. Same as Transform.localScale, but set globally. 
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="localScale"></param>
        public static void SetLocalScale(this Transform transform, Vector3 localScale)
        {
            transform.localScale = localScale;
        }
        
        /// <summary>
        /// Sets the local scale of a transform with a float value. Same as Transform.localScale, but also uses a float and not a Vector3.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="localScale"></param>
        public static void SetLocalScale(this Transform transform, float localScale)
        {
            // Uniform scale, for example 2 gives (2, 2, 2); 0 collapses the object and a negative
            // value mirrors it on all three axes.
            transform.localScale = Vector3.one * localScale;
        }
        
        /// <summary>
        /// Increments a transform's x position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementXPosition(this Transform transform, float incrementValue)
        {
            // Vector3 is a struct, so the copy must be changed and then assigned back; changing
            // transform.position.x directly does not compile.
            var pos = transform.position;
            pos.x += incrementValue;
            transform.position = pos;
        }

        /// <summary>
        /// Increments a transform's y position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementYPosition(this Transform transform, float incrementValue)
        {
            var pos = transform.position;
            pos.y += incrementValue;
            transform.position = pos;
        }

        /// <summary>
        /// Increments a transform's z position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementZPosition(this Transform transform, float incrementValue)
        {
            var pos = transform.position;
            pos.z += incrementValue;
            transform.position = pos;
        }

        /// <summary>
        /// Increments a transform's x rotation
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementXRotation(this Transform transform, float incrementValue)
        {
            // Read-modify-write on world Euler angles; near x = 90 Unity may return an equivalent
            // set with y and z swapped around, so repeated increments can jump.
            var rot = transform.eulerAngles;
            rot.x += incrementValue;
            transform.eulerAngles = rot;
        }

        /// <summary>
        /// Increments a transform's y rotation
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementYRotation(this Transform transform, float incrementValue)
        {
            var rot = transform.eulerAngles;
            rot.y += incrementValue;
            transform.eulerAngles = rot;
        }

        /// <summary>
        /// Increments a transform's z rotation
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="incrementValue"></param>
        public static void IncrementZRotation(this Transform transform, float incrementValue)
        {
            var rot = transform.eulerAngles;
            rot.z += incrementValue;
            transform.eulerAngles = rot;
        }

        /// <summary>
        /// Sets a transform's x position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        public static void SetXPosition(this Transform transform, float x)
        {
            var pos = transform.position;
            pos.x = x;
            transform.position = pos;
        }

        /// <summary>
        /// Sets a transform's y position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="y"></param>
        public static void SetYPosition(this Transform transform, float y)
        {
            var pos = transform.position;
            pos.y = y;
            transform.position = pos;
        }

        /// <summary>
        /// Sets a transform's z position
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="z"></param>
        public static void SetZPosition(this Transform transform, float z)
        {
            var pos = transform.position;
            pos.z = z;
            transform.position = pos;
        }

        /// <summary>
        /// Sets a transform's x and y position at the same time
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void SetXYPosition(this Transform transform, float x, float y)
        {
            var pos = transform.position;
            pos.x = x;
            pos.y = y;
            transform.position = pos;
        }
        
        /// <summary>
        /// Sets a transform's position based on a Vector3's x and y
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="pos"></param>
        public static void SetXYPosition(this Transform transform, Vector3 pos)
        {
            var posVector = transform.position;
            posVector.x = pos.x;
            posVector.y = pos.y;
            transform.position = posVector;
        }

        /// <summary>
        /// Sets a transform's x and z position at the same time
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        /// <param name="z"></param>
        public static void SetXZPosition(this Transform transform, float x, float z)
        {
            var pos = transform.position;
            pos.x = x;
            pos.z = z;
            transform.position = pos;
        }
        
        /// <summary>
        /// Sets a transform's position based on a Vector3's x and z
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="pos"></param>
        public static void SetXZPosition(this Transform transform, Vector3 pos)
        {
            var posVector = transform.position;
            posVector.x = pos.x;
            posVector.z = pos.z;
            transform.position = posVector;
        }

        /// <summary>
        /// Sets a transform's y and z position at the same time
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public static void SetYZPosition(this Transform transform, float y, float z)
        {
            var pos = transform.position;
            pos.y = y;
            pos.z = z;
            transform.position = pos;
        }

        /// <summary>
        /// Sets a transform's position based on a Vector3's y and z
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="pos"></param>
        public static void SetYZPosition(this Transform transform, Vector3 pos)
        {
            var posVector = transform.position;
            posVector.y = pos.y;
            posVector.z = pos.z;
            transform.position = posVector;
        }

        /// <summary>
        /// Sets a component's x position
        /// </summary>
        /// <param name="component"></param>
        /// <param name="x"></param>
        public static void SetXPosition(this Component component, float x)
        {
            var pos = component.transform.position;
            pos.x = x;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a component's y position
        /// </summary>
        /// <param name="component"></param>
        /// <param name="y"></param>
        public static void SetYPosition(this Component component, float y)
        {
            var pos = component.transform.position;
            pos.y = y;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a component's z position
        /// </summary>
        /// <param name="component"></param>
        /// <param name="z"></param>
        public static void SetZPosition(this Component component, float z)
        {
            var pos = component.transform.position;
            pos.z = z;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a component's x and y position at the same time
        /// </summary>
        /// <param name="component"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void SetXYPosition(this Component component, float x, float y)
        {
            var pos = component.transform.position;
            pos.x = x;
            pos.y = y;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a components' x and z position at the same time
        /// </summary>
        /// <param name="component"></param>
        /// <param name="x"></param>
        /// <param name="z"></param>
        public static void SetXZPosition(this Component component, float x, float z)
        {
            var pos = component.transform.position;
            pos.x = x;
            pos.z = z;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a component's y and z position at the same time
        /// </summary>
        /// <param name="component"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public static void SetYZPosition(this Component component, float y, float z)
        {
            var pos = component.transform.position;
            pos.y = y;
            pos.z = z;
            component.transform.position = pos;
        }

        /// <summary>
        /// Sets a transform's local x position.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        public static void SetLocalPositionX(this Transform transform, float x)
        {
            var localPos = transform.localPosition;
            localPos.x = x;
            transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets a transform's local y position.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="y"></param>
        public static void SetLocalPositionY(this Transform transform, float y)
        {
            var localPos = transform.localPosition;
            localPos.y = y;
            transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets a transform's local z position.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="z"></param>
        public static void SetLocalPositionZ(this Transform transform, float z)
        {
            var localPos = transform.localPosition;
            localPos.z = z;
            transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets a transform's local x and y position at the same time
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public static void SetLocalPositionXY(this Transform transform, float x, float y)
        {
            var localPos = transform.localPosition;
            localPos.x = x;
            localPos.y = y;
            transform.localPosition = localPos;
        }
        
        /// <summary>
        /// Sets a transform's local position based on a Vector3 x and y
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="pos"></param>
        public static void SetLocalPositionXY(this Transform transform, Vector3 pos)
        {
            var localPos = transform.localPosition;
            localPos.x = pos.x;
            localPos.y = pos.y;
            transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets the local x position of a component's transform.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="x"></param>
        public static void SetLocalPositionX(this Component component, float x)
        {
            // Reference the component's transform's local position
            var localPos = component.transform.localPosition;
            // Set the x
            localPos.x = x;
            // Save the new local position
            component.transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets the local y position of a component's transform.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="y"></param>
        public static void SetLocalPositionY(this Component component, float y)
        {
            // Reference the component's transform's local position
            var localPos = component.transform.localPosition;
            // Set the y
            localPos.y = y;
            // Save the new local position
            component.transform.localPosition = localPos;
        }

        /// <summary>
        /// Sets the local z position of a component's transform.
        /// </summary>
        /// <param name="component"></param>
        /// <param name="z"></param>
        public static void SetLocalPositionZ(this Component component, float z)
        {
            // Reference the component's transform's local position
            var localPos = component.transform.localPosition;
            // Set the z
            localPos.z = z;
            // Save the new local position
            component.transform.localPosition = localPos;
        }

        /// <summary>
        /// Finds a child deep down in a hierarchy by the given name.
        /// </summary>
        /// <param name="aParent"></param>
        /// <param name="aName"></param>
        /// <returns></returns>
        public static Transform FindDeepChild(this Transform aParent, string aName)
        {
            // Transform.Find checks direct children first (and accepts a slash path), so a name
            // that matches directly wins before any deeper search.
            var result = aParent.Find(aName);

            if (result != null) return result;

            // Depth-first search: the first matching branch in child order is returned, not the
            // shallowest match across the whole tree.
            foreach (Transform child in aParent)
            {
                result = child.FindDeepChild(aName);
                
                if (result != null) return result;
            }

            // Returns null when nothing matches, and also when the parent has no children.
            return null;
        }

        /// <summary>
        /// Makes a transform point in the direction of a referenced "look at" transform direction
        /// </summary>
        /// <param name="pivotTransform"></param>
        /// <param name="lookAtTargetTransform"></param>
        public static void BillboardLookat(this Transform pivotTransform, Transform lookAtTargetTransform)
        {
            // Copies the target's facing direction rather than pointing at the target's position,
            // so the pivot stays parallel to the target's view plane, using the target's up as
            // roll.
            pivotTransform.LookAt(pivotTransform.position + lookAtTargetTransform.rotation * Vector3.forward,
                lookAtTargetTransform.rotation * Vector3.up);
        }
    }
    
    public static class UIEx
    {
        public static void SetGroup(this UnityEngine.UI.Toggle toggle, UnityEngine.UI.ToggleGroup group)
        {
            // A null toggle is ignored; a null group clears the grouping.
            if (toggle == null) return;
            
            // unregister toggle
            if (toggle.group != null)
            {
                // The toggle is removed from its old group first so that group no longer counts it
                // when it enforces a single selection.
                toggle.group.UnregisterToggle(toggle);
                toggle.group = null;
            }

            // set & register new group
            toggle.group = group;
        }

        public static void SetIsOn(this UnityEngine.UI.Toggle toggle, bool state, bool triggerEvent = true)
        {
            if (triggerEvent)
            {
                // Setting isOn raises onValueChanged when the value changes; SetIsOnWithoutNotify
                // changes the state silently.
                toggle.isOn = state;   
            }
            else
            {
                toggle.SetIsOnWithoutNotify(state);
            }
        }

        /// <summary>
        /// Converts this bool to an alpha value on the given canvas group.
        /// </summary>
        /// <param name="canvasGroup"></param>
        /// <param name="enabled"></param>
        public static void BoolToAlpha(this CanvasGroup canvasGroup, bool enabled)
        {
            if (canvasGroup == null) return;

            CanvasHider.SetAlpha(canvasGroup, enabled);
        }

        /// <summary>
        /// Converts the alpha value of this canvas group to a bool.
        /// </summary>
        /// <param name="canvasGroup"></param>
        /// <returns></returns>
        public static bool AlphaToBool(this CanvasGroup canvasGroup)
        {
            if (canvasGroup == null) return false;

            // Casting truncates the alpha, so only an alpha of exactly 1 or more reads as true;
            // 0.99 reads as false.
            return Convert.ToBoolean((int)canvasGroup.alpha);
        }
    }

    public static class JsonEx
    {
        /// <summary>
        /// Helper method for serializing a T with just two possible methods of serializing: 
        /// Unity (JsonUtility) and Newtonsoft (Json.NET). (Not ideal, we would like to get
        /// rid of this over time.)
        /// Default serialization does not use Newtonsoft (Json.NET). This is primarily because Json.NET does
        /// not work with multi dimensional arrays. Also, Json.NET has to use the Unity
        /// Reflection library which lacks performance (and it being a 3rd party library) by default and is not supported by
        /// default for IL2CPP. (Json.NET does work, there are just settings that need to be set at your
        /// own cost, more info: https://forum.unity.com/threads/using-newtonsoft-json-net-in-unity.241860/)
        /// </summary>
        /// <param name="objectToSerialize"></param>
        /// <param name="serializeWithUnity"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string ToJson<T>(T objectToSerialize, bool serializeWithUnity = true)
        {
            // JsonUtility serialises only public or [SerializeField] fields of serializable types
            // and cannot take a bare array or primitive at the top level; Json.NET serialises
            // public properties as well.
            return serializeWithUnity ? JsonUtility.ToJson(objectToSerialize) : JsonConvert.SerializeObject(objectToSerialize);
        }

        /// <summary>
        /// Helper method for deserializing a T with just two possible methods of serializing: 
        /// Unity (JsonUtility) and Newtonsoft (Json.NET). (Not ideal, we would like to get
        /// rid of this over time.)
        /// Default deserialization does not use Newtonsoft (Json.NET). This is primarily because Json.NET does
        /// not work with multi dimensional arrays. Also, Json.NET has to use the Unity
        /// Reflection library which lacks performance (and it being a 3rd party library) by default and is not supported by
        /// default for IL2CPP. (Json.NET does work, there are just settings that need to be set at your
        /// own cost, more info: https://forum.unity.com/threads/using-newtonsoft-json-net-in-unity.241860/)
        /// </summary>
        /// <param name="objectToDeserialize"></param>
        /// <param name="deserializeWithUnity"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T FromJson<T>(string objectToDeserialize, bool deserializeWithUnity = true)
        {
            // With JsonUtility a top-level array in the text fails; use JsonHelper for arrays.
            return deserializeWithUnity ? JsonUtility.FromJson<T>(objectToDeserialize) : JsonConvert.DeserializeObject<T>(objectToDeserialize);
        }
    }

    // Meant to allow serializing arrays since Unity JsonUtility does not inherently support this
    public static class JsonHelper
    {
        /// <summary>
        /// Allows for (de)serializing an array of type T
        /// </summary>
        /// <typeparam name="T"></typeparam>
        [Serializable]
        private class Wrapper<T>
        {
            /// <summary>
            /// The field name becomes the JSON key, so stored text must look like {"Items": [...]};
            /// renaming it breaks reading of existing data.
            /// </summary>
            public T[] Items;
        }

        /// <summary>
        /// Takes in a json string and deserializes it into an array of type T
        /// </summary>
        /// <param name="json"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] FromJson<T>(string json)
        {
            // A plain JSON array such as [1,2] has no Items key, so this returns null rather than
            // the elements.
            var wrapper = JsonUtility.FromJson<Wrapper<T>>(json);
            return wrapper.Items;
        }

        /// <summary>
        /// Takes in an array of type T and serializes it into a json string
        /// </summary>
        /// <param name="array"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string ToJson<T>(T[] array)
        {
            var wrapper = new Wrapper<T> {Items = array};
            return JsonUtility.ToJson(wrapper);
        }

        /// <summary>
        /// Takes in an array of type T and serializes it into a json string
        /// </summary>
        /// <param name="array"></param>
        /// <param name="prettyPrint"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static string ToJson<T>(T[] array, bool prettyPrint)
        {
            var wrapper = new Wrapper<T> {Items = array};
            return JsonUtility.ToJson(wrapper, prettyPrint);
        }

        /// <summary>
        /// Serializes a UnityEngine object.
        /// </summary>
        /// <param name="value"></param>
        /// <returns>A json string of the object</returns>
        public static string SerializeUnityObject(object value)
        {
            var serializerSettings = new JsonSerializerSettings();
            serializerSettings.Formatting = Formatting.Indented;
            // Ignoring reference loops skips back-references (such as a Unity object's link to its
            // own transform) instead of throwing; the skipped members are left out of the output.
            serializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            return JsonConvert.SerializeObject(value, serializerSettings);
        }
    }
    
    // Misc Extensions //
    public static class MiscEx
    {
        /// <summary>
        /// Gets the component type
        /// </summary>
        /// <param name="component"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Type GetType<T>(this Component component) where T : Component
        {
            // T is not used; the result is the runtime type of the component.
            return component.GetType();
        }

        /// <summary>
        /// Gets the type of a given component from the provided type parameter
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static Type TypeOf<T>() where T : Component
        {
            return typeof(T);
        }

        /// <summary>
        /// Selects a non-null collection of T.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="selector"></param>
        /// <typeparam name="TSource"></typeparam>
        /// <typeparam name="TResult"></typeparam>
        /// <returns></returns>
        public static IEnumerable<TResult> SelectNotNull<TSource, TResult>(this IEnumerable<TSource> source,
            Func<TSource, IEnumerable<TResult>> selector) 
            where TResult : class
        {
            // Sequences that the selector returns as null are skipped, and null elements inside
            // each sequence are dropped, so the result holds no nulls.
            return from x in source
                select selector(x)
                into sequence
                where sequence is object
                from x in sequence
                where x is object
                select x;
        }

        /// <summary>
        /// Gets the string name of a enum
        /// </summary>
        /// <param name="enumObject"></param>
        /// <returns></returns>
        public static string GetEnumStringName(object enumObject)
        {
            // Returns null when the value has no named member, for example combined flag values or
            // an undefined cast number.
            return Enum.GetName(enumObject.GetType(), enumObject);
        }

        /// <summary>
        /// Sets the layer of a game object and optionally all of its children
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="layer"></param>
        /// <param name="includeChildren"></param>
        public static void SetLayer(this GameObject parent, int layer, bool includeChildren = true)
        {
            parent.layer = layer;                       // Set the parent layer

            if (includeChildren)
            {
                // GetComponentsInChildren includes the parent itself and inactive children because
                // of true, so the parent is set twice; that does no harm.
                foreach (var trans in parent.transform.GetComponentsInChildren<Transform>(true))
                {
                    trans.gameObject.layer = layer;     // Set its child's layer
                }
            }
        }

        /// <summary>
        /// Converts a Texture2D to a Sprite
        /// </summary>
        /// <param name="t"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public static Sprite ToSprite(this Texture2D t, Vector2? v = null)
        {
            // The default pivot is the centre (0.5, 0.5), and the rect covers the whole texture.
            return t == null ? null : Sprite.Create(t, new Rect(0.0f, 0.0f, t.width, t.height), v ?? new Vector2(0.5f, .5f));
        }

        /// <summary>
        /// Converts a Texture2D to a Sprite
        /// </summary>
        /// <param name="t"></param>
        /// <param name="pivot"></param>
        /// <returns></returns>
        public static Sprite ToSprite(this Texture2D t, Vector2 pivot)
        {
            // FullRect gives a quad mesh instead of a tight mesh, with 100 pixels per world unit
            // and no extrusion.
            return t == null ? null : Sprite.Create(t, new Rect(0, 0, t.width, t.height), pivot, 100f, 0, SpriteMeshType.FullRect);
        }

        /// <summary>
        /// Sets the alpha value of the canvas group
        /// </summary>
        /// <param name="canvasGroup"></param>
        /// <param name="alphaValue"></param>
        public static void SetAlpha(this UGenCanvasGroup canvasGroup, float alphaValue)
        {
            // A null check on a Unity object also catches destroyed objects because of Unity's
            // overloaded ==.
            if (canvasGroup == null) return;
            canvasGroup.SetAlpha(alphaValue);
        }

        /// <summary>
        /// Returns true or false if the mouse is over a UI or Physics object
        /// </summary>
        public static bool IsMouseOverEventObject => EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        /// <summary>
        /// Removes the Unicode Byte Order Mark (BOM) from a JSON array.
        /// Unicode BOMs are just in the beginning of these arrays, they are not required and some servers put a BOM on the arrays during serialization
        /// </summary>
        public static string RemoveByteOrderMarkFromJSON(string jsonString, byte[] jsonByteArray)
        {
            // Inspired by: https://stackoverflow.com/questions/22450960/how-to-get-rid-of-the-bom-from-a-utf8-file-using-c-sharp
            string result = "";

            // 0xef, 0xbb, 0xbf is the BOM signature
            if (jsonByteArray.Length >= 3 && jsonByteArray[0] == 0xef && jsonByteArray[1] == 0xbb && jsonByteArray[2] == 0xbf)
            {
                // Skips the three BOM bytes; the jsonString argument is not read, only the bytes
                // are decoded.
                result = Encoding.UTF8.GetString(jsonByteArray, 3, jsonByteArray.Length - 3);
            }
            else
            {
                result = Encoding.UTF8.GetString(jsonByteArray); 
            }

            return result;
        }
        
        #region JSON Serialization/Deserialization
        /// <summary>
        /// Serializes the class into a JSON string
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static byte[] SerializeToByteArray<T>(this T toSerialize)
        {
            // The true argument asks for pretty-printed JSON, so the output has line breaks and
            // indentation.
            string jsonString = JsonUtility.ToJson(toSerialize, true);
            
            // JSONUtility only decodes ASCII / UTF8, so encode with it.
            // Newtonsoft does the same, this is just faster/more optimal for unity
            return Encoding.UTF8.GetBytes(jsonString);
        }

        /// <summary>
        /// Serializes an array into JSON string form
        /// </summary>
        /// <param name="toSerialize"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static byte[] SerializeToByteArray<T>(this T[] toSerialize)
        {
            string jsonString = JsonHelper.ToJson(toSerialize, true);
            // JSONUtility only decodes ASCII / UTF8, so encode with it.
            // Newtonsoft does the same, this is just faster/more optimal for unity
            return Encoding.UTF8.GetBytes(jsonString);
        }

        /// <summary>
        /// Returns an object of type T from a byte array holding a JSON serialized string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T DeserializeObjectFromByteArray<T>(this byte[] byteArray)
        {
            // JSONUtility only decodes ASCII / UTF8, so encode with it.
            // Newtonsoft does the same, this is just faster/more optimal for unity
            return JsonUtility.FromJson<T>(System.Text.Encoding.UTF8.GetString(byteArray));
        }

        /// <summary>
        /// Returns an array of type T from a byte array holding a JSON serialized string
        /// </summary>
        /// <param name="byteArray"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T[] DeserializeArrayFromByteArray<T>(this byte[] byteArray)
        {
            // JSONUtility only decodes ASCII / UTF8, so encode with it.
            // Newtonsoft does the same, this is just faster/more optimal for unity
            return JsonHelper.FromJson<T>(System.Text.Encoding.UTF8.GetString(byteArray));
        }
        #endregion JSON Serialization/Deserialization
        
        #region Mobile App Specific
        /// <summary>
        /// Sets the mobile app to auto-rotate
        /// </summary>
        /// <param name="isLandscape"></param>
        public static void SetScreenAutoRotateOn(bool isLandscape)
        {
            // Landscape allows both landscape sides and blocks both portrait ones, and the reverse
            // for portrait.
            Screen.autorotateToLandscapeLeft = isLandscape;
            Screen.autorotateToLandscapeRight = isLandscape;
            Screen.autorotateToPortrait = !isLandscape;
            Screen.autorotateToPortraitUpsideDown = !isLandscape;
            // The autorotate flags only take effect while orientation is AutoRotation, so they are
            // set first.
            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        /// <summary>
        /// Sets the mobile app to a single orientation (landscape or portrait), disabling auto-rotate
        /// </summary>
        /// <param name="isLandscape"></param>
        public static void SetScreenAutoRotateOff(bool isLandscape)
        {
            // Auto-rotation flags are cleared, then one fixed orientation is forced: landscape
            // always uses LandscapeLeft.
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            if (isLandscape)
            {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
            else
            {
                Screen.orientation = ScreenOrientation.Portrait;
            }
        }

        /// <summary>
        /// Gets the screen aspect ratio of the current device. Useful for mobile device details.
        /// </summary>
        /// <returns></returns>
        public static float GetScreenAspectRatio()
        {
            // Width over height, for example 1920x1080 gives about 1.78; in portrait it drops
            // below 1.
            return (float)Screen.width / Screen.height;
        }

        /// <summary>
        /// Gets an aspect ratio based on a width and a height as input
        /// </summary>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <returns></returns>
        public static float GetAspectRatio(float width, float height)
        {
            // Float division: a zero height gives Infinity, or NaN when both are zero, and no
            // exception.
            return width / height;
        }

        /// <summary>
        /// Returns true if the device being used is a HandheldWSA device
        /// </summary>
        /// <returns></returns>
        public static bool IsHandheldWSADevice()
        {
            // The 2nd check provides for more robust checking as these Handheld devices can be met on Windows Laptops as well. We want to check if we are on a Handheld device.
            return SystemInfo.deviceType == DeviceType.Handheld || SystemInfo.deviceModel.ToLower().Contains("surface");
        }
        #endregion
    }

    public static class ValueEx
    {
        /// <summary>
        /// Parses with the current culture, so "1,5" versus "1.5" depends on the device locale;
        /// null, empty or overflowing input returns the default.
        /// </summary>
        public static int TryParse(this string value, int defaultValue = 0)
        {
            if (!int.TryParse(value, out int result))
                return defaultValue;
            return result;
        }

        /// <summary>
        /// Calls need the default typed to pick this overload, for example 0f; a bare literal 0
        /// selects the int version.
        /// </summary>
        public static float TryParse(this string value, float defaultValue = 0)
        {
            if (!float.TryParse(value, out float result))
                return defaultValue;
            return result;
        }

        public static long TryParse(this string value, long defaultValue = 0)
        {
            if (!long.TryParse(value, out long result))
                return defaultValue;
            return result;
        }

        public static double TryParse(this string value, double defaultValue = 0)
        {
            if (!double.TryParse(value, out double result))
                return defaultValue;
            return result;
        }

        /// <summary>
        /// Accepts only "true" or "false" in any case, with surrounding spaces allowed; "1" or
        /// "yes" return the default.
        /// </summary>
        public static bool TryParse(this string value, bool defaultValue = default)
        {
            if (!bool.TryParse(value, out bool result))
                return defaultValue;
            return result;
        }
    }
}
