using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudController : MonoBehaviour
{
    /// <summary>
    /// Includes the following steps:
    ///  - Use Mathf.PerlinNoise(x, y) where x and y come from vertices' transform.position.x and .z respectively
    ///  - multiply result by a float variable for "height" which helps make it look more like mountains
    ///  - run a scale float variable on (x, y) so that they aren't too close to each other
    ///  - create xOffset and zOffset which will increment by Time.deltaTime but can be assigned anywhere
    /// </summary>

    public float power = 0.2f;
    public float scale = 20f;
    public float timeScale = 1f;

    private List<int> surfaceIndices = new List<int>();
    private float surfaceHeight = 0f;
    private float xOffset;
    private float zOffset;
    private MeshFilter mf;


    private void Start() {
        mf = GetComponent<MeshFilter>();

        surfaceIndices = FindSurface(mf.mesh.vertices);

        MakeNoise();
    }

    private void FixedUpdate() {
        MakeNoise();

        xOffset += Time.deltaTime * timeScale;
        zOffset += Time.deltaTime * timeScale;
    }

    public void Open() {
        StartCoroutine(_Open());
    }

    IEnumerator _Open() {
        LeanTween.scale(gameObject, Vector3.zero, 0.5f).setEaseInQuad();
        yield return new WaitForSeconds(.5f);
        gameObject.SetActive(false);
    }

    private List<int> FindSurface(Vector3[] vertices) {
        surfaceHeight = SurfaceHeight(vertices);

        List<int> surfaceVertices = new List<int>();
        
        for (int i = 0; i < vertices.Length; i++) {
            if (vertices[i].y >= surfaceHeight) {
                surfaceVertices.Add(i);
            }
        }

        return surfaceVertices;
    }

    float SurfaceHeight(Vector3[] vertices) {
        float height = vertices[0].y;

        for (int i = 1; i < vertices.Length; i++) {
            if (vertices[i].y > height) {
                height = vertices[i].y;
            }
        }

        return height - 0.2f;
    }

    void MakeNoise() {
        Vector3[] vertices = mf.mesh.vertices;
        for (int i = 0; i < surfaceIndices.Count; i++) {
            Vector3 vertex = transform.TransformPoint(vertices[surfaceIndices[i]]);
            vertices[surfaceIndices[i]].y = surfaceHeight + CalculateHeight(vertex.x, vertex.z) * power;
        }
        mf.mesh.vertices = vertices;
    }

    float CalculateHeight(float x, float z) {
        float xCoord = x * scale + xOffset;
        float zCoord = z * scale + zOffset;

        return Mathf.PerlinNoise(xCoord, zCoord);
    }
}
