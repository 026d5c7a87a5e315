/*
 * Checks that a fresh Game reaches the menu with default save values (first item owned, wisp 0,
 * level 1) and that values changed in Game.Data come back after a restart.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void FirstStartReachesTheMenuAndRestartBringsTheSaveBack()
    {
        using var game = new Game();
        Assert.Equal(GameState.InMenu, GameManager.gameState);
        Assert.True(Game.Manager.uiFSM.FsmVariables.GetFsmBool("initComplete").Value);
        Assert.Equal(new[] { 1, 0, 0, 0, 0, 0, 0, 0 }, Game.Manager.itemShopManager.GetItemStatusArray());
        Assert.Equal(0, Game.Data.selectedWispId);
        Assert.Equal(Game.Data.WispColors[0], Game.Data.SelectedWispColor);
        Assert.Equal(1, PlayerPrefsElite.GetInt("currentlevel"));

        Game.Data.currencyTotal = 42;
        Game.Data.currentLevel = 3;
        // The values are written only to Game.Data, so finding them after the restart shows they
        // were saved and reloaded.
        game.Run("wait 1", "restart");

        Assert.Equal(GameState.InMenu, GameManager.gameState);
        Assert.Equal(42, Game.Data.currencyTotal);
        Assert.Equal(3, Game.Data.currentLevel);
        Assert.Empty(Engine.Errors);
    }
}
