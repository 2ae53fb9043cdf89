// Stand-in for the game's own Player: the local player's inventory, station, skills and messages. Not the game's code.
using System;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new();
    // Set by the host: who the player is, the station they stand at, the no-cost cheat, skill factors (0..1).
    public string m_playerName = "Player";
    public long m_playerID = 1;
    public CraftingStation m_currentStation;
    public bool m_noCost;
    public Dictionary<Skills.SkillType, float> m_skills = new();
    private readonly Inventory inventory = new(8, 4);

    private void Awake() => m_localPlayer = this;

    public Inventory GetInventory() => inventory;

    public CraftingStation GetCurrentCraftingStation() => m_currentStation;

    public bool NoCostCheat() => m_noCost;

    // Crafting takes nothing: the no-cost cheat, or a world set to no craft cost.
    internal bool CraftsFree => NoCostCheat() || ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);

    public long GetPlayerID() => m_playerID;

    public string GetPlayerName() => m_playerName;

    public float GetSkillFactor(Skills.SkillType skill) => m_skills.TryGetValue(skill, out float factor) ? factor : 0f;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        Console.WriteLine("[Message] " + Localization.instance.Localize(msg));

    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount = 1)
    {
        if (CraftsFree) return true;
        foreach (var req in Counted(recipe, m_currentStation))
            if (inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.GetAmount(qualityLevel) * amount) return false;
        return true;
    }

    // Takes a craft's counted requirements from the inventory, each times the amount.
    public void ConsumeResources(Recipe recipe, int qualityLevel, int amount)
    {
        foreach (var req in Counted(recipe, m_currentStation))
            inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.GetAmount(qualityLevel) * amount);
    }

    // The requirements that count at a station: at an upgrader its own resources, elsewhere the others.
    public static IEnumerable<Piece.Requirement> Counted(Recipe recipe, CraftingStation station)
    {
        bool upgrader = station != null && station.m_upgrader;
        foreach (var req in recipe.m_resources)
            if (req.m_resItem != null && req.m_upgraderResource == upgrader) yield return req;
    }
}
