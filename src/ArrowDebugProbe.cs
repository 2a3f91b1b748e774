/*
 * Logs a one-time diagnostic snapshot at Start: the object's active flags, position and world
 * scale, each child Renderer's enabled state, shadow mode, shared material and shader, and whether
 * the main camera draws the object's layer.
 */
using UnityEngine;

public class ArrowDebugProbe : MonoBehaviour
{
    void Start()
    {
        Debug.Log("=== ArrowDebugProbe START ===");
        Debug.Log($"Arrow GameObject activeSelf={gameObject.activeSelf}, activeInHierarchy={gameObject.activeInHierarchy}");
        Debug.Log($"Position={transform.position} Scale={transform.lossyScale}");

        // Passing true includes renderers on inactive children, so hidden parts are still listed.
        var rs = GetComponentsInChildren<Renderer>(true);
        Debug.Log($"Renderers encontrados: {rs.Length}");

        for (int i = 0; i < rs.Length; i++)
        {
            var r = rs[i];
            if (r == null) { Debug.Log($"Renderer[{i}] = NULL"); continue; }

            Debug.Log($"Renderer[{i}] name={r.name} enabled={r.enabled} " +
                      $"shadowCastingMode={r.shadowCastingMode} " +
                      $"material={(r.sharedMaterial ? r.sharedMaterial.name : "NULL")} " +
                      $"shader={(r.sharedMaterial && r.sharedMaterial.shader ? r.sharedMaterial.shader.name : "NULL")}");
        }

        // Camera checks
        var cam = Camera.main;
        if (cam != null)
        {
            int layer = gameObject.layer;
            // Bit test: for layer 8 this checks bit 1 << 8 = 256, and a nonzero AND means the
            // camera's culling mask includes that layer.
            bool includesLayer = (cam.cullingMask & (1 << layer)) != 0;
            Debug.Log($"MainCamera='{cam.name}' CullingMask inclui layer '{LayerMask.LayerToName(layer)}'? {includesLayer}");
        }
        else
        {
            Debug.LogWarning("Camera.main = NULL (a tua Main Camera pode não ter a tag 'MainCamera')");
        }

        Debug.Log("=== ArrowDebugProbe END ===");
    }
}
