/*
 * Combines the meshes of the listed MeshFilters into one mesh drawn by a SkinnedMeshRenderer added
 * to this object; when the list is empty, every MeshFilter under this object is used. Each source
 * transform becomes a bone, so every piece keeps following its own object after the merge. Sizes
 * are counted in a first pass and the data copied in a second, after which each source
 * MeshRenderer is disabled.
 */
using UnityEngine;

public class MeshMerger : MonoBehaviour {
    public MeshFilter[] meshFilters;
    public Material material;
void Start () {

        // GetComponentsInChildren also returns a MeshFilter on this object itself, which is merged
        // like the others.
        if( meshFilters.Length == 0 ) {
            Component[] children = GetComponentsInChildren(typeof(MeshFilter));
            meshFilters = new MeshFilter[children.Length];
            int k = 0;
            foreach(Component child in children) {
                meshFilters[k++] = child as MeshFilter;
            }
        }

        int numVertices = 0;
        int numIndices = 0;

        foreach ( MeshFilter meshFilter in meshFilters ) {
            numVertices += meshFilter.mesh.vertices.Length;
            numIndices += meshFilter.mesh.triangles.Length;
            // With no material set, the first filter's renderer supplies it.
            if( material == null) {
                material = meshFilter.gameObject.renderer.material;
            }
        }

        Vector3[] vertices = new Vector3[numVertices];
        Vector3[] normals  = new Vector3[numVertices];
        Transform[] bones = new Transform[meshFilters.Length];

        Matrix4x4[] bindPoses = new  Matrix4x4[meshFilters.Length];
        BoneWeight[] boneWeights = new BoneWeight[numVertices];

        int[] ind = new int[numIndices];
        Vector2[] uvs = new Vector2[numVertices];

        int ind_offset = 0;
        int n_offset = 0;
        int ind_pos = 0;
        int uv_offset = 0;
        int bone_offset = 0;

        foreach( MeshFilter meshFilter in meshFilters ) {
            
            foreach( int ind_i in meshFilter.mesh.triangles ) {
                // Indices are shifted by the vertices already copied: if the first mesh has 24
                // vertices, the second mesh's index 0 becomes 24.
                ind[ind_pos++] = ind_i + ind_offset;
            }
            
            bones[bone_offset] = meshFilter.transform;
            // An identity bind pose with untransformed vertices means each vertex is placed by its
            // bone's current transform.
            bindPoses[bone_offset] = Matrix4x4.identity;
            
            foreach( Vector3 v in meshFilter.mesh.vertices) {
                // ind_offset counts the vertices copied so far; each vertex is weighted fully to
                // its own mesh's bone.
                boneWeights[ind_offset].weight0 = 1f;
                boneWeights[ind_offset].boneIndex0 = bone_offset;
                vertices[ind_offset++] = v;
            }
            
            foreach( Vector3 n in meshFilter.mesh.normals) {
                normals[n_offset++] = n;
            }
            
            foreach( Vector2 uv in meshFilter.mesh.uv) {
                uvs[uv_offset++] = uv;
            }
            // A mesh without normals or UVs leaves zeros in their place, so the next mesh's normals
            // and UVs line up with its vertices.
            n_offset = uv_offset = ind_offset;
            
            bone_offset += 1;

            MeshRenderer oldRenderer = (MeshRenderer) meshFilter.gameObject.GetComponent(typeof(MeshRenderer));
            if( oldRenderer != null) {
                oldRenderer.enabled = false;
            }
        }

        Mesh mesh   = new Mesh();
        mesh.name = base.gameObject.name;
        mesh.vertices = vertices;
        mesh.normals  = normals;
        mesh.boneWeights = boneWeights;
        mesh.uv     = uvs;
        mesh.triangles = ind;
        mesh.bindposes = bindPoses;

        // An object holds one renderer, so a mesh renderer on this object itself gives way.
        if (renderer) DestroyImmediate(renderer);
        SkinnedMeshRenderer meshRenderer = (SkinnedMeshRenderer) base.gameObject.AddComponent(typeof(SkinnedMeshRenderer));
        meshRenderer.sharedMesh = mesh;
        meshRenderer.bones = bones;
        // The material is set after the skinned renderer has been added, so it lands on the new
        // renderer.
        renderer.material = material;
    }
}
