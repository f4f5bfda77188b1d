/*
 * Holds one avatar category's enum value, display label, sort priority and icon, previewed at 64
 * pixels in the inspector.
 */
using System;
using Daldatec.Catalog;
using UnityEngine;
using Sirenix.OdinInspector;

[Serializable]
public class AvatarCategoryData {
    [PropertySpace(16)]
    public AvatarCategory Category;
    public string Label;
    public int OrderPriority;
    [PreviewField(Height = 64, Alignment = ObjectFieldAlignment.Right)]
    public Sprite Icon;
}
