/*
 * Animates a water mesh by setting the heights of its top vertices from scrolling Perlin noise
 * every fixed step, then feeding the changed mesh back into its collider. The top vertices are
 * picked once in Start; both noise offsets grow equally, so the pattern drifts diagonally.
 */
using System.Collections.Generic;
using UnityEngine;

public class WaterSurface : MonoBehaviour
{
    public float power = 0.2f;
    public float scale = 20f;

    public float timeScale = 1f;
    private float xOffset;
    private float zOffset;

    private List<int> surfaceIndices = new List<int>();

    MeshFilter mf;
    MeshCollider meshCollider;

    void Start()
    {
        mf = GetComponent<MeshFilter>();
        surfaceIndices = FindSurface(mf.mesh.vertices);
        meshCollider = GetComponent<MeshCollider>();
        MakeNoise();
    }

    void FixedUpdate()
    {
        MakeNoise();

        // Inside FixedUpdate, Time.deltaTime gives the fixed step length.
        xOffset += Time.deltaTime * timeScale;
        zOffset += Time.deltaTime * timeScale;
    }

    List<int> FindSurface(Vector3[] vertices)
    {
        List<int> indices = new List<int>();
        for (int i = 0; i < vertices.Length; i++)
        {
            // Vertices with a local y above -0.1 count as surface.
            if (vertices[i].y > -0.1f)
                indices.Add(i);
        }
        return indices;
    }

    void MakeNoise()
    {
        Vector3[] vertices = mf.mesh.vertices;
        for (int i = 0; i < surfaceIndices.Count; i++)
        {
            // Noise is sampled at world x and z, while the height is written in local space,
            // scaled by power. PerlinNoise gives roughly 0 to 1, so heights span about 0 to 0.2 by
            // default.
            Vector3 v = transform.TransformPoint(vertices[surfaceIndices[i]]);
            vertices[surfaceIndices[i]].y = CalculateHeight(v.x, v.z) * power;
        }
        mf.mesh.vertices = vertices;
        meshCollider.sharedMesh = mf.mesh;
    }

    float CalculateHeight(float x, float z)
    {
        // With scale 20, one world unit spans 20 noise units.
        float xCoord = x * scale + xOffset;
        float zCoord = z * scale + zOffset;
        return Mathf.PerlinNoise(xCoord, zCoord);
    }
}
