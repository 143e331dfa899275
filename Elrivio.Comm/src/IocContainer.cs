/*
 * Maps interfaces to concrete classes found by reflection and creates a fresh object on each
 * Resolve call. The single container is created lazily. One static lock guards both its creation
 * and the registration table, and Builder must run for an assembly before Resolve can find that
 * assembly's interfaces.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Elrivio.Comm
{
    /// <summary>
    /// 简单的依赖注入容器，单一实例，按接口注册程序集中的实现类
    /// </summary>
    public class IocContainer
    {
        /// <summary>
        /// log4net
        /// </summary>
        private ILog logger = LogManager.GetLogger(typeof(IocContainer));

        private static IocContainer instance = null;

        private static object _lock = new object();

        /// <summary>
        /// 接口 -> 实现类
        /// </summary>
        private Dictionary<Type, Type> registrations = new Dictionary<Type, Type>();

        /// <summary>
        /// 构造函数，私有对象防止在外部创建对象
        /// </summary>
        private IocContainer()
        {
        }

        /// <summary>
        /// 获取 IocContainer 对象，单一实例
        /// </summary>
        /// <returns></returns>
        public static IocContainer GetInstance()
        {
            // Double-checked: the outer test skips locking once the instance exists, and the inner
            // test stops two threads that both saw null from creating two containers.
            if (instance == null)
            {
                lock (_lock)
                {
                    if (instance == null)
                    {
                        instance = new IocContainer();
                    }
                }
            }
            return instance;
        }

        /// <summary>
        /// 注册程序集中所有非抽象类，按其实现的接口
        /// </summary>
        /// <param name="assembly"></param>
        public void Builder(Assembly assembly)
        {
            lock (_lock)
            {
                foreach (Type type in assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
                {
                    foreach (Type iface in type.GetInterfaces())
                    {
                        // A later class overwrites an earlier one for the same interface, so the
                        // last in GetTypes order wins. Every interface a class implements is
                        // registered, framework ones included.
                        registrations[iface] = type;
                    }
                }
            }
        }

        /// <summary>
        /// 获取接口的实现
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T Resolve<T>()
        {
            Type type;
            lock (_lock)
            {
                if (!registrations.TryGetValue(typeof(T), out type))
                {
                    logger.Error("未注册 " + typeof(T).FullName);
                    throw new InvalidOperationException("未注册 " + typeof(T).FullName);
                }
            }
            // Each call returns a new object, created outside the lock. The registered class needs
            // a public parameterless constructor.
            return (T)Activator.CreateInstance(type);
        }
    }
}
