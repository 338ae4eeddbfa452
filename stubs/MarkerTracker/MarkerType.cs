// Stand-in for the marker tracker's kinds of marker (MarkerType of ARToolKit for Unity): the one that the scripts use.
public enum MarkerType
{
    SquareBarcode
}
