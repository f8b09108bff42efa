using UnityEngine;

public class PlanetMesh : MonoBehaviour {

    // A filled disc in one colour: a centre vertex and a fan of segments around it, clockwise
    // from the top.
    public void Create(float radius, int segments, Color colour) {
        Vector3[] vertices = new Vector3[segments + 1];
        Color[] colours = new Color[segments + 1];
        int[] triangles = new int[segments * 3];
        colours[0] = colour;
        for (int i = 0; i < segments; ++i) {
            float angle = (2 * Mathf.PI) * i / segments;
            vertices[i + 1] = new Vector3(Mathf.Sin(angle), Mathf.Cos(angle), 0) * radius;
            colours[i + 1] = colour;
            triangles[i * 3 + 1] = i + 1;
            triangles[i * 3 + 2] = (i + 1) % segments + 1;
        }
        Mesh mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.colors = colours;
        mesh.triangles = triangles;
        GetComponent<MeshFilter>().mesh = mesh;
    }
}
