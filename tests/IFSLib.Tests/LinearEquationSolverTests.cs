/*
 * Checks that LinearEquationSolver.Solve works in place on an augmented n×(n+1) float matrix: it
 * returns true with the solution left in the last column, returns false for singular systems, and
 * throws ArgumentException for null or misshaped input.
 */
using System;
using IFSLib;
using Xunit;

namespace IFSLib.Tests
{
    public class LinearEquationSolverTests
    {
        [Fact]
        public void SolvesTheFixedPointOfOneMap()
        {
            // (A-1)x + B y = -E and C x + (D-1)y = -F for A = D = 0.5, B = C = 0, E = 0.5, F = 0.
            float[,] m = new float[,] { { -0.5f, 0f, -0.5f }, { 0f, -0.5f, 0f } };

            // Row one reads -0.5x = -0.5, so x = 1; row two reads -0.5y = 0, so y = 0.
            Assert.True(LinearEquationSolver.Solve(m));
            Assert.Equal(1f, m[0, 2], 5);
            Assert.Equal(0f, m[1, 2], 5);
        }

        [Fact]
        public void SwapsRowsUnderAZeroPivot()
        {
            // The zero first pivot forces a row swap; the first row gives y = 2, then x + y = 3
            // gives x = 1.
            float[,] m = new float[,] { { 0f, 1f, 2f }, { 1f, 1f, 3f } };

            Assert.True(LinearEquationSolver.Solve(m));
            Assert.Equal(1f, m[0, 2], 5);
            Assert.Equal(2f, m[1, 2], 5);

            // No diagonal entry is zero at the start; the second pivot becomes zero in elimination.
            m = new float[,] { { 1f, 1f, 1f, 6f }, { 1f, 1f, 2f, 9f }, { 1f, 2f, 3f, 14f } };

            Assert.True(LinearEquationSolver.Solve(m));
            Assert.Equal(new float[] { 1f, 2f, 3f }, new[] { m[0, 3], m[1, 3], m[2, 3] });
        }

        [Fact]
        public void SingularSystemsReturnFalse()
        {
            // Here the second row is twice the first; in the next matrix the whole first column is
            // zero, so no swap yields a pivot.
            Assert.False(LinearEquationSolver.Solve(new float[,] { { 1f, 2f, 3f }, { 2f, 4f, 6f } }));
            Assert.False(LinearEquationSolver.Solve(new float[,] { { 0f, 1f, 2f }, { 0f, 1f, 3f } }));
        }

        [Fact]
        public void RejectsANullMatrixOrOneThatIsNotNByNPlusOne()
        {
            Assert.Throws<ArgumentException>(() => LinearEquationSolver.Solve(new float[2, 2]));
            Assert.Throws<ArgumentException>(() => LinearEquationSolver.Solve(null));
        }
    }
}
