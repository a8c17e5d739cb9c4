/*
 * Builds a UI mesh for a rectangle with rounded corners and, on each rebuild, a second mesh of the
 * same outline that it hands to a MeshFilter. Setting Radius marks the vertices dirty, which makes
 * Unity call OnPopulateMesh. That method works out the two outer corners from the RectTransform's
 * rect and pivot. It then builds three rectangles and four triangle fans into the VertexHelper.
 * Finally it passes the same corners and radius to CreateShadowMesh, which builds its own
 * 92-vertex mesh and replaces the previous one. Both meshes are built with hard-coded index ranges
 * that assume 20 points per corner.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuanoNix.UI.Components
{
    /// <summary>
    /// Graphic component for drawing a rectangle with round corners.
    /// </summary>
    [ExecuteInEditMode]
    public class RoundRectGraphic : Graphic
    {
        /// <summary>
        /// Number of interior arc points per corner. The divisor 21 (one more than this), the index
        /// ranges 12-31, 32-51, 52-71 and 72-91, the vertex count 92 and the 94-triangle array are
        /// all written out for 20, so changing this value alone breaks both meshes.
        /// </summary>
        private const int CornerPoints = 20;

        public float Radius
        {
            get
            {
                return _radius;
            }
            set
            {
                _radius = value;
                // Marks the graphic for rebuild, so the next canvas update runs OnPopulateMesh
                // with the new radius and regenerates the shadow mesh too.
                SetVerticesDirty();
            }
        }

        [SerializeField]
        private float _radius;

        /// <summary>
        /// Receives the shadow mesh on every rebuild, so it must be assigned for OnPopulateMesh to
        /// finish.
        /// </summary>
        [SerializeField]
        private MeshFilter _meshFilter;

        /// <summary>
        /// Shadow mesh made by the last rebuild, destroyed when the next one replaces it.
        /// </summary>
        private Mesh _shadowMesh;

        /// <summary>
        /// Tesselates mesh to build round corner rectangle.
        /// </summary>
        /// <param name="vh">Vertex helper instance</param>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            // Vertices 0-3 form a full-width band between y = corner1.y + r and corner2.y - r, 4-7
            // a strip along the top edge, and 8-11 a strip along the bottom edge. This leaves four
            // r-by-r corner squares that the fans fill, and the pieces only stay apart while 2r
            // fits in both width and height.
            Vector2 corner1 = Vector2.zero;
            Vector2 corner2 = Vector2.zero;

            corner1.x = 0f;
            corner1.y = 0f;
            corner2.x = 1f;
            corner2.y = 1f;

            //NOTE: convert corner1 and corner2 from px to coordinates referenced to rect transform center
            //NOTE: use also pivot variable to change rect anchor point
            corner1.x -= rectTransform.pivot.x;
            // Example: pivot (0.5, 0.5) and a 200x100 rect give corner1 (-100, -50) and corner2
            // (100, 50). Pivot (0, 0) gives (0, 0) and (200, 100), so the shape always covers the
            // rect whatever the pivot.
            corner1.y -= rectTransform.pivot.y;
            corner2.x -= rectTransform.pivot.x;
            corner2.y -= rectTransform.pivot.y;
            corner1.x *= this.rectTransform.rect.width;
            corner1.y *= this.rectTransform.rect.height;
            corner2.x *= this.rectTransform.rect.width;
            corner2.y *= this.rectTransform.rect.height;

            //make sure we are starting from a clean mesh
            vh.Clear();

            //primitive variable used to create vertices
            UIVertex vertex = UIVertex.simpleVert;

            //vertex 0
            vertex.position = new Vector2(corner1.x, corner1.y + _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 1
            vertex.position = new Vector2(corner1.x, corner2.y - _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 2
            vertex.position = new Vector2(corner2.x, corner2.y - _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 3
            vertex.position = new Vector2(corner2.x, corner1.y + _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 4
            vertex.position = new Vector2(corner1.x + _radius, corner2.y - _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 5
            vertex.position = new Vector2(corner1.x + _radius, corner2.y);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 6
            vertex.position = new Vector2(corner2.x - _radius, corner2.y);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 7
            vertex.position = new Vector2(corner2.x - _radius, corner2.y - _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 8
            vertex.position = new Vector2(corner1.x + _radius, corner1.y + _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 9
            vertex.position = new Vector2(corner1.x + _radius, corner1.y);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 10
            vertex.position = new Vector2(corner2.x - _radius, corner1.y);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 11
            vertex.position = new Vector2(corner2.x - _radius, corner1.y + _radius);
            vertex.color = color;
            vh.AddVert(vertex);

            //vertex 12-31  corner 1 (tesselation)
            for (int i = 1; i <= CornerPoints; i++)
            {
                // Arc around vertex 8 in the bottom-left corner. For i from 1 to 20 the angle runs
                // from just past -π/2 (straight down, toward vertex 9) to just short of -π (left,
                // toward vertex 0), for example -(π/2)(22/21) ≈ -1.645 rad at i = 1. The end
                // points are left out because vertices 9 and 0 already sit there.
                float angle = -(Mathf.PI / 2f) * (1f + i / 21f);
                vertex.position = new Vector2(corner1.x + _radius + Mathf.Cos(angle) * _radius, corner1.y + _radius + Mathf.Sin(angle) * _radius);
                vertex.color = color;
                vh.AddVert(vertex);
            }

            //vertex 32-51  corner 2 (tesselation)
            for (int j = 1; j <= CornerPoints; j++)
            {
                // Arc around vertex 11 in the bottom-right corner, from just below angle 0 (vertex
                // 3's side) to just above -π/2 (vertex 10's side).
                float angle = -(Mathf.PI / 2f) * (j / 21f);
                vertex.position = new Vector2(corner2.x - _radius + Mathf.Cos(angle) * _radius, corner1.y + _radius + Mathf.Sin(angle) * _radius);
                vertex.color = color;
                vh.AddVert(vertex);
            }

            //vertex 52-71   corner 3 (tesselation)
            for (int i = 1; i <= CornerPoints; i++)
            {
                // Arc around vertex 4 in the top-left corner, between π/2 (vertex 5) and π (vertex
                // 1).
                float angle = (Mathf.PI / 2f) * (1f + i / 21f);
                vertex.position = new Vector2(corner1.x + _radius + Mathf.Cos(angle) * _radius, corner2.y - _radius + Mathf.Sin(angle) * _radius);
                vertex.color = color;
                vh.AddVert(vertex);
            }

            //vertex 72-91  corner 4 (tesselation)
            for (int j = 1; j <= CornerPoints; j++)
            {
                // Arc around vertex 7 in the top-right corner, between 0 (vertex 2) and π/2
                // (vertex 6).
                float angle = (Mathf.PI / 2f) * (j / 21f);
                vertex.position = new Vector2(corner2.x - _radius + Mathf.Cos(angle) * _radius, corner2.y - _radius + Mathf.Sin(angle) * _radius);
                vertex.color = color;
                vh.AddVert(vertex);
            }

            //now link to construct the mesh
            vh.AddTriangle(0, 1, 2);
            // These six triangles, two per rectangle, cover the middle band and the top and bottom
            // strips.
            vh.AddTriangle(2, 3, 0);
            vh.AddTriangle(4, 5, 6);
            vh.AddTriangle(6, 7, 4);
            vh.AddTriangle(8, 9, 10);
            vh.AddTriangle(10, 11, 8);

            //corner 1 tesselation
            for (int i = 12; i < 31; i++)
            {
                // A fan from the corner center 8 joins each pair of neighbouring arc points,
                // giving 19 triangles for 20 points.
                vh.AddTriangle(8, i, i + 1);
            }
            // The two end triangles join the first and last arc points to the straight-edge
            // vertices 9 and 0. Each corner then has 21 triangles and meets the strips without a
            // gap.
            vh.AddTriangle(8, 9, 12);
            vh.AddTriangle(8, 0, 31);

            //corner 2 tesselation
            for (int j = 32; j < 51; j++)
            {
                // Same fan around center 11, closed by vertices 3 and 10.
                vh.AddTriangle(11, j, j + 1);
            }
            vh.AddTriangle(11, 3, 32);
            vh.AddTriangle(11, 10, 51);

            //corner 4 tesselation
            for (int i = 52; i < 71; i++)
            {
                // Same fan around center 4, closed by vertices 5 and 1.
                vh.AddTriangle(4, i, i + 1);
            }
            vh.AddTriangle(4, 5, 52);
            vh.AddTriangle(4, 1, 71);

            //corner 3 tesselation
            for (int k = 72; k < 91; k++)
            {
                // Same fan around center 7, closed by vertices 2 and 6.
                vh.AddTriangle(7, k, k + 1);
            }
            vh.AddTriangle(7, 2, 72);
            vh.AddTriangle(7, 6, 91);

            // Each rebuild allocates a new Mesh, so the previous one is destroyed first to keep
            // only one alive. DestroyImmediate is used because ExecuteInEditMode makes this run in
            // the editor too, where Destroy cannot be called.
            if (_shadowMesh != null) DestroyImmediate(_shadowMesh);
            // The shadow gets the same corners and radius, so its outline matches the visible
            // graphic.
            _meshFilter.mesh = _shadowMesh = CreateShadowMesh(corner1, corner2, _radius);
        }

        /// <summary>
        /// Builds the shadow quad mesh
        /// </summary>
        private Mesh CreateShadowMesh(Vector2 corner1, Vector2 corner2, float radius)
        {
            // 12 straight-edge and center vertices plus 4 × CornerPoints arc points.
            int vertexCount = 92;
            Mesh m = new Mesh();
            Vector3[] vertices = new Vector3[vertexCount];
            // Layout: 0 and 1 lie on the top edge, 4 and 5 on the left edge, 7 and 8 on the right
            // edge, and 10 and 11 on the bottom edge. Vertices 2, 3, 6 and 9 are the inner corner
            // points that serve as arc centers.
            vertices[0] = new Vector3(corner1.x + radius, corner2.y, 0);
            vertices[1] = new Vector3(corner2.x - radius, corner2.y, 0);
            vertices[2] = new Vector3(corner1.x + radius, corner2.y - radius, 0);
            vertices[3] = new Vector3(corner2.x - radius, corner2.y - radius, 0);
            vertices[4] = new Vector3(corner1.x, corner2.y - radius, 0);
            vertices[5] = new Vector3(corner1.x, corner1.y + radius, 0);
            vertices[6] = new Vector3(corner1.x + radius, corner1.y + radius, 0);
            vertices[7] = new Vector3(corner2.x, corner2.y - radius, 0);
            vertices[8] = new Vector3(corner2.x, corner1.y + radius, 0);
            vertices[9] = new Vector3(corner2.x - radius, corner1.y + radius, 0);
            vertices[10] = new Vector3(corner1.x + radius, corner1.y, 0);
            vertices[11] = new Vector3(corner2.x - radius, corner1.y, 0);
            // 10 triangles for five rectangles (top, left, center, right, bottom) plus 21 per
            // corner make 94. The last index written is 32 + 189 + 60 = 281, the final slot of the
            // 282.
            int[] triangles = new int[3 * 94];
            // Indices 0-29 are the five rectangles, two triangles each, built on the twelve
            // vertices above.
            triangles[0] = 2;
            triangles[1] = 0;
            triangles[2] = 1;
            triangles[3] = 1;
            triangles[4] = 3;
            triangles[5] = 2;
            triangles[6] = 5;
            triangles[7] = 4;
            triangles[8] = 2;
            triangles[9] = 2;
            triangles[10] = 6;
            triangles[11] = 5;
            triangles[12] = 6;
            triangles[13] = 2;
            triangles[14] = 3;
            triangles[15] = 3;
            triangles[16] = 9;
            triangles[17] = 6;
            triangles[18] = 9;
            triangles[19] = 3;
            triangles[20] = 7;
            triangles[21] = 7;
            triangles[22] = 8;
            triangles[23] = 9;
            triangles[24] = 10;
            triangles[25] = 6;
            triangles[26] = 9;
            triangles[27] = 9;
            triangles[28] = 11;
            triangles[29] = 10;

            float halfPi = Mathf.PI / 2f;

            // corner 1 tesselation
            int triangleCenterVertex = 2;
            // Holds the previous rim point so each new triangle joins onto it. It starts at 0, the
            // top-edge point at angle π/2 from center 2.
            int triangleVertex1 = 0;
            int vertexIndex = 0;
            int i;
            for (i = 0; i < CornerPoints; i++)
            {
                // Example: i = 0 gives π/2 + π/42 and i = 19 gives π/2 + 20π/42. The next step
                // would reach π, where vertex 4 already lies.
                float angle = halfPi + (halfPi / 21f) * (i + 1);
                vertexIndex = 12 + i;
                vertices[vertexIndex] = new Vector3(corner1.x + radius + Mathf.Cos(angle) * radius, corner2.y - radius + Mathf.Sin(angle) * radius, 0f);
                // Each triangle is (previous rim point, center, new rim point) and fills three
                // slots from 30 + 3i.
                triangles[30 + (i * 3)] = triangleVertex1;
                triangles[31 + (i * 3)] = triangleCenterVertex;
                triangles[32 + (i * 3)] = vertexIndex;
                triangleVertex1 = vertexIndex;
            }
            // After the loop i equals CornerPoints, so this writes the 21st triangle, closing the
            // fan onto the arc's other end.
            triangles[30 + (i * 3)] = triangleVertex1;
            triangles[31 + (i * 3)] = triangleCenterVertex;
            triangles[32 + (i * 3)] = 4;

            // corner 2 tesselation
            triangleCenterVertex = 6;
            // Bottom-left corner around center 6, from vertex 5 at angle π to vertex 10 at 3π/2.
            // Its block starts at 93 = 30 + 63, since each corner takes 21 triangles, or 63
            // indices.
            triangleVertex1 = 5;
            for (i = 0; i < CornerPoints; i++)
            {
                float angle = Mathf.PI + (halfPi / 21f) * (i + 1);
                vertexIndex = 32 + i;
                vertices[vertexIndex] = new Vector3(corner1.x + radius + Mathf.Cos(angle) * radius, corner1.y + radius + Mathf.Sin(angle) * radius, 0f);
                triangles[30 + 63 + (i * 3)] = triangleVertex1;
                triangles[31 + 63 + (i * 3)] = triangleCenterVertex;
                triangles[32 + 63 + (i * 3)] = vertexIndex;
                triangleVertex1 = vertexIndex;
            }
            // Closes this fan onto vertex 10, the bottom-edge point at angle 3π/2.
            triangles[30 + 63 + (i * 3)] = triangleVertex1;
            triangles[31 + 63 + (i * 3)] = triangleCenterVertex;
            triangles[32 + 63 + (i * 3)] = 10;

            // corner 3 tesselation
            triangleCenterVertex = 9;
            // Bottom-right corner around center 9, from vertex 11 at 3π/2 to vertex 8 at 2π,
            // written from index 156.
            triangleVertex1 = 11;
            for (i = 0; i < CornerPoints; i++)
            {
                float angle = 3 * halfPi + (halfPi / 21f) * (i + 1);
                vertexIndex = 52 + i;
                vertices[vertexIndex] = new Vector3(corner2.x - radius + Mathf.Cos(angle) * radius, corner1.y + radius + Mathf.Sin(angle) * radius, 0f);
                triangles[30 + 126 + (i * 3)] = triangleVertex1;
                triangles[31 + 126 + (i * 3)] = triangleCenterVertex;
                triangles[32 + 126 + (i * 3)] = vertexIndex;
                triangleVertex1 = vertexIndex;
            }
            triangles[30 + 126 + (i * 3)] = triangleVertex1;
            triangles[31 + 126 + (i * 3)] = triangleCenterVertex;
            triangles[32 + 126 + (i * 3)] = 8;

            // corner 4 tesselation
            triangleCenterVertex = 3;
            // Top-right corner around center 3, from vertex 7 at angle 0 to vertex 1 at π/2,
            // written from index 219.
            triangleVertex1 = 7;
            for (i = 0; i < CornerPoints; i++)
            {
                float angle = (halfPi / 21f) * (i + 1);
                vertexIndex = 72 + i;
                vertices[vertexIndex] = new Vector3(corner2.x - radius + Mathf.Cos(angle) * radius, corner2.y - radius + Mathf.Sin(angle) * radius, 0f);
                triangles[30 + 189 + (i * 3)] = triangleVertex1;
                triangles[31 + 189 + (i * 3)] = triangleCenterVertex;
                triangles[32 + 189 + (i * 3)] = vertexIndex;
                triangleVertex1 = vertexIndex;
            }
            triangles[30 + 189 + (i * 3)] = triangleVertex1;
            triangles[31 + 189 + (i * 3)] = triangleCenterVertex;
            triangles[32 + 189 + (i * 3)] = 1;

            m.vertices = vertices;
            m.triangles = triangles;
            // One normal per vertex, all pointing along negative Z. The array must be as long as
            // vertices for the assignment to the mesh to match.
            Vector3[] normals = new Vector3[vertexCount];
            for (i = 0; i < normals.Length; i++)
            {
                normals[i] = -Vector3.forward;
            }
            m.normals = normals;

            return m;
        }
    }
}
