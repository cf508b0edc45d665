/// <summary>
/// A group of controls of the old in-game pause interface.
/// </summary>
public class UICollection
{
}
