/*
 * Hides the menu panel when NetworkManagerMK raises OnClientConnected. The handler is added in
 * Awake and removed in OnDestroy, so the static event does not keep calling a destroyed menu.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour
{
    [SerializeField] private GameObject menuPanel;

    void Awake()
    {
        NetworkManagerMK.OnClientConnected += DisableStuffForNewGame;
    }

    void OnDestroy()
    {
        NetworkManagerMK.OnClientConnected -= DisableStuffForNewGame;
    }

    public void EnableMenuStuff()
    {
        menuPanel.SetActive(true);
    }

    public void DisableStuffForNewGame()
    {
        menuPanel.SetActive(false);
    }
}
