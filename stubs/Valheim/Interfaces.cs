// Stand-in for Valheim's Hoverable and Interactable interfaces (global namespace): what the
// crosshair reads from the object in reach and what "use" calls on it.
public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}
