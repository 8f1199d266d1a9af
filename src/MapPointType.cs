/// <summary>
/// Lists three kinds of map point, valued 0, 1 and 2 in declaration order.
/// </summary>
public enum MapPointType
{
	Game,
	Prize,
	Mult
}
