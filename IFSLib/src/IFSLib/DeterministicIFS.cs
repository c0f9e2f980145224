/*
 * Builds a deterministic IFS picture by applying every sequence of maxCount maps to a polygon and
 * drawing each resulting copy as a closed outline. GenerateTransformsAndBuffers first lets the
 * base rebuild the transforms and colours. It then rejects depths whose vertex count would pass
 * the limit, recursively composes the matrices, and uploads positions and per-vertex colours into
 * one vertex array. Draw walks that buffer one polygon-sized slice at a time. Polygon and System
 * must both be set before generating or drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace IFSLib
{
    public class DeterministicIFS : AbstractIFS
    {
        // schaffen wir da so nicht als double anzusehen :)
        private const double maxPoints = 4000000;
        /// <summary>
        /// Recursion depth; 0 emits the untransformed polygon once.
        /// </summary>
        private int maxCount = 0;

        public int MaxCount
        {
            get { return maxCount; }
            set { maxCount = value; }
        }

        /// <summary>
        /// Homogeneous copy of the polygon's vertices (z 0, w 1), rebuilt whenever Polygon is set.
        /// </summary>
        private OpenTK.Vector4[] polyVertices;

        private Polygon poly;

        public Polygon Polygon
        {
            get { return poly; }
            set
            {
                // Setting expects a non-null polygon, since its vertices are copied immediately.
                poly = value;
                polyVertices = new Vector4[this.Polygon.Vertex.Length];
                for (int i = 0; i < polyVertices.Length; i++)
                {
                    PolygonVertex v = this.Polygon.Vertex[i];
                    polyVertices[i] = new Vector4(v.X, v.Y, 0f, 1f);
                }
            }
        }


        private bool isMemoryLimitExceeded()
        {
            // The vertex count is the number of polygon vertices times the number of matrices
            // raised to maxCount, computed in double so large depths cannot overflow; for example,
            // with 4 vertices and 3 matrices, depth 12 gives 2,125,764 (allowed) and depth 13
            // gives 6,377,292 (rejected).
            double numPolys = poly.Vertex.Length * Math.Pow(this.System.Matrices.Length, maxCount);
            if (numPolys > maxPoints)
                return true;
            return false;
        }

        private int bufferLength = 0;

        // VBO ID
        private int vertexBuffer = -1;
        private int colorBuffer = -1;
        private int vertexAttribArray = -1;

        public override void GenerateTransformsAndBuffers()
        {
            // Must come first, because the recursion reads the transforms and colours this call
            // rebuilds.
            base.GenerateTransformsAndBuffers();
            if (poly == null || this.System == null)
                return;

            // Checked before the old buffers are deleted, so a rejected depth throws and leaves
            // the previous geometry in place.
            if (isMemoryLimitExceeded())
                throw new InvalidOperationException("Polygons exceed memory size, sorry.");

            if (vertexBuffer != -1)
            {
                GL.DeleteBuffers(1, ref vertexBuffer);
                GL.DeleteBuffers(1, ref colorBuffer);
            }

            generateIFSPolygons();
        }

        

        private void generateIFSPolygons()
        {
            List<Vector4> vertices = new List<Vector4>();
            List<Vector3> polyColors = new List<Vector3>();

            if (maxCount > 0)
                recursiveIFSGeneration(Matrix4.Identity, ref vertices, ref polyColors, 0);
            else
                createVertices(Matrix4.Identity, ref vertices, ref polyColors, 0);

            if (vertices.Count > 0)
            {
                GL.DeleteVertexArrays(1, ref vertexAttribArray);
                GL.GenVertexArrays(1, out vertexAttribArray);
                GL.BindVertexArray(vertexAttribArray);
                // Both buffers are built while the new vertex array is bound, so their attribute
                // pointers are recorded in it.
                buildVertexBuffer(ref vertices);
                buildColorBuffer(ref polyColors);
                GL.BindVertexArray(0);
            }
        }

        private void buildColorBuffer(ref List<Vector3> colors)
        {
            GL.GenBuffers(1, out colorBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, colorBuffer);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, (IntPtr)(colors.Count * Vector3.SizeInBytes), colors.ToArray(), BufferUsageHint.StaticDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
        }

        private void recursiveIFSGeneration(Matrix4 transform, ref List<Vector4> vertices, ref List<Vector3> polyColors, int level)
        {
            for (int i = 0; i < transforms.Count; i++)
            {
                // OpenTK multiplies row vectors, so the composed matrix applies the accumulated
                // parent maps first and transforms[i] last.
                Matrix4 newT = Matrix4.Mult(transform, transforms[i]);

                // At the last level each path of map indices becomes one polygon copy; for
                // example, 2 maps with maxCount 2 emit copies for the paths 0-0, 0-1, 1-0 and 1-1,
                // in that order.
                if (level == maxCount - 1)
                    createVertices(newT, ref vertices, ref polyColors, i);
                else
                    recursiveIFSGeneration(newT, ref vertices, ref polyColors, level + 1);
            }
        }

        private void createVertices(Matrix4 transform, ref List<Vector4> vertices, ref List<Vector3> polyColors, int currentTransform)
        {
            for (int i = 0; i < this.Polygon.Vertex.Length; i++)
            {
                Vector4 v = Vector4.Transform(polyVertices[i], transform);
                vertices.Add(v);
                // Every vertex of a copy takes the colour of the map chosen at the deepest level,
                // which keeps the colour list the same length as the vertex list.
                polyColors.Add(colors[currentTransform]);
            }
        }

        private void buildVertexBuffer(ref List<Vector4> vertices)
        {
            GL.GenBuffers(1, out vertexBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector4>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Count * Vector4.SizeInBytes), vertices.ToArray(), BufferUsageHint.StaticDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            // Recorded before the list is replaced; Draw uses it to know how many vertices to
            // slice.
            bufferLength = vertices.Count;
            // Replaces the caller's list through the ref, so the large vertex list can be released
            // after upload.
            vertices = new List<Vector4>();
        }

        public override void Draw()
        {
            if (this.Polygon != null && this.System != null)
            {
                GL.BindVertexArray(vertexAttribArray);
                GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);
                GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 0, 0);
                GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

                // Each copy occupies Vertex.Length consecutive vertices; for example, a 4-vertex
                // polygon with 16 stored vertices draws loops starting at 0, 4, 8 and 12.
                for (int i = 0; i < bufferLength; i += this.Polygon.Vertex.Length)
                {
                    GL.DrawArrays(BeginMode.LineLoop, i, this.Polygon.Vertex.Length);
                }
                GL.BindVertexArray(0);
            }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            // The buffers and the vertex array exist only after a generation; the base then frees
            // the fixpoint objects.
            if (vertexBuffer != -1)
            {
                GL.DeleteBuffers(1, ref vertexBuffer);
                GL.DeleteBuffers(1, ref colorBuffer);
                GL.DeleteVertexArrays(1, ref vertexAttribArray);
            }
            base.Dispose();
        }

        #endregion
    }
}
