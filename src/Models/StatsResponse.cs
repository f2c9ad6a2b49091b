/*
 * Plain data holder for a statistics reply: a success flag plus seven integer counts, which stay
 * false or zero until something sets them.
 */
namespace Dalvozo.Models
{
    // Sunucunun hesapladığı platform istatistikleri
    public class StatsResponse
    {
        public bool Success { get; set; }
        public int TotalUsta { get; set; }
        public int TotalService { get; set; }
        public int TotalComment { get; set; }
        public int VisitorCount { get; set; }
        public int ActiveUsersMobile { get; set; }
        public int SatisfactionRate { get; set; }
        public int RequestsCount { get; set; }
    }
}
