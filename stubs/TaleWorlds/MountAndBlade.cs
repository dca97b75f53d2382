// Stand-in for the game's API (TaleWorlds.MountAndBlade): missions, agents and the module loader, plain values only, the members the mod calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade.View;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected internal virtual void OnSubModuleLoad()
        {
        }

        protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }
    }

    // The host's part: loads the modules found under the game's folder and starts a campaign.
    public static class Module
    {
        public static readonly List<MBSubModuleBase> SubModules = new List<MBSubModuleBase>();

        // Reads Modules/*/SubModule.xml, loads the DLL each sub-module names (beside the program) and creates its class.
        public static void LoadSubModules()
        {
            foreach (string moduleFolder in Directory.GetDirectories(Path.Combine(BasePath.Name, "Modules")))
            {
                XmlDocument descriptor = new XmlDocument();
                descriptor.Load(Path.Combine(moduleFolder, "SubModule.xml"));
                foreach (XmlElement node in descriptor.SelectNodes("Module/SubModules/SubModule"))
                {
                    Assembly assembly = Assembly.LoadFrom(Path.Combine(BasePath.Name, node["DLLName"].GetAttribute("value")));
                    MBSubModuleBase subModule = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(node["SubModuleClassType"].GetAttribute("value"), true));
                    subModule.OnSubModuleLoad();
                    SubModules.Add(subModule);
                }
            }
        }

        // A new campaign: its own event listeners, each sub-module's OnGameStart, then each behaviour added registers its events.
        public static void StartCampaign()
        {
            CampaignEvents.OnMissionStartedEvent = new MbEvent<IMission>();
            CampaignGameStarter starter = new CampaignGameStarter();
            Game.Current = new Game();
            foreach (MBSubModuleBase subModule in SubModules)
            {
                subModule.OnGameStart(Game.Current, starter);
            }
            foreach (CampaignBehaviorBase behavior in starter.Behaviors)
            {
                behavior.RegisterEvents();
            }
        }
    }

    public static class BannerlordConfig
    {
        public static bool DisplayTargetingReticule = true;
    }

    public static class GameNetwork
    {
        public static bool IsClient;
    }

    public static class MBEditor
    {
        public static bool _isEditorMissionOn;

        public static void LeaveEditMissionMode()
        {
            _isEditorMissionOn = false;
        }
    }

    public class MissionState : GameState
    {
        public float MissionFastForwardAmount, MissionEndTime;
        public IMissionSystemHandler Handler;
    }

    public class Team
    {
        public bool IsPlayerTeam;
    }

    public class MBAgentVisuals
    {
        public MatrixFrame Frame;
        public Skeleton Skeleton = new Skeleton();

        public MatrixFrame GetGlobalFrame() => Frame;
        public Skeleton GetSkeleton() => Skeleton;
    }

    public class MissionEquipment
    {
        private readonly MissionWeapon[] _weapons = new MissionWeapon[4];

        public MissionWeapon this[EquipmentIndex index]
        {
            get => _weapons[(int)index];
            set => _weapons[(int)index] = value;
        }
    }

    public class Agent
    {
        public enum HandIndex { MainHand, OffHand }

        public enum ActionStage { None, AttackReady, ReloadMidPhase }

        public string Name;
        public bool IsHuman = true;
        public AgentState State = AgentState.Active;
        public Team Team;
        public Monster Monster = new Monster();
        public MBAgentVisuals AgentVisuals = new MBAgentVisuals();
        public MissionEquipment Equipment = new MissionEquipment();
        public EquipmentIndex WieldedItemIndex = EquipmentIndex.None;
        public ActionStage CurrentActionStage;
        public float CurrentActionProgress;
        public Vec3 LookDirection;

        public MissionWeapon WieldedWeapon => WieldedItemIndex == EquipmentIndex.None ? new MissionWeapon() : Equipment[WieldedItemIndex];

        /// <summary>
        /// The hand is ignored here, so the off hand gives the main-hand slot too. In the game each
        /// hand has its own wielded slot.
        /// </summary>
        public EquipmentIndex GetWieldedItemIndex(HandIndex index) => WieldedItemIndex;
        /// <summary>
        /// The channel is ignored here. The game tracks a separate action for each animation
        /// channel.
        /// </summary>
        public ActionStage GetCurrentActionStage(int channelNo) => CurrentActionStage;
        public float GetCurrentActionProgress(int channelNo) => CurrentActionProgress;

        public void SetWeaponAmmoAsClient(EquipmentIndex equipmentIndex, EquipmentIndex ammoSlotIndex, short ammo)
        {
            MissionWeapon weapon = Equipment[equipmentIndex];
            weapon.Ammo = ammo;
            Equipment[equipmentIndex] = weapon;
        }
    }

    public abstract class MissionBehaviour
    {
        public Mission Mission { get; internal set; }

        public virtual void AfterStart()
        {
        }

        public virtual void HandleOnCloseMission()
        {
        }

        public virtual void OnMissionTick(float dt)
        {
        }

        public virtual void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
        {
        }
    }

    public abstract class MissionLogic : MissionBehaviour
    {
    }

    public class Mission : IMission
    {
        public enum State { NewlyCreated, Initializing, Continuing, Over }

        public enum MissionCombatType { Combat, NoCombat }

        public class Missile
        {
            public readonly GameEntity Entity;
            public Agent ShooterAgent;
            public MissionWeapon Weapon;
            public int Index;

            public Missile(Mission mission, GameEntity entity)
            {
                Entity = entity;
            }
        }

        public static Mission Current;
        public MissionCombatType CombatType;
        public Scene Scene;
        public MissionMode Mode = MissionMode.Battle;
        public State CurrentState = State.Continuing;
        public float Time;
        public Agent MainAgent;
        public readonly List<Agent> AllAgents = new List<Agent>();
        public readonly List<MissionBehaviour> MissionBehaviours = new List<MissionBehaviour>();
        private readonly Dictionary<int, Missile> _missiles = new Dictionary<int, Missile>();
        private int _nextMissileIndex;

        public IEnumerable<Missile> Missiles => _missiles.Values;

        // Makes the mission the current one; during a campaign, the campaign is told of it.
        public static Mission Open(MissionCombatType combatType, Scene scene)
        {
            Current = new Mission { CombatType = combatType, Scene = scene };
            CampaignEvents.OnMissionStartedEvent?.Invoke(Current);
            return Current;
        }

        public void AddMissionBehaviour(MissionBehaviour missionBehaviour)
        {
            missionBehaviour.Mission = this;
            MissionBehaviours.Add(missionBehaviour);
        }

        /// <summary>
        /// Only the behaviours' OnMissionTick runs here. The game's tick also moves agents and
        /// missiles.
        /// </summary>
        public void Tick(float dt)
        {
            foreach (MissionBehaviour missionBehaviour in MissionBehaviours)
            {
                missionBehaviour.OnMissionTick(dt);
            }
        }

        // Makes the missile's entity where it leaves the weapon; returns the missile's index.
        private int AddMissileAux(int forcedMissileIndex, bool isPrediction, Agent shooterAgent, WeaponData weaponData, WeaponStatsData[] weaponStatsData, float damageBonus, Vec3 position, Vec3 direction, Mat3 orientation, float baseSpeed, float speed, bool addRigidBody, GameEntity gameEntityToIgnore, bool isPrimaryWeaponShot, out GameEntity missileEntity)
        {
            // Only a plain entity with this frame and velocity is made here. Weapon data, damage
            // bonus, base speed and the rigid body flag are ignored, unlike the game, which spawns
            // a simulated missile in the scene.
            missileEntity = new GameEntity { Frame = new MatrixFrame(orientation, position), Velocity = direction * speed };
            return _nextMissileIndex++;
        }

        public bool MissionEnded() => CurrentState == State.Over;

        /// <summary>
        /// The body is empty here. The game's version simulates the mission forward by the given
        /// time in steps.
        /// </summary>
        public void FastForwardMission(float time, float stepTime)
        {
        }

        public void EndMission()
        {
            CurrentState = State.Over;
        }
    }
}

namespace TaleWorlds.MountAndBlade.View
{
    public interface IMissionSystemHandler
    {
        bool RenderIsReady();
    }
}

namespace TaleWorlds.MountAndBlade.View.Screen
{
    public class MissionScreen
    {
        public TaleWorlds.Engine.Camera CustomCamera;
        public bool ViewingChar;

        public bool IsViewingChar() => ViewingChar;
    }
}

namespace TaleWorlds.MountAndBlade.View.Missions
{
    public class MissionView : MissionBehaviour
    {
        public TaleWorlds.MountAndBlade.View.Screen.MissionScreen MissionScreen;
    }
}

namespace TaleWorlds.MountAndBlade.GauntletUI
{
    public class MissionGauntletCrosshair : TaleWorlds.MountAndBlade.View.Missions.MissionView
    {
        public bool IsVisible;

        // Each tick the screen asks whether the crosshair shows.
        public override void OnMissionTick(float dt)
        {
            IsVisible = GetShouldCrosshairBeVisible();
        }

        // The game's own rule, which the mod's patch replaces. Not inlined, so that Harmony can patch its calls.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool GetShouldCrosshairBeVisible() => BannerlordConfig.DisplayTargetingReticule && Mission.MainAgent != null && !Mission.MainAgent.WieldedWeapon.IsEmpty && Mission.MainAgent.WieldedWeapon.CurrentUsageItem.IsRangedWeapon;
    }
}
