/*
 * Shows or hides an arrow by changing only the alpha of its colour through a per-renderer property
 * block, leaving the shared material unchanged. Awake applies alphaAntes, Mostrar sets alphaDepois
 * and Esconder restores alphaAntes.
 */
using UnityEngine;

public class ArrowFadeGate : MonoBehaviour
{
    [Header("Arrasta aqui o Renderer do CylinderArrow3D")]
    public Renderer arrowRenderer;

    [Range(0f, 1f)]
    public float alphaAntes = 0f;

    [Range(0f, 1f)]
    public float alphaDepois = 1f;

    private MaterialPropertyBlock mpb;

    void Awake()
    {
        mpb = new MaterialPropertyBlock();
        SetAlpha(alphaAntes);
    }

    public void Mostrar()
    {
        SetAlpha(alphaDepois);
    }

    public void Esconder()
    {
        SetAlpha(alphaAntes);
    }

    private void SetAlpha(float a)
    {
        if (arrowRenderer == null) return;

        arrowRenderer.GetPropertyBlock(mpb);

        Color c = Color.white;
        // RGB comes from the shared material, preferring _BaseColor over _Color, and stays white
        // if it has neither; the same preference picks which property is written below.
        if (arrowRenderer.sharedMaterial != null)
        {
            if (arrowRenderer.sharedMaterial.HasProperty("_BaseColor"))
                c = arrowRenderer.sharedMaterial.GetColor("_BaseColor");
            else if (arrowRenderer.sharedMaterial.HasProperty("_Color"))
                c = arrowRenderer.sharedMaterial.GetColor("_Color");
        }

        c.a = a;

        if (arrowRenderer.sharedMaterial != null && arrowRenderer.sharedMaterial.HasProperty("_BaseColor"))
            mpb.SetColor("_BaseColor", c);
        else
            mpb.SetColor("_Color", c);

        arrowRenderer.SetPropertyBlock(mpb);
    }
}
