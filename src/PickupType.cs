/// <summary>
/// Three pickup kinds; Coin is first, so it is the default value zero.
/// </summary>
public enum PickupType
{
    Coin,
    Choco,
    Bomb,
}
