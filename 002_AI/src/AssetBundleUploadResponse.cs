/*
 * Upload reply holding a single bundle record in AssetsBundleUrlResponse's nested AssetBundleUrl
 * shape.
 */
using UnityEngine;

[ResponseGameV1]
public class AssetBundleUploadResponse
{
    public AssetsBundleUrlResponse.AssetBundleUrl bundle;
}
