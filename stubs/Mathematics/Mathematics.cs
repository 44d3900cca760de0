// Stand-in for Unity.Mathematics and Unity.Transforms: float3 and LocalTransform.
using UnityEngine;

namespace Unity.Mathematics
{
    /// <summary>
    /// Unlike Unity.Mathematics, this float3 has no arithmetic operators.
    /// </summary>
    public struct float3
    {
        public float x, y, z;
        public float3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);
    }
}

namespace Unity.Transforms
{
    public struct LocalTransform
    {
        public Unity.Mathematics.float3 Position;
    }
}
