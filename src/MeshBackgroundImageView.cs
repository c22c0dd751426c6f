using UnityEngine;

// A simple mesh quad for fullscreen background images.
// Must use an ortho camera and have this attached to an empty gameObject.
public class MeshBackgroundImageView : MonoBehaviour 
{
    public string materialName;
        
    /// <summary>
    /// Runs once before the first frame; the quad is sized from the screen in pixels, so a
    /// resolution change after this point leaves it at the old size.
    /// </summary>
    private void Awake()
    {
        // center the mesh to (0, 0)
        float halfWidth = (float)Screen.width / 2;
        float halfHeight = (float)Screen.height / 2;
        // With the object at (w/2, -h/2) and vertices at plus or minus half the screen size, the
        // quad spans x 0..w and y -h..0 under an ortho camera sized in pixels.
        transform.position = new Vector3(halfWidth, -halfHeight, transform.position.z);
        
        // initialize a the mesh
        MeshFilter mf = gameObject.AddComponent<MeshFilter>();    
        MeshRenderer mr = gameObject.AddComponent<MeshRenderer>();        
        mr.castShadows = false;
        mr.receiveShadows = false;
        // Load the material using Resources.Load and assign it to the mesh
        mr.renderer.sharedMaterial = (Material)Resources.Load(materialName, typeof(Material)); 
        // Clear drops any existing data so the arrays below are assigned into an empty mesh.
        Mesh m = mf.mesh;        
        m.Clear(); 
        
        // Setup vertices
        Vector3[] newVertices = new Vector3[] {
            new Vector3(-halfWidth, halfHeight, 0.0f),
            new Vector3(halfWidth, halfHeight, 0.0f),
            new Vector3(-halfWidth, -halfHeight, 0.0f),
            new Vector3(halfWidth, -halfHeight, 0.0f),            
        };        
        
        // Setup UV
        Vector2[] newUVs = new Vector2[] {
            new Vector2(0, 1),
            new Vector2(1, 1),      
            new Vector2(0, 0),
            new Vector2(1, 0),
        };
        
        // Setup triangle indices
        int[] newTriangles = new int[] { 
            0, 1, 2,
            3, 2, 1,           
        };
                
        // Vertices go in before triangles, because Unity rejects triangle indices that point past
        // the current vertex count.
        m.vertices = newVertices;
        m.uv = newUVs;        
        m.triangles = newTriangles;        
        // Bounds are recalculated from the new vertices so the quad is not culled with stale
        // bounds.
        m.RecalculateBounds();
    }
}
