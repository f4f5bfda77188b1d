/*
 * Offers two UpdateCanvases calls, with or without a GameObject; both bodies are empty.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using EvviNex;

public static class ViveControllerInput
{
    public static void UpdateCanvases()
    {
        
    }

    public static void UpdateCanvases(GameObject inme)
    {

    }
}
