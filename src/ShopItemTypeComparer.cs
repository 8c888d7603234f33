/*
 * Equality comparer for ShopItemType used through one shared Instance: values match with == and
 * each value hashes to its underlying integer.
 */
using System.Collections.Generic;

internal class ShopItemTypeComparer : IEqualityComparer<ShopItemType>
{
    /// <summary>
    /// Private, so Instance is the only instance.
    /// </summary>
    private ShopItemTypeComparer()
    {
    }

    public static readonly ShopItemTypeComparer Instance = new ShopItemTypeComparer();

    public bool Equals(ShopItemType x, ShopItemType y)
    {
        return x == y;
    }

    public int GetHashCode(ShopItemType obj)
    {
        return (int)obj;
    }
}
