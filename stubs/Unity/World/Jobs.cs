// Stand-in for Unity: RaycastCommand and Unity.Collections.NativeArray, which the scripts only declare
// as fields; nothing is scheduled.
namespace UnityEngine
{
    public struct RaycastCommand
    {
    }
}

namespace Unity.Collections
{
    public struct NativeArray<T> where T : struct
    {
    }
}
