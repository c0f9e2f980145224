/*
 * Turns an Ifs description into per-map transforms, cumulative probability intervals and colours,
 * which subclasses read to build their own geometry. It also draws the fixed point of each map as
 * a large coloured dot. GenerateTransformsAndBuffers must run before Draw or DrawFixpoints, with a
 * current OpenGL context, because it rebuilds the shared lists and uploads the fixpoint buffers.
 * Vertex attribute 0 carries homogeneous positions and attribute 1 carries RGB colours, matching
 * the locations ShaderHelper binds. Dispose releases the GL objects this class owns, and
 * subclasses chain to it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OpenTK;
using OpenTK.Graphics.OpenGL;

namespace IFSLib
{
    public abstract class AbstractIFS : IDisposable
    {
        private int fixpointBuffer = -1, fixpointColorBuffer = -1;
        private int fixpointBufferLen = 0;
        /// <summary>
        /// Filled only during generateFixpoints and emptied again once uploaded; the GPU buffer is
        /// the lasting copy.
        /// </summary>
        private List<Vector4> fixpoints = new List<Vector4>();
        protected List<Vector3> colors = new List<Vector3>();
        private Ifs system = null;

        // Tiefensuche nach Fixpunkt beschränken
        private const int maxfixpointIter = 1000;
        /// <summary>
        /// One entry per map, holding the start and end of its share of the unit interval; for
        /// example, P values 0.5, 0.3 and 0.2 give (0, 0.5), (0.5, 0.8) and (0.8, 1.0).
        /// </summary>
        protected List<Vector2> probabilities = new List<Vector2>();

        protected List<Matrix4> transforms;

        private int varrayId = -1;

        public abstract void Draw();
		
		public Ifs System
		{
			get { return system;}
			set { system = value;}
		}
		
		public string SystemName
		{
			// Requires System to be set, since the name is read straight off it.
			get {return system.Name;}
		}

        public virtual void GenerateTransformsAndBuffers()
        {
            if (system != null)
            {
                // New lists are created rather than cleared, so each call fully replaces the
                // previous maps, intervals and colours.
                probabilities = new List<Vector2>();
                transforms = new List<Matrix4>();
                colors = new List<Vector3>();

                float lastProb = 0.0f;
                for (int i = 0; i < this.System.Matrices.Length; i++)
                {
                    IfsMatrix m = this.System.Matrices[i];
                    // Writes the affine map row by row and transposes it so that, with OpenTK's
                    // row-vector Vector4.Transform, a point (x, y, 0, 1) maps to (A x + B y + E, C
                    // x + D y + F, 0, 1).
                    transforms.Add(Matrix4.Transpose(new Matrix4(m.A, m.B, 0f, m.E, m.C, m.D, 0f, m.F, 0f, 0f, 0f, 0f, 0f, 0f, 0f, 1f)));
                    float higherProb = lastProb + m.P;
                    probabilities.Add(new Vector2(lastProb, higherProb));
                    lastProb = higherProb;
                    // Byte channels are scaled into 0..1 for the float colour attribute.
                    colors.Add(new Vector3(m.MatrixColor.R/255f, m.MatrixColor.G/255f, m.MatrixColor.B/255f));
                }

                // Needs transforms already filled, since it loops over their count.
                generateFixpoints();
            }
        }

        private void generateFixpoints()
        {
            if (system != null)
            {
                for (int i = 0; i < transforms.Count; i++)
                {
                    // Index i pairs each fixpoint with colors[i] in the colour buffer, so both
                    // buffers hold one entry per map.
                    fixpoints.Add(fixPointGauss(this.System.Matrices[i]));
                }
                generateFixpointBuffer();
                fixpoints = new List<Vector4>();
            }
        }

        private void generateFixpointBuffer()
        {        

            // The vertex array is recreated on every regeneration so the attribute setup below is
            // recorded into a fresh object.
            GL.DeleteVertexArrays(1, ref varrayId);
            GL.GenVertexArrays(1, out varrayId);
            GL.BindVertexArray(varrayId);

            if (fixpointBuffer != -1)
                GL.DeleteBuffers(1, ref fixpointBuffer);
            if (fixpointColorBuffer != -1)
                GL.DeleteBuffers(1, ref fixpointColorBuffer);

            GL.EnableVertexAttribArray(0);
            GL.EnableVertexAttribArray(1);
            GL.GenBuffers(1, out fixpointBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, fixpointBuffer);
            // The pointer is recorded against the buffer bound just above; attribute 0 reads four
            // floats per fixpoint.
            GL.VertexAttribPointer(0, 4, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector4>(BufferTarget.ArrayBuffer, (IntPtr)(fixpoints.Count * Vector4.SizeInBytes), fixpoints.ToArray(), BufferUsageHint.StaticDraw);
            GL.GenBuffers(1, out fixpointColorBuffer);
            GL.BindBuffer(BufferTarget.ArrayBuffer, fixpointColorBuffer);
            GL.VertexAttribPointer(1, 3, VertexAttribPointerType.Float, false, 0, 0);
            GL.BufferData<Vector3>(BufferTarget.ArrayBuffer, (IntPtr)(colors.Count * Vector3.SizeInBytes), colors.ToArray(), BufferUsageHint.StaticDraw);
            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);

            // Stored because the list is cleared after upload; DrawFixpoints uses it as the vertex
            // count and skips drawing at zero.
            fixpointBufferLen = fixpoints.Count;
            
            GL.BindVertexArray(0);
        }

        public void DrawFixpoints()
        {
            if (fixpointBufferLen != 0)
            {
                GL.BindVertexArray(varrayId);
                // Enlarged only for this draw and reset to 1 afterwards, so other point drawing
                // keeps the default size.
                GL.PointSize(8.0f);
                GL.DrawArrays(BeginMode.Points, 0, fixpointBufferLen);
                GL.PointSize(1.0f);
                GL.BindVertexArray(0);
            }
        }

        private Vector4 fixedPointIteration(Matrix4 transform)
        {
            Vector4 start = new Vector4(1f,1f,0f,1f);
            for (int i = 0; i < maxfixpointIter; i++)
            {
                start = Vector4.Transform(start, transform);
            }
            
            return start;
        }

        private Vector4 fixPointGauss(IfsMatrix transform)
        {
            // Solves (A-1)x + B y = -E and C x + (D-1)y = -F, the condition for the map to leave
            // (x, y) unchanged; for example, A = D = 0.5, B = C = 0 and E = F = 0.5 give -0.5x =
            // -0.5, so the fixpoint is (1, 1).
            try
            {
                float[,] mat = new float[2, 3];
                mat[0, 0] = transform.A - 1f;
                mat[0, 1] = transform.B;
                mat[0, 2] = -transform.E;

                mat[1, 0] = transform.C;
                mat[1, 1] = transform.D - 1f;
                mat[1, 2] = -transform.F;

                bool success = LinearEquationSolver.Solve(mat);

                // On success the solver leaves the solution in column 2; a singular system, or any
                // exception, yields the zero vector instead.
                if (success)
                    return new Vector4(mat[0, 2], mat[1, 2], 0f, 1f);
                else
                    return new Vector4(0f, 0f, 0f, 0f);
            }
            catch
            {
                return new Vector4(0f, 0f, 0f, 0f);
            }
        }
        #region IDisposable Members

        public virtual void Dispose()
        {
            // Compared against -1 so buffers that were never created are skipped.
            if (fixpointBuffer != -1)
                GL.DeleteBuffers(1, ref fixpointBuffer);
            if (fixpointColorBuffer != -1)
                GL.DeleteBuffers(1, ref fixpointColorBuffer);
            GL.DeleteVertexArrays(1, ref varrayId);
        }

        #endregion
    }
}
