/*
 * Describes proxy test endpoints: each LocalTestConfig carries an address, encryption settings, a
 * package name and a protocol type, and SuperGlobalSetting groups a list of them with a TCP debug
 * switch and a remote DNS string.
 */
using accelerlib.Extension;
using System;
using System.Collections.Generic;

namespace welrario.Model
{
    public class LocalTestConfig
    {
        public string IP { get; set; }

        public string Port { get; set; }

        /// <summary>
        /// 加密方法
        /// </summary>
        public string Method { get; set; }

        /// <summary>
        /// 加密密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 对应的游戏包名
        /// </summary>
        public string PkgName { get; set; }


        /// <summary>
        /// 加速类型 1.UDP 2.TCP
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Requires IsNullOrWhiteSpace to be false for each of IP, Port, Method and Password;
        /// PkgName and Type play no part, so an entry with Type 0 still passes.
        /// </summary>
        public bool Available()
        {
            return (!IP.IsNullOrWhiteSpace()
                && !Port.IsNullOrWhiteSpace()
                && !Method.IsNullOrWhiteSpace()
                && !Password.IsNullOrWhiteSpace());
        }

    }

    public class SuperGlobalSetting
    {
        /// <summary>
        /// tcp 调试日志
        /// </summary>
        public bool TcpDebug { get; set; }
        public string RemoteDns { get; set; }
        /// <summary>
        /// A public field rather than a property, initialised empty so a new instance never starts
        /// with a null list.
        /// </summary>
        public List<LocalTestConfig> ProxyList = new List<LocalTestConfig>();

    }
}
