/*
 * Turns a byte count into a display value with a 1024-based unit label. Each step divides by 1024
 * while the value is still above 1024, for at most four steps. The speed variant first multiplies
 * by 8, turning bytes into bits.
 */
namespace accelerlib.Converters;

/// <summary>
/// Result of scaling: value is the scaled number, unitName its label, and unit the power of 1024
/// that n was divided by.
/// </summary>
public struct BandwidthScaleInfo
{
    public BandwidthScaleInfo(float value, string unitName, long unit)
    {
        this.value = value;
        this.unitName = unitName;
        this.unit = unit;
    }

    public float value;
    public string unitName;

    public long unit;
}

public class NetworkConverter
{
    public static BandwidthScaleInfo GetByteUnit(long n)
    {
        long unit = 1;
        float val = n;
        var unitName = "B";
        // The test is strictly greater, so 1024 stays "1024 B" and 1536 becomes 1.5 Kb with unit
        // 1024; there is no step past Tb, so larger values stay in Tb.
        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Kb";
        }

        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Mb";
        }

        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Gb";
        }


        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Tb";
        }


        return new BandwidthScaleInfo(val, unitName, unit);
    }


    public static BandwidthScaleInfo GetByteSpeedUnit(long n)
    {
        // 128 bytes become 1024 bits and stay "1024 Bps"; 256 bytes become 2048 bits, shown as 2
        // Kbps.
        n *= 8;

        long unit = 1;
        float val = n;
        var unitName = "Bps";
        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Kbps";
        }

        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Mbps";
        }

        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Gbps";
        }


        if (val > 1024)
        {
            val = val / 1024.0f;
            unit <<= 10;
            unitName = "Tbps";
        }


        return new BandwidthScaleInfo(val, unitName, unit);
    }
}
