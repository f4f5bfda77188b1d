// Stand-in for the NativeGallery plug-in: no photo library on this machine, so access is denied and no callback comes.
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }
    public delegate void MediaPickCallback(string path);
    public delegate void MediaSaveCallback(string error, string path);

    public static Permission GetImageFromGallery(MediaPickCallback callback, string title = "", string mime = "image/*") => Permission.Denied;
    public static Permission SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null) => Permission.Denied;
}
