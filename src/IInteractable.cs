using UnityEngine;

/// <summary>
/// Something the player can use with the interact key (PlayerInteractor finds it by raycast).
/// </summary>
public interface IInteractable
{
    void Interact(GameObject interactor);
    string GetPrompt();
}
