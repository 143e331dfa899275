namespace Elrivio.Service
{
    /// <summary>
    /// 依赖注入标记接口，所有服务接口都继承它
    /// </summary>
    public interface IDependency
    {
    }
}
