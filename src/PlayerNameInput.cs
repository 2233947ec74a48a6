/*
 * Stores a name in NetworkManagerMK.DisplayName. The displayName property reads and writes that
 * one static value.
 */
using UnityEngine;

public class PlayerNameInput : MonoBehaviour
{
    public static string displayName
    {
        get { return NetworkManagerMK.DisplayName; }
        set { NetworkManagerMK.DisplayName = value; }
    }

    public void SetPlayerName(string name)
    {
        displayName = name;
    }
}
