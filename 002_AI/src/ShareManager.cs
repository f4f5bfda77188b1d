/*
 * Offers two Share overloads: one takes text and a target platform, the other also takes an image.
 */
using UnityEngine;

public class ShareManager : MonoBehaviour
{
    internal void Share(string text, SocialPlatform socialPlatform)
    {

    }

    internal void Share(string text, Texture2D image, SocialPlatform socialPlatform)
    {

    }
}
