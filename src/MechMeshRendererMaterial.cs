/*
 * Collects all child MeshRenderers on Awake and stores each one's material. A single material can
 * then be swapped onto every renderer and later restored, or all renderers shown or hidden
 * together.
 */
using UnityEngine;

public class MechMeshRendererMaterial : MonoBehaviour
{
    public MeshRenderer[] meshRenderers;
    Material[] originMatrials;
    int count;

    void Awake()
    {
        meshRenderers = GetComponentsInChildren<MeshRenderer>();
        // count is fixed here, so renderers added after Awake are not touched by the methods
        // below.
        count = meshRenderers.Length;
        originMatrials = new Material[count];

        for (int i = 0; i < count; ++i)
            if (meshRenderers[i] != null)
            {
                // Reading .material gives each renderer its own material instance. RevertMaterial
                // puts that same instance back.
                originMatrials[i] = meshRenderers[i].material;
            }
    }

    public void EnableMeshRenderer(bool enable)
    {
        if (meshRenderers == null) return;

        for (int i = 0; i < count; ++i)
            if (meshRenderers[i] != null)
                meshRenderers[i].enabled = enable;
    }

    public void ReplaceMaterial(Material material)
    {
        if (meshRenderers == null) return;

        for (int i = 0; i < count; ++i)
            if (meshRenderers[i] != null)
                meshRenderers[i].material = material;
    }

    public void RevertMaterial()
    {
        if (meshRenderers == null) return;

        for (int i = 0; i < count; ++i)
            if (meshRenderers[i] != null)
                meshRenderers[i].material = originMatrials[i];
    }
}
