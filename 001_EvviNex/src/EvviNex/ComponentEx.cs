/*
 * Lazily finds, adds or creates Unity components and ScriptableObjects, and searches hierarchies
 * and scenes for components. Most IfNull helpers take a ref field, fill it only while it compares
 * equal to null, and return it, so a property getter can cache a lookup on first use. The search
 * helpers differ mainly in whether inactive objects are searched and whether components on the
 * calling object itself are kept or filtered out by transform or GameObject. A few utilities
 * rename the owning GameObject or toggle Behaviours on child objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using UnityEngine.SceneManagement;

namespace EvviNex
{
	public static class ComponentEx
	{
		#region Getting Methods

		public static T GetComponentForLazyInitializeProperty<T>(this GameObject gameObject, ref T component) where T : Component
		{
			return GetComponentIfNull(gameObject, ref component);
		}

		public static T GetComponentIfNull<T>(this GameObject gameObject, ref T component) where T : Component
		{
			// Unity's overloaded == treats a destroyed component as null, so a field whose
			// component was destroyed is looked up again instead of being returned stale.
			if (component == null)
			{
				component = gameObject.GetComponent<T>();
			}

			return component;
		}

		/// <summary>
		/// The component arrives by value, so the lookup reaches the caller only through the return
		/// value, which must be assigned back to keep the cache.
		/// </summary>
		public static T GetComponentIfNull<T>(this T component, GameObject gameObject) where T : Component
		{
			if (component == null)
			{
				component = gameObject.GetComponent<T>();
			}

			return component;
		}

		public static T GetComponentIfNull<T>(this Component thisComponent, ref T component) where T : Component
		{
			if (component == null)
			{
				component = thisComponent.gameObject.GetComponent<T>();
			}

			return component;
		}

		public static T GetComponentIfNull<T>(this Component thisComponent, ref T component, Action afterGetComponentAction) where T : Component
		{
			if (component == null)
			{
				component = thisComponent.gameObject.GetComponent<T>();

				// The action runs whenever a lookup was attempted, even if GetComponent found
				// nothing and the field is still null.
				if (afterGetComponentAction != null)
				{
					afterGetComponentAction();
				}
			}

			return component;
		}

		public static T FindObjectOfTypeInActiveScene<T>() where T : Object
		{
			var scene = SceneManager.GetActiveScene();
			var gameObjects = scene.GetRootGameObjects();

			if (gameObjects != null)
			{
				var component = default(T);
				var length = gameObjects.Length;

				// Root objects are searched in the order the scene returns them, each including
				// inactive descendants, and the first match wins; default(T) comes back when no
				// root has one.
				for (int i = 0; i < length; i++)
				{
					component = gameObjects[i].GetComponentInChildren<T>(true);

					if (component != null)
					{
						return component;
					}
				}
			}

			return default(T);
		}

		public static T[] FindObjectsOfTypeInActiveScene<T>() where T : Object
		{
			var scene = SceneManager.GetActiveScene();
			var gameObjects = scene.GetRootGameObjects();

			if (gameObjects != null)
			{
				var components = new List<T>();
				T[] componentArray = null;
				var length = gameObjects.Length;

				for (int i = 0; i < length; i++)
				{
					componentArray = gameObjects[i].GetComponentsInChildren<T>(true);

					if (componentArray != null)
					{
						// Results from every root are appended in order, so a scene with roots but
						// no matches yields an empty array, not null.
						components.AddRange(componentArray);
					}
				}

				return components.ToArray();
			}

			return null;
		}

		public static T FindObjectOfTypeInScene<T>(string sceneName) where T : Object
		{
			var scene = SceneManager.GetSceneByName(sceneName);
			var gameObjects = scene.GetRootGameObjects();

			if (gameObjects != null)
			{
				var component = default(T);
				var length = gameObjects.Length;

				for (int i = 0; i < length; i++)
				{
					component = gameObjects[i].GetComponentInChildren<T>(true);

					if (component != null)
					{
						return component;
					}
				}
			}

			return default(T);
		}

		public static T CreateScriptableObjectIfNull<T>(this Component thisComponent, ref T scriptableObject) where T : ScriptableObject
		{
			// Creates an in-memory instance only while the field is null, so repeated calls return
			// the same object.
			if (scriptableObject == null)
			{
				scriptableObject = ScriptableObject.CreateInstance<T>();
			}

			return scriptableObject;
		}

		public static T CreateScriptableObjectIfNull<T>(this Component thisComponent, ref T scriptableObject, Action afterCreateScriptableObjectAction) where T : ScriptableObject
		{
			if (scriptableObject == null)
			{
				scriptableObject = ScriptableObject.CreateInstance<T>();

				if (afterCreateScriptableObjectAction != null)
				{
					afterCreateScriptableObjectAction();
				}
			}

			return scriptableObject;
		}

		public static T GetComponentIfNull<T>(this Component thisComponent, ref T component, bool includeInactive) where T : Component
		{
			if (component == null)
			{
				// GetComponentsInChildren honours includeInactive, and keeping only results on
				// this transform narrows them to the object's own components, the first of which
				// is stored.
				component = thisComponent.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform == thisComponent.transform)
					.ToArray()
					.FirstElement();
			}

			return component;
		}

		public static T GetComponentIfNull<T>(this Component thisComponent, ref T component, Action afterGetComponentAction, bool includeInactive) where T : Component
		{
			if (component == null)
			{
				component = thisComponent.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform == thisComponent.transform)
					.ToArray()
					.FirstElement();

				if (afterGetComponentAction != null)
				{
					afterGetComponentAction();
				}
			}

			return component;
		}

		public static T AddComponentIfNull<T>(this GameObject thisGameObject, ref T component) where T : Component
		{
			if (component == null)
			{
				// Checks for an existing component before adding, so a GameObject never receives a
				// second T when it already has one.
				component = thisGameObject.GetComponent<T>();

				if (component == null)
				{
					component = thisGameObject.AddComponent<T>();
				}
			}

			return component;
		}

		public static T AddComponentIfNull<T>(this Component thisComponent) where T : Component
		{
			// A null or destroyed receiver returns default(T) instead of throwing.
			if (thisComponent == null || thisComponent.gameObject == null)
			{
				return default(T);
			}

			var component = thisComponent.gameObject.GetComponent<T>();

			if (component == null)
			{
				component = thisComponent.gameObject.AddComponent<T>();
			}

			return component;
		}

		public static T AddComponentIfNull<T>(this Component thisComponent, ref T component) where T : Component
		{
			if (component == null)
			{
				component = thisComponent.gameObject.GetComponent<T>();

				if (component == null)
				{
					component = thisComponent.gameObject.AddComponent<T>();
				}
			}

			return component;
		}

		public static T AddComponentIfNull<T>(this GameObject thisGameObject) where T : Component
		{
			if (thisGameObject == null)
			{
				return default(T);
			}

			var component = thisGameObject.GetComponent<T>();

			if (component == null)
			{
				component = thisGameObject.AddComponent<T>();
			}

			return component;
		}

		public static T GetComponentInParentIfNull<T>(this Component thisComponent, ref T component) where T : Component
		{
			if (component == null)
			{
				component = thisComponent.gameObject.GetComponentInParent<T>();
			}

			return component;
		}

		public static T GetComponentInParentIfNull<T>(this Component thisComponent, ref T component, bool includeInactive) where T : Component
		{
			if (component == null)
			{
				// Unqualified, this call resolves to this class's GetComponentInParent helper
				// below, which honours includeInactive.
				component = GetComponentInParent<T>(thisComponent, includeInactive);
			}

			return component;
		}

		public static T GetComponentInChildrenIfNull<T>(this MonoBehaviour monoBehaviour, ref T component) where T : Component
		{
			if (component == null)
			{
				component = monoBehaviour.GetComponentInChildren<T>(true);
			}

			return component;
		}

		public static T GetComponentInChildren<T>(this Component component, bool includeInactive)
		{
			if (component != null)
			{
				var components = component.GetComponentsInChildren<T>(includeInactive);

				if ((components != null) && (components.Length > 0))
				{
					// Unity lists the object's own component ahead of its descendants, so index 0
					// prefers this object when it has a T.
					return components[0];
				}
			}
			return default(T);
		}

		public static T GetComponentInChildren<T>(this Component component, bool includeInactive, bool includeParentComponent) where T : Component
		{
			if (component != null)
			{
				T[] components = null;

				if (includeParentComponent)
				{
					components = component.GetComponentsInChildren<T>(includeInactive);
				}
				else
				{
					// With includeParentComponent false, components on this object's own transform
					// are dropped, so only descendants can be returned.
					components = component.GetComponentsInChildren<T>(includeInactive)
						.Where(c => c.transform != component.transform)
						.ToArray();
				}

				if ((components != null) && (components.Length > 0))
				{
					return components[0];
				}
			}
			return default(T);
		}

		public static T[] GetComponentsInChildrenIfNull<T>(this MonoBehaviour monoBehaviour, ref T[] components) where T : Component
		{
			// Refetches, including inactive children, whenever the cached array fails
			// IsGreaterThanZero.
			if (!components.IsGreaterThanZero())
			{
				components = monoBehaviour.GetComponentsInChildren<T>(true);
			}

			return components;
		}

		public static T[] GetComponentsInChildrenWithoutParentIfNull<T>(this MonoBehaviour monoBehaviour, ref T[] components) where T : Component
		{
			if (!components.IsGreaterThanZero())
			{
				components = monoBehaviour.GetComponentsInChildrenWithoutParent<T>(true);
			}

			return components;
		}

		public static T[] GetComponentsInChildrenWithoutParent<T>(this Component component, bool includeInactive) where T : Component
		{
			if (component != null)
			{
				var components = component.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform != component.transform)
					.ToArray();

				// Returns null rather than an empty array when no descendant has a T, so callers
				// must null-check before iterating.
				if ((components != null) && (components.Length > 0))
				{
					return components;
				}
			}
			return null;
		}

		/// <summary>
		/// The MonoBehaviour and GameObject overloads repeat the Component version, and the
		/// compiler picks the most specific receiver type.
		/// </summary>
		public static T[] GetComponentsInChildrenWithoutParent<T>(this MonoBehaviour monoBehaviour, bool includeInactive) where T : Component
		{
			if (monoBehaviour != null)
			{
				var components = monoBehaviour.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform != monoBehaviour.transform)
					.ToArray();

				if ((components != null) && (components.Length > 0))
				{
					return components;
				}
			}
			return null;
		}

		public static T[] GetComponentsInChildrenWithoutParent<T>(this GameObject gameObject, bool includeInactive) where T : Component
		{
			if (gameObject != null)
			{
				var components = gameObject.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform != gameObject.transform)
					.ToArray();

				if ((components != null) && (components.Length > 0))
				{
					return components;
				}
			}
			return null;
		}

		public static T[] GetComponentsInSiblings<T>(this Component component, bool includeInactive = false) where T : Component
		{
			if (component != null)
			{
				// Searches from the parent and keeps only its direct children, excluding the
				// parent, so the caller's own components are included; on a root object
				// transform.parent is null and the call throws.
				var components = component.transform.parent.GetComponentsInChildren<T>(includeInactive)
					.Where(c => c.transform != component.transform.parent && c.transform.parent == component.transform.parent)
					.ToArray();

				if ((components != null) && (components.Length > 0))
				{
					return components;
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the first of GetComponentsInParent, which begins with this object's own
		/// component, or default(T) when nothing is found or the receiver is null.
		/// </summary>
		public static T GetComponentInParent<T>(this Component component, bool includeInactive)
		{
			if (component != null)
			{
				var components = component.GetComponentsInParent<T>(includeInactive);

				if ((components != null) && (components.Length > 0))
				{
					return components[0];
				}
			}
			return default(T);
		}

		public static T GetComponentInChildrenWithInactive<T>(this Component component)
		{
			// An instance method wins over an extension method with the same signature, so this
			// goes to Unity's Component.GetComponentInChildren(bool), not the helper above.
			return component.GetComponentInChildren<T>(true);
		}

		public static T[] GetComponentsInChildrenWithInactive<T>(this Component component)
		{
			return component.GetComponentsInChildren<T>(true);
		}

		public static T[] GetComponentsInChildrenOnly<T>(this Component component) where T : Component
		{
			// Filters by GameObject, so every component on the caller's own object is excluded;
			// without an argument inactive children are skipped, unlike the WithInactive variant.
			return component.GetComponentsInChildren<T>()
				.Where(child => child.gameObject != component.gameObject)
				.ToArray();
		}

		public static T[] GetComponentsInChildrenOnlyWithInactive<T>(this Component component) where T : Component
		{
			return component.GetComponentsInChildren<T>(true)
				.Where(child => child.gameObject != component.gameObject)
				.ToArray();
		}

		#endregion

		#region Utility Methods

		public static void ReplaceGameObjectName(this Component component, string name)
		{
			if (component != null && component.gameObject != null)
			{
				component.gameObject.name = name;
			}
		}

		public static void ReplaceGameObjectName(this Component component, string oldSubstring, string newSubstring)
		{
			if (component != null && component.gameObject != null)
			{
				// string.Replace swaps every occurrence, e.g. replacing "(Clone)" with "" turns
				// "Enemy(Clone)" into "Enemy".
				component.gameObject.name = component.gameObject.name.Replace(oldSubstring, newSubstring);
			}
		}

		public static void SetEnabledChildren<T>(this Component component, bool isEnabled) where T : Behaviour
		{
			// Includes inactive children but never the caller's own object, so only descendants'
			// Behaviours are toggled.
			var children = component.GetComponentsInChildrenOnlyWithInactive<T>();

			CollectionEx.ForEach(children, child =>
			{
				child.enabled = isEnabled;
			});
		}

		#endregion
	}
}
