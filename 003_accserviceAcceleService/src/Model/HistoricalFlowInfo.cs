/*
 * Plain holder of four long flow totals, with no logic of its own.
 */
namespace accservice.AcceleService.Model
{
    public class HistoricalFlowInfo
    {
        public long Game_Flow { get; set; }
        public long Download_Flow { get; set; }
        public long Limit_Flow { get; set; }
        public long TotalFlow { get; set; }
    }
}
