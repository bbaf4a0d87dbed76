using UnityEngine;

/// <summary>
/// Gives a flower's flight tail the material of its colour: materials[i] serves flower id i + 1.
/// </summary>
public class TailMaterial : MonoBehaviourEx
{
    public Material[] materials;

    public void Init(int flowerId)
    {
        Renderer tailRenderer = GetComponent<Renderer>();
        if (tailRenderer != null && materials != null && flowerId >= 1 && flowerId <= materials.Length)
        {
            tailRenderer.sharedMaterial = materials[flowerId - 1];
        }
    }
}
