/*
 * Applies every attributed Harmony patch in the assembly when the module loads. In a campaign game
 * it adds a behaviour that attaches MyMissionLogic to each combat mission that has a scene. That
 * logic runs at most once per Config.Interval over the main agent or over every agent. For each
 * human holding a crossbow that is ready to fire, it creates a bolt through the mission's
 * non-public AddMissileAux, records it in _missiles and notifies all mission behaviours. Settings
 * are read through Config.Instance on each check.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Engine;
using static TaleWorlds.Core.ItemObject;
using System.Threading;
using TaleWorlds.DotNet;
using MyTools;
using HarmonyLib;

namespace AutoCrossbowCore
{
    public class SubModule : MBSubModuleBase
    {
        protected override void OnSubModuleLoad()
        {
            // PatchAll scans this assembly for classes carrying HarmonyPatch attributes and
            // applies them under the id from Utils.HarmonyId.
            new Harmony(Utils.HarmonyId).PatchAll();
        }

        protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
            // The cast yields null for a non-campaign starter, and Hack then adds nothing, so only
            // campaign games get the auto-firing behaviour.
            Hacker.Hack(gameStarterObject as CampaignGameStarter);
        }
    }

    public class Hacker
    {

        public static void Hack(CampaignGameStarter gameStarter)
        {
            gameStarter?.AddBehavior(new MyMissionBehavior());
        }
    }


    [Serializable]
    public class Config
    {

        /// <summary>
        /// Every access goes through ConfigLoader; this class keeps no copy of its own.
        /// </summary>
        public static Config Instance { get => ConfigLoader<Config>.Instance.Config; }
        public bool OnlyPlayer { get; set; }

        public bool OnlyPlayerTeam { get; set; }

        /// <summary>
        /// Only the empty string turns this filter off; any other value limits auto-firing to the
        /// crossbow whose StringId equals it.
        /// </summary>
        public string SpecialCrossbow { get; set; }

        /// <summary>
        /// When true, a shot needs loaded ammo and lowers the matching bolt stack by one; when
        /// false, shots use no ammo.
        /// </summary>
        public bool ConsumeAmmo = false;
        /// <summary>
        /// This is the minimum gap between firing passes, compared against differences of
        /// Utils.GetTimeStamp; CheckerRun also uses it as its sleep time.
        /// </summary>
        public int Interval = 200;

    }

    class MyMissionBehavior : CampaignBehaviorBase
    {

        public override void RegisterEvents()
        {
            // The listener is non-serialized, and SyncData stores nothing, so this behaviour
            // leaves no trace in saves.
            CampaignEvents.OnMissionStartedEvent.AddNonSerializedListener(this, FindBattle);
        }

        public void FindBattle(IMission mission)
        {
            // Only combat missions with a loaded scene get the logic; the event's IMission
            // supplies the combat type, while Mission.Current supplies the scene and receives the
            // behaviour.
            if (((Mission)mission).CombatType == Mission.MissionCombatType.Combat && Mission.Current.Scene != null)
            {
                // 战斗
                Mission.Current.AddMissionBehaviour(new MyMissionLogic());
            }
        }

        public override void SyncData(IDataStore dataStore)
        {

        }


    }

    class MyMissionLogic : MissionLogic
    {
        Thread checker;
        bool checkerState;
        double intervalTimestamp = 0;

        /// <summary>
        /// Loops while checkerState stays true, running the same firing pass as OnMissionTick and
        /// then sleeping Interval milliseconds. The interval is read once on entry, so a running
        /// loop does not pick up later changes.
        /// </summary>
        void CheckerRun()
        {
            int interval = Config.Instance.Interval;
            while (checkerState)
            {
                try
                {

                    if (Config.Instance.OnlyPlayer)
                    {
                        // 仅玩家
                        AgentAutoMissile(Mission.MainAgent);
                    }
                    else
                    {
                        // 所有agent
                        foreach (Agent ag in Mission.AllAgents)
                        {
                            AgentAutoMissile(ag);
                        }
                    }

                }
                catch (Exception err)
                {
                    // Errors are only written to the debug log; one failure ends the rest of that
                    // pass but not the loop.
                    TaleWorlds.Engine.MBDebug.Print(string.Format("{0}", err), 0, TaleWorlds.Library.Debug.DebugColor.White, 17592186044416L);
                }
                Thread.Sleep(interval);
            }
        }


        public override void AfterStart()
        {
        }

        public override void HandleOnCloseMission()
        {
            try
            {
            }
            finally
            {
                base.HandleOnCloseMission();
            }
        }


        /// <summary>
        /// 2021.10.24 AutoCrossbowCore
        /// 离线模式在战斗场景才触发
        /// </summary>
        public override void OnMissionTick(float dt)
        {
            // intervalTimestamp starts at 0, so the first check fires. With Interval 200 and a
            // pass at 1000, a tick at 1150 is skipped and one at 1200 goes through.
            double now = MyTools.Utils.GetTimeStamp();
            if (now - intervalTimestamp >= Config.Instance.Interval)
            {
                try
                {
                    // OnlyPlayer limits the pass to the main agent, which may be null;
                    // AgentAutoMissile rejects null.
                    if (Config.Instance.OnlyPlayer)
                    {
                        // 仅玩家
                        AgentAutoMissile(Mission.MainAgent);
                    }
                    else
                    {
                        // 所有agent
                        foreach (Agent ag in Mission.AllAgents)
                        {
                            AgentAutoMissile(ag);
                        }
                    }

                }
                catch (Exception err)
                {
                    // An exception stops the rest of this pass and is shown on screen and logged.
                    // The timestamp is still advanced below, so the next try waits a full
                    // interval.
                    MyTools.Utils.DisplayMessage(string.Format("-- {0}", err));
                    TaleWorlds.Engine.MBDebug.Print(string.Format("{0}", err), 0, TaleWorlds.Library.Debug.DebugColor.White, 17592186044416L);
                }
                intervalTimestamp = now;
            }
        }

        //射出导弹
        private void AddMissile(Agent shooterAgent, MissionWeapon weapon, MissionWeapon ammoWeapon, Vec3 position, Vec3 velocity, Mat3 orientation)
        {
            // Mirrors the missile prefix with forced index -1, not offline, no rigid body and a
            // primary shot, and reads the created entity back from inputs[14].
            float missileBaseDamage = 0f;
            ammoWeapon.Amount = 1;
            var weaponData = ammoWeapon.GetWeaponData(true);
            var stats = ammoWeapon.GetWeaponStatsData();
            var direction = velocity;
            var speed = direction.Normalize();
            float missileSpeed = shooterAgent.Equipment[shooterAgent.GetWieldedItemIndex(Agent.HandIndex.MainHand)].CurrentUsageItem.MissileSpeed;
            // Shield-penetration damage comes from the crossbow's thrust damage, not from the
            // bolt.
            if (weapon.CurrentUsageItem.WeaponFlags.HasAnyFlag(WeaponFlags.CanPenetrateShield))
            {
                missileBaseDamage = weapon.CurrentUsageItem.ThrustDamage;
            }
            GameEntity missileEntity = null;
            object[] inputs = new object[] { -1, false, shooterAgent, weaponData, stats, missileBaseDamage, position, direction, orientation, missileSpeed, speed, false, null, true, missileEntity };
            int lastAddedMissileIndex = Utils.InvokeMethod<int>(Mission, "AddMissileAux", inputs);
            missileEntity = (GameEntity)inputs[14];
            var missile = new Mission.Missile(Mission, missileEntity);
            missile.ShooterAgent = shooterAgent;
            missile.Weapon = ammoWeapon;
            missile.Index = lastAddedMissileIndex;

            var dict = Utils.InvokeField<Dictionary<int, Mission.Missile>>(Mission, "_missiles");
            // Registering under the returned index lets the mission track the bolt; Add throws if
            // that index is already taken.
            dict.Add(lastAddedMissileIndex, missile);
        }

        // agent 自动发射
        bool AgentAutoMissile(Agent agent)
        {
            // Only human agents in the Active state fire; mounts and agents in any other state
            // return false.
            if (agent == null || !agent.IsHuman || (agent.State != AgentState.Active))
            {
                return false;
            }
            // With OnlyPlayerTeam on, agents of other teams are skipped, while an agent with no
            // team still passes.
            if (Config.Instance.OnlyPlayerTeam && agent.Team != null && !agent.Team.IsPlayerTeam)
            {
                return false;
            }
            // 检查agent是否装备弩
            var missileIndex = agent.GetWieldedItemIndex(Agent.HandIndex.MainHand);
            if (missileIndex.Equals(EquipmentIndex.None))
            {
                return false;
            }
            var missileUsingWeapon = agent.Equipment[missileIndex];
            // The wielded item must be a crossbow, and with ConsumeAmmo on it must hold at least
            // one loaded bolt, which also keeps the decrement below from going under zero.
            if (missileUsingWeapon.CurrentUsageItem.Item.ItemType != ItemTypeEnum.Crossbow || (Config.Instance.ConsumeAmmo && missileUsingWeapon.Ammo <= 0))
            {
                return false;
            }

            // Everything else set aside, the crossbow's StringId must match a non-empty
            // SpecialCrossbow setting.
            if (Config.Instance.SpecialCrossbow != "" && missileUsingWeapon.CurrentUsageItem.Item.StringId != Config.Instance.SpecialCrossbow)
            {
                return false;
            }

            // 检查弩是否在装填
            if (agent.GetCurrentActionStage(1) != Agent.ActionStage.AttackReady || agent.GetCurrentActionProgress(1) < 0.09)
            {
                // Reached when the action on channel 1 is not AttackReady or its progress is below
                // 0.09, so no bolt is fired that pass.
                return false;
            }


            // Defaults to the loaded AmmoWeapon; the loop below replaces it with the first of the
            // four weapon slots holding bolts of the same StringId.
            var missileWeapon = missileUsingWeapon.AmmoWeapon;
            var ammoItemId = missileUsingWeapon.AmmoWeapon.CurrentUsageItem.Item.StringId;

            foreach (var everySlotIndex in new EquipmentIndex[] { EquipmentIndex.Weapon0, EquipmentIndex.Weapon1, EquipmentIndex.Weapon2, EquipmentIndex.Weapon3 })
            {
                var item = agent.Equipment[everySlotIndex].CurrentUsageItem?.Item;
                if (item != null && item.ItemType == ItemTypeEnum.Bolts && item.StringId.Equals(ammoItemId))
                {
                    missileWeapon = agent.Equipment[everySlotIndex];
                    // Without ammo use the first match is taken as is. With it,
                    // SetWeaponAmmoAsClient gets the crossbow slot, that bolt slot and the
                    // crossbow's Ammo minus one, e.g. Ammo 3 gives 2.
                    if (!Config.Instance.ConsumeAmmo)
                    {
                        break;
                    }
                    else
                    {
                        // 消耗弹药， 设置提供的弹药数量-1
                        agent.SetWeaponAmmoAsClient(missileIndex, everySlotIndex, (short)(missileUsingWeapon.Ammo - 1));

                    }
                    break;
                }
            }

            MatrixFrame globalFrame = agent.AgentVisuals.GetGlobalFrame();
            MatrixFrame boneEntitialFrameWithIndex = agent.AgentVisuals.GetSkeleton().GetBoneEntitialFrameWithIndex((byte)agent.Monster.MainHandItemBoneIndex);
            // The bolt starts at the main-hand bone, converted from skeleton space into world
            // space through the agent's global frame.
            Vec3 position = globalFrame.TransformToParent(boneEntitialFrameWithIndex).origin;
            // Velocity points along the look direction with the crossbow's MissileSpeed as length,
            // and the orientation's forward axis is set to that direction before Orthonormalize
            // rebuilds the other axes.
            Vec3 velocity = agent.LookDirection * missileUsingWeapon.CurrentUsageItem.MissileSpeed;
            Mat3 orientation = Mat3.Identity;
            orientation.f = agent.LookDirection;
            orientation.Orthonormalize();

            AddMissile(agent, missileUsingWeapon, missileWeapon, position, velocity, orientation);

            // Behaviours are notified with hasRigidBody true and forced index -1 for each
            // auto-fired bolt.
            foreach (MissionBehaviour missionBehaviour in Mission.MissionBehaviours)
            {
                missionBehaviour.OnAgentShootMissile(agent, missileIndex, position, velocity, orientation, true, -1);
            }


            return true;
        }

    }
}
