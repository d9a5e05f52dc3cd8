/*
 * Checks by reflection that both renderer types are shared ECS components, while ObjectSpringData
 * is a plain per-entity component.
 */
using Unity.Entities;
using Xunit;

public class DotsTests
{
    [Fact]
    public void RendererDataIsSharedAndSpringDataIsPerEntity()
    {
        Assert.True(typeof(ISharedComponentData).IsAssignableFrom(typeof(CustomRenderer)));
        Assert.True(typeof(ISharedComponentData).IsAssignableFrom(typeof(CustomRendererInstanced)));
        Assert.True(typeof(IComponentData).IsAssignableFrom(typeof(ObjectSpringData)));
        Assert.False(typeof(ISharedComponentData).IsAssignableFrom(typeof(ObjectSpringData)));
    }
}
