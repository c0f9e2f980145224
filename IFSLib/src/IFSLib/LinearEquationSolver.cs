using System;

namespace IFSLib
{
    public static class LinearEquationSolver
    {
        /// <summary>
        /// Solves an N×(N+1) augmented system in place. On true, column N holds x; on false, the
        /// system is singular. A null M, or one that is not N×(N+1), throws ArgumentException.
        /// </summary>
        public static bool Solve(float[,] M)
        {
            int N = M == null ? 0 : M.GetUpperBound(0) + 1;
            if (M == null || M.Length != N * (N + 1))
                throw new ArgumentException("The algorithm must be provided with a (n x n+1) matrix.");

            if (N < 1)
                throw new ArgumentException("The matrix must at least have one row.");

            // pivotisieren
            for (int k = 0; k + 1 < N; k++)
            {
                // This only swaps when a diagonal entry is exactly zero. It is not partial
                // pivoting, so small pivots are kept.
                if (M[k, k] == 0)
                {
                    int _k = k + 1;
                    for (; _k < N; _k++)
                    {
                        if (M[_k, k] != 0)
                        {
                            break;
                        }
                    }
                    if (_k < N)
                    {
                        float[] work = new float[N + 1];
                        for (int i = 0; i < N + 1; i++)
                        {
                            work[i] = M[_k, i];
                            M[_k, i] = M[k, i];
                            M[k, i] = work[i];
                        }
                    }
                    else
                    {
                        return false;
                    }
                }

                // umformen Dreiecksform
                for (int i = k + 1; i < N; i++)
                {
                    float s = M[k, k];
                    float t = M[i, k];
                    for (int j = 0; j < N + 1; j++)
                        M[i, j] = M[i, j] * s - M[k, j] * t;
                }
            }

            // berechnung der Lösungen z.B: x1 = 4
            for (int k = N - 1; k >= 0; k--)
            {
                float s = M[k, k];
                if (s == 0)
                    return false; // das System hat keine Lösung
                for (int j = 0; j < N + 1; j++)
                    M[k, j] = M[k, j] / s;
                // Back substitution works only on the last column. Row k has already been scaled
                // so its pivot is 1.
                for (int i = 0; i < k; i++)
                {
                    M[i, N] = M[i, N] - M[i, k] * M[k, N];
                    M[i, k] = 0;
                }
            }

            // success!
            return true;
        }
    }
}
