// Stand-in for Unity's DOTS packages (not served by any registry): the data types that
// Renderer.cs and CustomRenderer.cs name. Nothing runs them.
namespace Unity.Entities
{
    public interface IComponentData { }

    public interface ISharedComponentData { }

    public struct Entity { }
}

namespace Unity.Mathematics
{
    public struct float3
    {
        public float x, y, z;

        public float3(float _x, float _y, float _z) { x = _x; y = _y; z = _z; }
    }
}

namespace Unity.Collections
{
    public enum Allocator { None, Temp, TempJob, Persistent }
}

namespace Unity.Burst
{
    public class BurstCompileAttribute : System.Attribute { }
}

namespace Unity.Jobs
{
    public interface IJob
    {
        void Execute();
    }
}

namespace Unity.Transforms
{
    public struct Translation : Unity.Entities.IComponentData
    {
        public Unity.Mathematics.float3 Value;
    }
}
