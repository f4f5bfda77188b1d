/*
 * Holds world metadata (spans, height, scene name) stored as JSON, and reads the fixed-order
 * header that begins a saved archive.
 */
using System;
using UnityEngine;

namespace u
{
    [Serializable]
    public class UGWMeta
    {
        public float spanX;
        public float spanZ;
        public float height;
        public string scene;

        public bool IsDefault()
        {
            // True only when every field still has its default value.
            return spanX == 0 && height == 0 && spanZ == 0 && scene == null;
        }

        public SaveLoadManager.SceneSize GetSceneSize()
        {
            return SaveLoadManager.GetSceneSize(this);
        }
    }

    public class ArchiveHeader
    {
        public int version;
        public UGWMeta meta;
        public int voxelCount;
        public GameMode gameMode;

        /// <summary>
        /// Reads version as S16, metadata JSON only for versions 5 to 7, then game mode byte and
        /// voxel count as S32; versions above 7 throw, and the read order must match the stream.
        /// </summary>
        public static ArchiveHeader Get(ByteStreamReader reader)
        {
            var saveHeader = new ArchiveHeader();
            saveHeader.version = reader.ReadS16();
            if (saveHeader.version > 7)
                throw new GameArchiveVersionException(saveHeader.version);
            if (saveHeader.version > 4)
                saveHeader.meta = JsonUtility.FromJson<UGWMeta>(reader.ReadString());
            else
                saveHeader.meta = null;
            saveHeader.gameMode = (GameMode)reader.ReadByte();
            saveHeader.voxelCount = reader.ReadS32();
            return saveHeader;
        }
    }
}
