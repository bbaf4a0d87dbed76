using UnityEngine;

/// <summary>
/// Text of the object's TextMesh.
/// </summary>
public class TextMeshExt : MonoBehaviour
{
    public string text
    {
        get { return Mesh.text; }
        set { Mesh.text = value; }
    }

    private TextMesh Mesh
    {
        get { return GetComponent<TextMesh>() ?? gameObject.AddComponent<TextMesh>(); }
    }
}
