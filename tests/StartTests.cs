/*
 * Checks a new session opens on the main menu with its title, a visible cursor and
 * NetworkManagerMK.
 */
using Mirror;
using UnityEngine;
using Xunit;

public class StartTests : Session
{
    [Fact]
    public void MenuOpensWithCursorFreeAndNetworkManager()
    {
        Assert.True(Find<MainMenu>() != null);
        Assert.Contains("Too Many Cooks", Screen());
        Assert.True(Cursor.visible);
        Assert.IsType<NetworkManagerMK>(NetworkManager.singleton);
    }
}
