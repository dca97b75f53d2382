// Stand-in for the game's API (TaleWorlds.Core, TaleWorlds.ObjectSystem): plain values, only the members the mod calls.
using System;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.ObjectSystem
{
    public class MBObjectBase
    {
        public string StringId;
    }
}

namespace TaleWorlds.Core
{
    public interface IMission
    {
    }

    public interface IGameStarter
    {
    }

    public class Game
    {
        public static Game Current;
        public GameStateManager GameStateManager = new GameStateManager();
    }

    public class GameStateManager
    {
        /// <summary>
        /// The body is empty here, so nothing is popped. In the game this removes the active game
        /// state.
        /// </summary>
        public void PopState()
        {
        }
    }

    public class GameState
    {
    }

    public enum MissionMode { Battle, Conversation }

    public enum AgentState { None, Active }

    public enum EquipmentIndex { None = -1, Weapon0, Weapon1, Weapon2, Weapon3 }

    public enum WeaponClass { Undefined, Arrow, Bolt, Bow, Crossbow }

    [Flags]
    public enum WeaponFlags : ulong { CanPenetrateShield = 1 }

    public static class Extensions
    {
        public static bool HasAnyFlag(this WeaponFlags flags, WeaponFlags mask) => (flags & mask) != 0;
    }

    public class ItemObject : MBObjectBase
    {
        public enum ItemTypeEnum { Invalid, Arrows, Bolts, Bow, Crossbow }

        public ItemTypeEnum ItemType;
    }

    public class WeaponComponentData
    {
        public ItemObject Item;
        public WeaponClass WeaponClass;
        public WeaponFlags WeaponFlags;
        public bool IsRangedWeapon, IsConsumable;
        public int ThrustDamage, MissileSpeed;
    }

    public struct WeaponData
    {
    }

    public struct WeaponStatsData
    {
    }

    public struct MissionWeapon
    {
        public WeaponComponentData CurrentUsageItem;
        // What this weapon has loaded or holds: its ammo's item.
        public WeaponComponentData AmmoUsageItem;
        public short Amount, Ammo, ReloadPhase;

        public bool IsEmpty => CurrentUsageItem == null;
        public MissionWeapon AmmoWeapon => new MissionWeapon { CurrentUsageItem = AmmoUsageItem, Amount = Ammo };

        /// <summary>
        /// These return empty values here. In the game they are built from the weapon's item and
        /// usages.
        /// </summary>
        public WeaponData GetWeaponData(bool needBatchedVersion) => new WeaponData();
        public WeaponStatsData[] GetWeaponStatsData() => new WeaponStatsData[0];
    }

    public class Monster
    {
        public sbyte MainHandItemBoneIndex;
    }

    public class InformationMessage
    {
        public string Information;

        public InformationMessage(string information)
        {
            Information = information;
        }
    }

    public static class InformationManager
    {
        // The game's message log: here, the console.
        public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
    }
}
