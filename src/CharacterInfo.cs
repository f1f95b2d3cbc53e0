using UnityEngine;

/// <summary>
/// Sits on a character beside its ball mesh and material, and names the look of the stairs it brings.
/// </summary>
public class CharacterInfo : MonoBehaviour
{
    public Mesh stairMesh;
    public Material material;
}
