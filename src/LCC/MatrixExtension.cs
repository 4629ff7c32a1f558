using UnityEngine;

namespace DordaTra.LCC
{
    public static class MatrixExtension
    {
        /// <summary>
        /// Splits a TRS matrix so that Matrix4x4.TRS(position, rotation, scale) gives it back; a
        /// mirroring matrix gets a negative x scale.
        /// </summary>
        public static void DecomposeMatrix(this Matrix4x4 matrix, out Vector3 position, out Quaternion rotation, out Vector3 scale)
        {
            position = new Vector3(matrix.m03, matrix.m13, matrix.m23);
            scale = matrix.lossyScale;
            rotation = matrix.rotation;
        }

        /// <summary>
        /// The rotation part of a TRS matrix (the one DecomposeMatrix gives).
        /// </summary>
        public static void DecomposeMatrixRotation(this Matrix4x4 matrix, out Quaternion rotation)
        {
            rotation = matrix.rotation;
        }
    }
}
