/*
 * Replaces the object's shared mesh with a copy whose per-vertex tangents are rebuilt from
 * positions, UVs and normals. Each triangle's texture-space directions are added onto its three
 * vertices. Each vertex's sum is then made perpendicular to its normal, normalized, and given a
 * handedness sign in w.
 */
using UnityEngine;

public class TangentTest : MonoBehaviour
{
    MeshFilter filter;
	
	private void Awake()
	{
		filter = GetComponent<MeshFilter>();
		// Editing a copy leaves the original mesh asset unchanged.
		Mesh mesh = Object.Instantiate(filter.sharedMesh);
		RecalculateTangents(mesh);
		filter.sharedMesh = mesh;
	}
	
	public void RecalculateTangents(Mesh mesh)
	{
	    int vertexCount = mesh.vertices.Length;
	    int triangleCount = mesh.triangles.Length / 3;
	    
	    Vector4[] tangents = new Vector4[vertexCount];
	    Vector3[] tan1 = new Vector3[vertexCount];
	    Vector3[] tan2 = new Vector3[vertexCount];
	    
	    int tri = 0;
	    
	    for (int i = 0; i < triangleCount; i++)
	    {
	        int i1 = mesh.triangles[tri];
	        int i2 = mesh.triangles[tri + 1];
	        int i3 = mesh.triangles[tri + 2];
	        
	        Vector3 v1 = mesh.vertices[i1];
	        Vector3 v2 = mesh.vertices[i2];
	        Vector3 v3 = mesh.vertices[i3];
	        
	        Vector2 w1 = mesh.uv[i1];
	        Vector2 w2 = mesh.uv[i2];
	        Vector2 w3 = mesh.uv[i3];
	        
	        float x1 = v2.x - v1.x;
	        float x2 = v3.x - v1.x;
	        float y1 = v2.y - v1.y;
	        float y2 = v3.y - v1.y;
	        float z1 = v2.z - v1.z;
	        float z2 = v3.z - v1.z;
	        
	        float s1 = w2.x - w1.x;
	        float s2 = w3.x - w1.x;
	        float t1 = w2.y - w1.y;
	        float t2 = w3.y - w1.y;

	        // A triangle whose UVs have zero area adds no direction.
	        float r = s1 * t2 - s2 * t1;
	        r = r == 0f ? 0f : 1f / r;
	        // sdir points along increasing u across the triangle, and tdir along increasing v.
	        Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r);
	        Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r);

	        // Triangles that share a vertex add their directions together, so the result is their
	        // combined direction.
	        tan1[i1] += sdir;
	        tan1[i2] += sdir;
	        tan1[i3] += sdir;
	        
	        tan2[i1] += tdir;
	        tan2[i2] += tdir;
	        tan2[i3] += tdir;

	        tri += 3;
	    }
	    
	    for (int i = 0; i < vertexCount; i++)
	    {
	        Vector3 normal = mesh.normals[i];
	        Vector3 t = tan1[i];
	        
	        // Removing the component along the normal leaves a tangent lying in the surface plane.
	        tangents[i] = (t - normal * Vector3.Dot(normal, t)).normalized;
	        // w is -1 when the v direction opposes cross(normal, tangent), which happens with
	        // mirrored UVs.
	        tangents[i].w = (Vector3.Dot(Vector3.Cross(normal, t), tan2[i]) < 0f) ? -1f : 1f;
	    }
	    
	    mesh.tangents = tangents;
	}
}
