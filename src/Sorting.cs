using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CraftMenu;
