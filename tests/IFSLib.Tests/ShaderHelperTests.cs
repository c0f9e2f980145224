/*
 * Checks that ShaderHelper builds a linked GL program and fills its model-view uniform, each test
 * in a new OpenTK window whose context is made current first, reading the static
 * ShaderProgramHandle afterwards.
 */
using IFSLib;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace IFSLib.Tests
{
    public class ShaderHelperTests
    {
        [Fact]
        public void CreateShaderProgramLinksTheProgramWithBoundAttributes()
        {
            using (GameWindow window = new GameWindow())
            {
                // GL calls act on the current context, so this must precede CreateShaderProgram
                // and every query below.
                window.MakeCurrent();
                ShaderHelper.CreateShaderProgram();
                int program = ShaderHelper.ShaderProgramHandle;

                int linked;
                GL.GetProgram(program, GetProgramParameterName.LinkStatus, out linked);
                Assert.Equal(1, linked);
                // The test fixes exact locations, 0 and 1, not merely valid ones.
                Assert.Equal(0, GL.GetAttribLocation(program, "inPosition"));
                Assert.Equal(1, GL.GetAttribLocation(program, "inColor"));
            }
        }

        [Fact]
        public void SetModelViewMatrixFillsTheUniform()
        {
            using (GameWindow window = new GameWindow())
            {
                window.MakeCurrent();
                ShaderHelper.CreateShaderProgram();
                ShaderHelper.SetModelViewMatrix(Matrix4.CreateTranslation(1f, 2f, 3f));

                float[] values = new float[16];
                int location = GL.GetUniformLocation(ShaderHelper.ShaderProgramHandle, "modelview_matrix");
                GL.GetUniform(ShaderHelper.ShaderProgramHandle, location, values);
                // A translation of (1,2,3) should land in elements 12–14 of the 16 floats read
                // back; the other twelve go unchecked.
                Assert.Equal(new float[] { 1f, 2f, 3f }, new[] { values[12], values[13], values[14] });
            }
        }
    }
}
