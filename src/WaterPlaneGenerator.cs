/*
 * Builds a flat grid mesh in Start and, every frame, sets each vertex height from Perlin noise
 * whose sampling offset drifts over time, so the surface ripples. GenerateMesh lays out
 * (gridSize+1)² vertices spanning xSize by zSize, centred on the origin, with upward normals and
 * UVs from 0 to 1. MakeNoise then rewrites only the heights and recalculates the normals.
 */
using UnityEngine;

public class WaterPlaneGenerator : MonoBehaviour
{

    private MeshFilter meshFilter;

    /// <summary>
    /// Both offsets grow by deltaTime each frame; xOffset shifts the noise along x and yOffset
    /// shifts it along z.
    /// </summary>
    private float xOffset;
    private float yOffset;

    [SerializeField]
    private float xSize = 40f;
    [SerializeField]
    private float zSize = 25f;

    [SerializeField]
    private int gridSize = 16;

    [SerializeField]
    private float streng = 2f;
    [SerializeField]
    private float scale = 5f;

    void Start()
    {
        meshFilter = GetComponent<MeshFilter>();
        meshFilter.mesh = GenerateMesh();
    }

    void Update()
    {
        MakeNoise();
        xOffset += Time.deltaTime;
        yOffset += Time.deltaTime;
    }

    private Mesh GenerateMesh()
    {
        var mesh = new Mesh();

        var verts = new System.Collections.Generic.List<Vector3>();
        var normals = new System.Collections.Generic.List<Vector3>();
        var uvs = new System.Collections.Generic.List<Vector2>();

        // Vertex index is x*(gridSize+1)+y. The default of 16 gives 17×17 = 289 vertices spaced
        // 2.5 apart on x and 1.5625 apart on z.
        for (var x = 0; x < gridSize + 1; x++)
        {
            for (var y = 0; y < gridSize + 1; y++)
            {
                verts.Add(new Vector3(-xSize * 0.5f + xSize * (x / (float)gridSize), 0.0f, -zSize * 0.5f + zSize * (y / (float)gridSize)));
                normals.Add(Vector3.up);
                uvs.Add(new Vector2(x / (float)gridSize, y / (float)gridSize));
            }
        }

        var triangles = new System.Collections.Generic.List<int>();
        int vertCount = gridSize + 1;
        // Each vertex outside the last x column starts one quad made of two triangles. Vertices in
        // the last y row are skipped, so the default grid yields 256 quads and 512 triangles.
        for (var tris = 0; tris < vertCount * vertCount - vertCount; tris++)
        {
            if ((tris + 1) % vertCount == 0)
            {
                continue;
            }
            triangles.AddRange(new[] { tris + 1 + vertCount, tris + vertCount, tris, tris, tris + 1, tris + vertCount + 1 });
        }

        mesh.SetVertices(verts);
        mesh.SetNormals(normals);
        mesh.SetUVs(0, uvs);
        mesh.SetTriangles(triangles, 0);

        return mesh;
    }

    private void MakeNoise()
    {
        // meshFilter.mesh returns the instance created in Start; heights are recomputed from x and
        // z, so earlier heights do not accumulate.
        Vector3[] verts = meshFilter.mesh.vertices;

        for (int i = 0; i < verts.Length; i++)
        {
            // Mathf.PerlinNoise returns values near 0..1, so with streng 2 the heights stay
            // roughly between 0 and 2 above the plane.
            verts[i].y = CalculateHeight(verts[i].x, verts[i].z) * streng;
        }

        meshFilter.mesh.vertices = verts;
        meshFilter.mesh.RecalculateNormals();
    }

    private float CalculateHeight(float x, float y)
    {
        // scale sets how quickly the noise changes across the surface; a larger value gives
        // tighter ripples.
        float xCoord = x * scale + xOffset;
        float yCoord = y * scale + yOffset;

        return Mathf.PerlinNoise(xCoord, yCoord);
    }
}
