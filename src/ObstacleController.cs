/*
 * Removes a stair obstacle on demand by spawning a cube effect at its vertical middle, then
 * detaching and deactivating it.
 */
using UnityEngine;

public class ObstacleController : MonoBehaviour
{
    private Renderer render;

    private void Start()
    {
        render = GetComponent<Renderer>();
    }

    /// <summary>
    /// Explode this obstacle.
    /// </summary>
    public void Explode()
    {
        // Uses the renderer bounds cached in Start, so Explode must be called after Start.
        var cubeExplodePos = transform.position + Vector3.up * (render.bounds.size.y / 2);

        GameManager.Instance.CreateCubeExplodeEffect(cubeExplodePos);

        transform.SetParent(null);
        gameObject.SetActive(false);
    }
}
