/*
 * Base type holding the game and node references shared by event records.
 */
using Newtonsoft.Json;

namespace accelerlib.OpLog.Model;

public class BIObBase
{
    public BIGame bIGame { get; set; }
    public BINode bINode { get; set; }
}
