namespace u {

/// <summary>A merged static render batch of one level root (see LodManager.renderBatchStatics).</summary>
internal struct RenderBatchStatic {
	public int id;
	public UnityEngine.MeshRenderer renderer;
}

}
