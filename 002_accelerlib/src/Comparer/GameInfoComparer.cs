/*
 * Treats two games as the same when their IDs are equal, and takes hash codes from the ID so
 * hashed collections agree with Equals.
 */
using System.Diagnostics.CodeAnalysis;
using accelerlib.NetService.Model;

namespace accelerlib.Comparer;

public class GameInfoComparer : IEqualityComparer<GameInfoBase>
{
    public bool Equals(GameInfoBase? x, GameInfoBase? y)
    {
        return x?.ID == y?.ID;
    }

    public int GetHashCode([DisallowNull] GameInfoBase obj)
    {
        if (obj == null)
            return 0;
        return obj.ID.GetHashCode();
    }
}
