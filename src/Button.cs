/// <summary>
/// A control of the old in-game pause interface.
/// </summary>
public class Button
{
}
