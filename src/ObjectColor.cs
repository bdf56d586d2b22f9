/// <summary>
/// Three object categories; Good is first, so it is the default value zero.
/// </summary>
public enum ObjectColor
{
    Good,
    Bad,
    Neutral,
}
