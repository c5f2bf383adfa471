using System;
using UnityEngine;

/// <summary>
/// The start: plays Unity's part for the game. It loads the login scene, signs in as a guest (the
/// device login button, then the modal's confirm), runs frames until the hangar's lobby shows, and
/// prints what the lobby shows. A server error the game shows is printed and ends the run non-zero.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Host.LogToConsole = false;
        Game.Start();
        Host.RunUntil(() => Game.LoginButtonShown() || Game.ModalMessage() != null, 600);
        if (Game.LoginButtonShown()) Game.SignInAsGuest();
        Host.RunUntil(() => Game.LobbyShown() || Game.ModalMessage() != null, 3000);
        if (!Game.LobbyShown())
        {
            Console.WriteLine("The game shows: " + (Game.ModalMessage() ?? "(nothing: the lobby did not open)"));
            return 1;
        }
        foreach (var line in Game.LobbyLines()) Console.WriteLine(line);
        return 0;
    }
}
