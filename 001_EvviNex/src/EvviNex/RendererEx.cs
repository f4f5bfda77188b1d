/*
 * Renderer setup helpers covering the sorting layer and order, turning off shadows and probe
 * lighting, and switching a material between four blend setups. The blend switch writes blend
 * factors, depth writing, shader keywords and the render queue. Those properties and keywords only
 * change rendering when the material's shader reads them.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace EvviNex
{
    public static class RendererEx
    {
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }

        public static void SetSortingLayer(this Renderer renderer, SortingLayer sortingLayer, int sortingOrderOffset = 0)
        {
            renderer.sortingLayerName = sortingLayer.name;
            // The layer's value serves as the base order, with the offset added: value 2 with
            // offset 5 gives sortingOrder 7.
            renderer.sortingOrder = sortingLayer.value + sortingOrderOffset;
            renderer.sortingLayerID = sortingLayer.id;
        }

        /// <summary>
        /// This overload is chosen over the Renderer one when the static type is MeshRenderer, and
        /// in that case allowOcclusionWhenDynamic is left as it was.
        /// </summary>
        public static void DisableLightingAndReflections(this MeshRenderer meshRenderer)
        {
            meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            meshRenderer.receiveShadows = false;
            meshRenderer.lightProbeUsage = LightProbeUsage.Off;
            meshRenderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
        }

        public static void DisableLightingAndReflections(this Renderer renderer)
        {
            renderer.shadowCastingMode = ShadowCastingMode.Off;
            renderer.receiveShadows = false;
            renderer.lightProbeUsage = LightProbeUsage.Off;
            renderer.reflectionProbeUsage = ReflectionProbeUsage.Off;
            renderer.allowOcclusionWhenDynamic = false;
        }

        public static void SetRenderingMode(this Renderer renderer, BlendMode renderMode, bool useSharedMaterial = true)
        {
            // sharedMaterial edits the material that every renderer using it sees. material gives
            // this renderer its own instance, created on first access.
            var material = useSharedMaterial ? renderer.sharedMaterial : renderer.material;
            switch (renderMode)
            {
                case RendererEx.BlendMode.Opaque:
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // A value of -1 makes the material use its shader's own queue.
                    material.renderQueue = -1;
                    break;
                case RendererEx.BlendMode.Cutout:
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
                    material.SetInt("_ZWrite", 1);
                    material.EnableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    // 2450 is the alpha-test queue, which is drawn after opaque geometry.
                    material.renderQueue = 2450;
                    break;
                case RendererEx.BlendMode.Fade:
                    // Fade multiplies colour by source alpha so the whole surface fades, and depth
                    // writing is turned off for queue 3000.
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.EnableKeyword("_ALPHABLEND_ON");
                    material.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
                case RendererEx.BlendMode.Transparent:
                    // Transparent takes the source colour at full weight and enables the
                    // premultiply keyword. The colour is therefore expected to be scaled by alpha
                    // in the shader rather than in the blend stage.
                    material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                    material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                    material.SetInt("_ZWrite", 0);
                    material.DisableKeyword("_ALPHATEST_ON");
                    material.DisableKeyword("_ALPHABLEND_ON");
                    material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                    material.renderQueue = 3000;
                    break;
            }
            // Writes the edited material back to the same slot it was read from.
            if (useSharedMaterial) renderer.sharedMaterial = material;
            else renderer.material = material;
        }
    }
}
