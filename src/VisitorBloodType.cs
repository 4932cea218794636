/// <summary>
/// A visitor's blood colour, shown by the dagger inspection and matched by trap conditions.
/// Red is the default.
/// </summary>
public enum VisitorBloodType
{
    Red,
    Black,
    White,
    Green
}
