using UnityEngine;

/// <summary>
/// The host: plays Unity's part for the game's code.
/// </summary>
public static class Program
{
    public static int Main()
    {
        Host.RunFrame();
        return 0;
    }
}
