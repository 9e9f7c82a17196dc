using System.Reflection;
using accelerlib;

namespace updater.Tools
{
    /// <summary>
    /// 配置目录: the same per-user folder as the client's AppHelper.GetConfigPath().
    /// </summary>
    public static class ConfigHelper
    {
        public static Assembly CurrentAssembly { get; private set; }

        public static void SetCurrentAssmbly(Assembly assembly)
        {
            CurrentAssembly = assembly;
        }

        public static string GetConfigPath()
        {
            return AppHelper.GetConfigPath().TrimEnd('\\', '/');
        }
    }
}
