// Stand-in for the CameraExtensions helper: switches one named layer of a camera's culling mask.
using UnityEngine;

public static class CameraExtensions
{
    public static void LayerCullingToggle(this Camera cam, string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);
        if (layer >= 0)
            cam.cullingMask ^= 1 << layer;
    }
}
