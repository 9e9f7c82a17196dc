/*
 * Steam universe kinds, numbered from zero in declaration order.
 */
namespace accelerlib.GameLib.Games.Steam;

public enum SteamUniverse
{
    Invalid,
    Public,
    Beta,
    Internal,
    Dev,
    Max
}
