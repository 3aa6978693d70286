/// <summary>
/// Receives the map's new enabled flag when that state changes.
/// </summary>
public interface MapListener
{
    void MapChangedEnabledState(bool enabled);
}
