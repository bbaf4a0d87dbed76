/*
 * Returns a new MagicPetalsSettings each call as the game's engine settings.
 */
using CoreEngine;
using UnityEngine;

public static class GameEntry
{
    public static Settings CreateGameSettings()
    {
        return new MagicPetalsSettings();
    }
}
