/*
 * Upload reply holding one media record: id, owning player, key, kind and file.
 */
using System;

public class MediaUploadResponse
{
    public MediaRecord media;

    [Serializable]
    public struct MediaRecord
    {
        public int id;
        public int player;
        public string key;
        public string kind;
        public string file;
    }
}
