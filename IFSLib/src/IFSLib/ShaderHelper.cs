/*
 * Compiles and links one shared shader program that transforms positions by a modelview uniform
 * and colours each primitive flatly, then leaves that program active. CreateShaderProgram must run
 * with a current OpenGL context before SetModelViewMatrix, which writes into whichever program is
 * in use.
 */
using OpenTK.Graphics.OpenGL;
using OpenTK;

namespace IFSLib
{
    public static class ShaderHelper
    {
        private static int vertexShaderHandle, fragmentShaderHandle;
        private static int shaderProgramHandle;

        public static int ShaderProgramHandle
        {
            get { return ShaderHelper.shaderProgramHandle; }
        }

        /// <summary>
        /// The flat output means a primitive takes its provoking vertex's colour instead of a blend
        /// across its vertices.
        /// </summary>
        private static string vertexShaderCode =
            @"#version 140
        
        uniform mat4 modelview_matrix; 
        in vec4 inPosition;
        in vec3 inColor;
        flat out vec3 outColor;
        void main(void)
            {
              gl_Position = modelview_matrix * inPosition ;
              outColor = inColor;
			}
        ";

        /// <summary>
        /// Pure black (0, 0, 0) is replaced by white; any other colour passes through fully opaque.
        /// </summary>
        private static string fragmentShaderCode =
        @"#version 140
            
            flat in vec3 outColor;

            void main(void)
            {
                if(outColor.x == 0 && outColor.y == 0 && outColor.z == 0)
                 gl_FragColor = vec4(1.0,1.0,1.0,1.0);
                else
                 gl_FragColor = vec4(outColor,1.0);
            }
            ";


        public static void CreateShaderProgram()
        {
            vertexShaderHandle = GL.CreateShader(ShaderType.VertexShader);
            fragmentShaderHandle = GL.CreateShader(ShaderType.FragmentShader);


            GL.ShaderSource(vertexShaderHandle, vertexShaderCode);
            GL.CompileShader(vertexShaderHandle);

            GL.ShaderSource(fragmentShaderHandle, fragmentShaderCode);
            GL.CompileShader(fragmentShaderHandle);

            shaderProgramHandle = GL.CreateProgram();
            // Attribute locations must be bound before linking to take effect; 0 and 1 match the
            // indices the IFS classes use for position and colour.
            GL.BindAttribLocation(shaderProgramHandle, 0, "inPosition");
            GL.BindAttribLocation(shaderProgramHandle, 1, "inColor");
            GL.AttachShader(shaderProgramHandle, vertexShaderHandle);
            GL.AttachShader(shaderProgramHandle, fragmentShaderHandle);
            GL.LinkProgram(shaderProgramHandle);

            GL.UseProgram(shaderProgramHandle);
        }

        public static void SetModelViewMatrix(Matrix4 matrix)
        {
            // The location is looked up again on every call; the uniform goes to the currently
            // active program.
            int location = GL.GetUniformLocation(shaderProgramHandle, "modelview_matrix");
            GL.UniformMatrix4(location, false, ref matrix);
        }
    }
}
