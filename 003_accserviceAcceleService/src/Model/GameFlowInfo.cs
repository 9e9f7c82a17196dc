/*
 * Traffic counters deserialized from JSON by Newtonsoft. They form four groups (total, process, dl
 * process and limit), and each group has inbound and outbound byte counts and speeds. Each
 * Get...Flow helper adds the inbound and outbound byte counts of one group. Speed fields never
 * enter those sums.
 */
using Newtonsoft.Json;

namespace accservice.AcceleService.Model
{
    /// <summary>
    /// A JSON key that is missing leaves its counter at 0. An empty payload therefore makes every
    /// getter below return 0.
    /// </summary>
    public class GameFlowInfo
    {
        /// <summary>
        /// 累计网络总进入字节数
        /// </summary>
        [JsonProperty(PropertyName = "total_in_bytes")]
        public long TotalInBytes { get; set; }

        /// <summary>
        ///累计网络总进入网速
        /// </summary>
        [JsonProperty(PropertyName = "total_in_speed")]
        public long TotalInSpeed { get; set; }

        /// <summary>
        ///累计网络总出去字节数
        /// </summary>
        [JsonProperty(PropertyName = "total_out_bytes")]
        public long TotalOutBytes { get; set; }

        /// <summary>
        /// 累计网络总出去网速
        /// </summary>
        [JsonProperty(PropertyName = "total_out_speed")]
        public long TotalOutSpeed { get; set; }

        /// <summary>
        /// 累计加速代理网络进入字节数
        /// </summary>
        [JsonProperty(PropertyName = "process_in_bytes")]
        public long ProcessInBytes { get; set; }

        /// <summary>
        /// 累计加速代理网络进入网速
        /// </summary>
        [JsonProperty(PropertyName = "process_in_speed")]
        public long ProcessInSpeed { get; set; }

        /// <summary>
        /// 累计加速代理网络出去字节数
        /// </summary>
        [JsonProperty(PropertyName = "process_out_bytes")]
        public long ProcessOutBytes { get; set; }

        /// <summary>
        /// 累计加速代理网络出去网速
        /// </summary>
        [JsonProperty(PropertyName = "process_out_speed")]
        public long ProcessOutSpeed { get; set; }

        /// <summary>
        /// 累计独立线路网络进入字节数
        /// </summary>
        [JsonProperty(PropertyName = "dl_process_in_bytes")]
        public long DlProcessInBytes { get; set; }

        /// <summary>
        /// 累计独立线路进入网速
        /// </summary>
        [JsonProperty(PropertyName = "dl_process_in_speed")]
        public long DlProcessInSpeed { get; set; }

        /// <summary>
        /// 累计独立线路网络出去字节数
        /// </summary>
        [JsonProperty(PropertyName = "dl_process_out_bytes")]
        public long DlProcessOutBytes { get; set; }

        /// <summary>
        /// 累计独立线路网络出去网速
        /// </summary>
        [JsonProperty(PropertyName = "dl_process_out_speed")]
        public long DlProcessOutSpeed { get; set; }

        /// <summary>
        /// 限制加速网络进入字节数
        /// </summary>
        [JsonProperty(PropertyName = "limit_in_bytes")]
        public long LimitInBytes { get; set; }

        /// <summary>
        /// 限制加速网络进入网速
        /// </summary>
        [JsonProperty(PropertyName = "limit_in_speed")]
        public long LimitInSpeed { get; set; }

        /// <summary>
        /// 限制加速网络出去字节数
        /// </summary>
        [JsonProperty(PropertyName = "limit_out_bytes")]
        public long LimitOutBytes { get; set; }

        /// <summary>
        /// 限制加速网络出去网速
        /// </summary>
        [JsonProperty(PropertyName = "limit_out_speed")]
        public long LimitOutSpeed { get; set; }


        /// <summary>
        /// Adds the total group's byte counts. For example, 300 in and 200 out give 500.
        /// </summary>
        public long GetTotalFlow()
        {
            return this.TotalOutBytes + this.TotalInBytes;
        }
        /// <summary>
        /// Same sum for the process group. A freshly constructed instance returns 0 here, because
        /// every long field starts at 0.
        /// </summary>
        public long GetProcessFlow()
        {
            return this.ProcessOutBytes + this.ProcessInBytes;
        }
        /// <summary>
        /// Sum for the dl process group. The operands are in a different order than in the other
        /// helpers, but the result is the same.
        /// </summary>
        public long GetDlProcessFlow()
        {
            return this.DlProcessInBytes + this.DlProcessOutBytes;
        }
        /// <summary>
        /// Sum for the limit group, taken only from the limit byte counters.
        /// </summary>
        public long GetLimitFlow()
        {
            return this.LimitOutBytes + this.LimitInBytes;
        }
    }
}
