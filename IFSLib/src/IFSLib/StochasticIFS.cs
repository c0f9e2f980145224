/*
 * Draws an IFS with the random iteration method. Each step picks one map by its probability
 * interval, composes it onto a running matrix, and records the starting vertex carried through
 * that matrix as a coloured point. GenerateTransformsAndBuffers deletes the previous buffers, lets
 * the base rebuild the transforms, intervals and colours, then uploads positions and colours into
 * one vertex array that Draw renders as points. A new unseeded Random is created on each call, so
 * each regeneration yields a different point set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace IFSLib
{
    public class StochasticIFS : AbstractIFS
    {
        /// <summary>
        /// Loop bound; because the first ten steps are discarded, a value of 1000 gives 989 points
        /// and any value up to 11 gives none.
        /// </summary>
        private int maxIter = 0;

        public int MaxIterations
        {
            get { return maxIter; }
            set { maxIter = value; }
        }

        /// <summary>
        /// Only the composed matrix changes between steps; this vertex is transformed afresh each
        /// time.
        /// </summary>
        private Vector4 startingVertex = new Vector4(0.5f, 0.5f, 0f, 1f);

        public Vector4 StartingVertex
        {
            get { return startingVertex; }
            set { startingVertex = value; }
        }

        private int vertexBuffer = -1;
        private int vertexAttribArray = -1;
        private int colorBuffer = -1;
        private int bufferLen = 0;

        public override void GenerateTransformsAndBuffers()
        {
            // vorhandene Buffer löschen:
            if (vertexBuffer != -1)
            {
                GL.DeleteBuffers(1, ref vertexBuffer);
                GL.DeleteBuffers(1, ref colorBuffer);
            }

            // Must run before the loop, which reads probabilities, transforms and colors.
            base.GenerateTransformsAndBuffers();

            Matrix4 IFSIteration = Matrix4.Identity;
            Random r = new Random();


            List<Vector4> vertices = new List<Vector4>();
            List<Vector3> pointColors = new List<Vector3>();

            for (int PointIndex = 1; PointIndex < maxIter; PointIndex++)
            {
                float num = (float)r.NextDouble();

                for (int i = 0; i < probabilities.Count; i++)
                {
                    // Intervals are half-open except the last, which also accepts its upper end,
                    // since the float cast can round a draw just below 1 up to 1.0f; if the
                    // intervals sum to less than 1, a draw above the total matches none and that
                    // step adds no point.
                    if ((i < (probabilities.Count - 1) && num >= probabilities[i].X && num < probabilities[i].Y) ||
                        (i == (probabilities.Count - 1) && num >= probabilities[i].X && num <= probabilities[i].Y))
                    {

                        // With OpenTK's row vectors the newly chosen map is applied last, so the
                        // point equals the start vertex run through every chosen map in order.
                        IFSIteration = Matrix4.Mult(IFSIteration, transforms[i]);

                        // The first ten steps are left out so that the points depending most
                        // directly on the starting vertex are not drawn.
                        if (PointIndex > 10)
                        {
                            vertices.Add(Vector4.Transform(startingVertex, IFSIteration));
                            pointColors.Add(colors[i]);
                        }

                        break;
                    }

                }
            }




            GL.DeleteVertexArrays(1, ref vertexAttribArray);
            GL.GenVertexArrays(1, out vertexAttribArray);
            GL.BindVertexArray(vertexAttribArray);

            GL.GenBuffers(1, out vertexBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBuffer);

            GL.EnableVertexAttribArray(0);
            GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector4>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Count * Vector4.SizeInBytes), vertices.ToArray(), BufferUsageHint.StaticDraw);
            bufferLen = vertices.Count;
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.GenBuffers(1, out colorBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            GL.BindBuffer(BufferTarget.ArrayBuffer, colorBuffer);
            GL.EnableVertexAttribArray(1);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 0, 0);
            // Sized from vertices.Count, which equals the colour count because both lists grow
            // together.
            GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, (IntPtr)(vertices.Count * Vector3.SizeInBytes), pointColors.ToArray(), BufferUsageHint.StaticDraw);
            bufferLen = vertices.Count;
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            GL.BindVertexArray(0);
        }

        public override void Draw()
        {
            // Zero when no points were produced or before the first generation.
            if (bufferLen != 0)
            {
                GL.BindVertexArray(vertexAttribArray);
                GL.DrawArrays(BeginMode.Points, 0, bufferLen);
                GL.BindVertexArray(0);
            }
        }

        #region IDisposable Members

        public override void Dispose()
        {
            // Present only after a generation; the base then frees the fixpoint objects.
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
