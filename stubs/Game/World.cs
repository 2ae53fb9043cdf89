// Stand-in for the game's own input and world types (ZInput, GlobalKeys, ZoneSystem, MessageHud, Game, Skills). Not the game's code.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

public static class ZInput
{
    // Filled by the host: the buttons held, and those pressed this frame (the host clears them after it).
    public static readonly HashSet<string> Held = new(), Pressed = new();

    public static bool GetButton(string name) => Held.Contains(name);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool GetButtonDown(string name) => Pressed.Contains(name);
}

public enum GlobalKeys { NoWorkbench, NoCraftCost, NoMap }

public class ZoneSystem
{
    public static readonly ZoneSystem instance = new();

    // The world's global keys; the host sets them.
    public readonly HashSet<GlobalKeys> m_globalKeys = new();

    public bool GetGlobalKey(GlobalKeys key) => m_globalKeys.Contains(key);
}

public static class MessageHud
{
    public enum MessageType { Center }
}

public static class Game
{
    public static int m_worldLevel;
}

public static class Skills
{
    public enum SkillType { None, Swords, Knives, Clubs, Polearms, Spears, Axes, Bows, Crossbows, ElementalMagic, BloodMagic, Pickaxes }
}
