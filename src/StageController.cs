/// <summary>
/// A stage on the map road: a map point that the marker walks between.
/// </summary>
public class StageController : GameEntityControl
{
}
