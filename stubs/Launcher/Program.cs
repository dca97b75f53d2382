// Stand-in for the game's launcher: does the game's part only. It loads the modules found beside it, starts a campaign,
// opens a combat mission and fights about one second of it at 60 ticks a second, then prints the mission's missiles
// and whether the crosshair shows.
using System;
using System.Linq;
using System.Threading;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.GauntletUI;
using TaleWorlds.MountAndBlade.View.Screen;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            Module.LoadSubModules();
            Module.StartCampaign();
            Mission mission = OpenBattle();
            for (int tick = 0; tick < 60; tick++)
            {
                // Each tick passes a fixed 1/60 s, unlike the game, which passes the measured
                // frame time.
                mission.Tick(1f / 60f);
                Thread.Sleep(1000 / 60);
            }
            foreach (Mission.Missile missile in mission.Missiles)
            {
                Console.WriteLine("missile {0}: {1}, {2}, {3}, at {4}, velocity {5}", missile.Index, missile.ShooterAgent.Name, missile.ShooterAgent.WieldedWeapon.CurrentUsageItem.Item.StringId,
                    missile.Weapon.CurrentUsageItem.Item.StringId, missile.Entity.Frame.origin, missile.Entity.Velocity);
            }
            foreach (Agent agent in mission.AllAgents)
            {
                if (agent.WieldedWeapon.CurrentUsageItem.Item.ItemType == ItemObject.ItemTypeEnum.Crossbow)
                {
                    Console.WriteLine("{0}: {1} ammo left", agent.Name, agent.WieldedWeapon.Ammo);
                }
            }
            Console.WriteLine("crosshair for {0}'s {1}: {2}", mission.MainAgent.Name, mission.MainAgent.WieldedWeapon.CurrentUsageItem.Item.StringId,
                mission.MissionBehaviours.OfType<MissionGauntletCrosshair>().Single().IsVisible ? "shown" : "hidden");
        }

        // A combat mission with a scene. The player and a companion (player team) and an enemy aim loaded crossbows,
        // an enemy archer aims a bow, an enemy crossbowman is still reloading. The mission screen shows the crosshair.
        public static Mission OpenBattle()
        {
            Mission mission = Mission.Open(Mission.MissionCombatType.Combat, new Scene());
            mission.AddMissionBehaviour(new MissionGauntletCrosshair { MissionScreen = new MissionScreen() });
            Team playerTeam = new Team { IsPlayerTeam = true }, enemyTeam = new Team();
            WeaponComponentData crossbowA = Item("crossbow_a", ItemObject.ItemTypeEnum.Crossbow, WeaponClass.Crossbow, 70), boltA = Item("bolt_a", ItemObject.ItemTypeEnum.Bolts, WeaponClass.Bolt, 0);
            WeaponComponentData crossbowB = Item("crossbow_b", ItemObject.ItemTypeEnum.Crossbow, WeaponClass.Crossbow, 90), boltB = Item("bolt_b", ItemObject.ItemTypeEnum.Bolts, WeaponClass.Bolt, 0);
            mission.MainAgent = AddAgent(mission, "Player", playerTeam, 0f, 0f, crossbowA, boltA, 12, Agent.ActionStage.AttackReady);
            AddAgent(mission, "Companion", playerTeam, 2f, 0f, crossbowB, boltB, 8, Agent.ActionStage.AttackReady);
            AddAgent(mission, "Enemy crossbowman", enemyTeam, 0f, 40f, crossbowA, boltA, 5, Agent.ActionStage.AttackReady);
            AddAgent(mission, "Enemy archer", enemyTeam, 2f, 40f, Item("bow_a", ItemObject.ItemTypeEnum.Bow, WeaponClass.Bow, 60), Item("arrow_a", ItemObject.ItemTypeEnum.Arrows, WeaponClass.Arrow, 0), 20, Agent.ActionStage.AttackReady);
            AddAgent(mission, "Reloading crossbowman", enemyTeam, 4f, 40f, crossbowB, boltB, 9, Agent.ActionStage.ReloadMidPhase);
            return mission;
        }

        private static WeaponComponentData Item(string id, ItemObject.ItemTypeEnum type, WeaponClass weaponClass, int missileSpeed)
        {
            return new WeaponComponentData { Item = new ItemObject { StringId = id, ItemType = type }, WeaponClass = weaponClass, IsRangedWeapon = true, MissileSpeed = missileSpeed };
        }

        // An agent at (x, y) facing the other side, wielding the weapon in slot 0 with its ammo in slot 1.
        private static Agent AddAgent(Mission mission, string name, Team team, float x, float y, WeaponComponentData weapon, WeaponComponentData ammo, short amount, Agent.ActionStage stage)
        {
            Mat3 rotation = Mat3.Identity;
            rotation.f = new Vec3(0f, y > 0f ? -1f : 1f, 0f);
            rotation.Orthonormalize();
            Agent agent = new Agent { Name = name, Team = team, WieldedItemIndex = EquipmentIndex.Weapon0, CurrentActionStage = stage, CurrentActionProgress = stage == Agent.ActionStage.AttackReady ? 1f : 0.5f, LookDirection = rotation.f };
            agent.AgentVisuals.Frame = new MatrixFrame(rotation, new Vec3(x, y, 0f));
            agent.Monster.MainHandItemBoneIndex = 20;
            agent.AgentVisuals.Skeleton.BoneFrames[20] = new MatrixFrame(Mat3.Identity, new Vec3(0.2f, 0.4f, 1.5f));
            agent.Equipment[EquipmentIndex.Weapon0] = new MissionWeapon { CurrentUsageItem = weapon, AmmoUsageItem = ammo, Ammo = amount };
            agent.Equipment[EquipmentIndex.Weapon1] = new MissionWeapon { CurrentUsageItem = ammo, Amount = amount };
            mission.AllAgents.Add(agent);
            return agent;
        }
    }
}
