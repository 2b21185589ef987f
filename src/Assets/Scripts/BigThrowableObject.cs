/// <summary>
/// A ThrowableObject subclass that declares no members of its own.
/// </summary>
public class BigThrowableObject : ThrowableObject
{
}
