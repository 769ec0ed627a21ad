/*
 * Rewrites a mesh's UVs from a rotation, offset and scale set in the inspector. Awake snapshots
 * the original UVs, and RotateUV rebuilds from that snapshot so repeated changes don't compound;
 * Update reruns it only when a public value differs from the copy cached at the last rebuild.
 */
using System;
using UnityEngine;



public class UVManipulate : MonoBehaviour
{
    public Vector2 UVOffset;

    public Vector2 UVScaleOffset = new Vector2(1f, 1f);

    public float Rotation;

    private Vector2[] origUV;

    private float m_rotation;

    private Vector2 m_uvoffset;

    private Vector2 m_uvscaleoffset;

    private Mesh m_mesh;

    private bool m_rotateUVChange;

    private bool m_offsetUVChange;

    private bool m_scaleUVChange;

    public UVManipulate()
    {
    }

    private void Update()
    {
        if (m_rotation != Rotation)
        {
            m_rotateUVChange = true;
        }

        if (!m_uvoffset.Equals(UVOffset))
        {
            m_offsetUVChange = true;
        }

        if (!m_uvscaleoffset.Equals(UVScaleOffset))
        {
            m_scaleUVChange = true;
        }

        if (m_rotateUVChange || m_offsetUVChange || m_scaleUVChange)
        {
            RotateUV();
            m_rotateUVChange = false;
            m_offsetUVChange = false;
            m_scaleUVChange = false;
        }
    }

    private void Awake()
    {
        m_mesh = new Mesh();
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        if (null != meshFilter)
        {
            // MeshFilter.mesh gives this object its own mesh instance, so other users of the
            // shared mesh are unaffected; without a MeshFilter the new empty mesh has no UVs and
            // RotateUV changes nothing.
            m_mesh = meshFilter.mesh;
            origUV = m_mesh.uv;
            RotateUV();
        }
    }

    private void RotateUV()
    {
        Vector2[] uvs = m_mesh.uv;
        for (int i = 0; i < uvs.Length; i++)
        {
            Quaternion rotation = Quaternion.Euler(0f, 0f, Rotation);
            // Rotates each UV about (0,0), then adds the offset, then scales, so the offset is
            // scaled too: UV (1,0) at 90 degrees becomes (0,1), offset (0.5,0) makes (0.5,1), and
            // scale (2,1) makes (1,1).
            uvs[i] = rotation * origUV[i];
            uvs[i] += UVOffset;
            uvs[i].x = uvs[i].x * UVScaleOffset.x;
            uvs[i].y = uvs[i].y * UVScaleOffset.y;
        }

        m_mesh.uv = uvs;
        m_rotation = Rotation;
        m_uvoffset = UVOffset;
        m_uvscaleoffset = UVScaleOffset;
    }
}
