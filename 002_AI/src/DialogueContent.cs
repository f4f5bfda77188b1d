/*
 * Holds dialogue data that Unity can serialize: one language block with a title, a description and
 * an array of slides, each an id with text.
 */
using System;
using UnityEngine;

[System.Serializable]
public class DialogueContent
{
    [Serializable]
    public class Language
    {
        [Serializable]
        public class Slide
        {
            [SerializeField] public string id;
            [SerializeField] public string text;
        }

        [SerializeField] public string title;
        [SerializeField] public string desc;

        [SerializeField] public Language.Slide[] slides;
    }

    /// <summary>
    /// The only language field, so all content is reached through en.
    /// </summary>
    [SerializeField] public Language en;
}
