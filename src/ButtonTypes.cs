/// <summary>
/// Button kinds; NotDefined is first, so it is the default value zero.
/// </summary>
public enum ButtonTypes
{
    NotDefined,
    Previous,
    Next
}
