// Stand-in for a scene-picker inspector attribute (plug-in): marks a string field as a scene name (editor display only).
using System;
using UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SceneAttribute : PropertyAttribute { }
