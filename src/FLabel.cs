/// <summary>
/// Alignment choices for label text; the award pop-up's labels use Left.
/// </summary>
public enum FLabelAlignment {
    Center,
    Left,
    Right,
    Custom
}
