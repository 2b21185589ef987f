/// <summary>
/// Contract for anything that spawns its objects on one parameterless call.
/// </summary>
public interface ISpawner
{
    void SpawnObjects();
}
