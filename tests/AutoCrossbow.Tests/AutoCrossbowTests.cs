/*
 * Tests the auto-crossbow mod by running it inside the stub game. The static constructor loads the
 * sub-modules once. Each test then starts a fresh campaign, opens the launcher's battle, ticks it
 * and checks the missiles made or whether the crosshair shows. Config.Instance and the game's
 * static flags are shared by all tests. So each test instance saves the config values when it is
 * built, and Dispose puts them back and resets the reticule and mouse flags. Tests are not run in
 * parallel because they share this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoCrossbowCore;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.GauntletUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoCrossbow.Tests
{
    public class AutoCrossbowTests : IDisposable
    {
        /// <summary>
        /// Logs the shooter name from each OnAgentShootMissile call, in call order. This lets a
        /// test compare the mod's notifications with the missiles it created.
        /// </summary>
        private class ShotRecorder : MissionLogic
        {
            public readonly List<string> Shooters = new List<string>();

            public override void OnAgentShootMissile(Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, int forcedMissileIndex)
            {
                Shooters.Add(shooterAgent.Name);
            }
        }

        /// <summary>
        /// These are read when the instance is built. xUnit builds one instance per test, so each
        /// test saves the values it started with.
        /// </summary>
        private readonly bool _onlyPlayer = Config.Instance.OnlyPlayer, _onlyPlayerTeam = Config.Instance.OnlyPlayerTeam, _consumeAmmo = Config.Instance.ConsumeAmmo;
        private readonly string _specialCrossbow = Config.Instance.SpecialCrossbow;
        private readonly int _interval = Config.Instance.Interval;

        /// <summary>
        /// This runs once for the class. LoadSubModules appends to Module.SubModules, so loading
        /// again would list each sub-module twice and run its OnGameStart twice per campaign.
        /// </summary>
        static AutoCrossbowTests()
        {
            Module.LoadSubModules();
        }

        public void Dispose()
        {
            Config.Instance.OnlyPlayer = _onlyPlayer;
            Config.Instance.OnlyPlayerTeam = _onlyPlayerTeam;
            Config.Instance.ConsumeAmmo = _consumeAmmo;
            Config.Instance.SpecialCrossbow = _specialCrossbow;
            Config.Instance.Interval = _interval;
            BannerlordConfig.DisplayTargetingReticule = true;
            ScreenManager.MouseVisible = false;
        }

        // The game's part: a new campaign, then the launcher's battle, to which the mod adds its logic.
        private static Mission OpenBattle()
        {
            // StartCampaign first replaces OnMissionStartedEvent, so listeners from earlier
            // campaigns no longer fire. Mission.Open then raises the event before the launcher
            // adds the crosshair behaviour, so the mod's logic comes first in MissionBehaviours.
            Module.StartCampaign();
            return Launcher.Program.OpenBattle();
        }

        // One tick of the battle, then whether its screen shows the crosshair.
        private static bool CrosshairShows(Mission mission)
        {
            // IsVisible changes only in OnMissionTick, so every check needs a tick after the state
            // is changed.
            mission.Tick(1f / 60f);
            return mission.MissionBehaviours.OfType<MissionGauntletCrosshair>().Single().IsVisible;
        }

        private static void Load(Agent agent, short ammo, short reloadPhase)
        {
            // MissionWeapon is a struct, and WieldedWeapon returns a copy. The edited copy must be
            // written back through the equipment indexer to take effect.
            MissionWeapon weapon = agent.WieldedWeapon;
            weapon.Ammo = ammo;
            weapon.ReloadPhase = reloadPhase;
            agent.Equipment[agent.WieldedItemIndex] = weapon;
        }

        /// <summary>
        /// This gives shooter names in the order of the mission's missile dictionary values, joined
        /// with commas.
        /// </summary>
        private static string Shooters(Mission mission) => string.Join(",", mission.Missiles.Select(missile => missile.ShooterAgent.Name));

        [Fact]
        public void AimingCrossbowsFireOnTheirOwn()
        {
            Mission mission = OpenBattle();
            ShotRecorder recorder = new ShotRecorder();
            mission.AddMissionBehaviour(recorder);
            // One tick is enough here. The three agents aiming loaded crossbows fire, the archer
            // holds a bow, and the last crossbowman is still mid-reload.
            mission.Tick(1f / 60f);

            Mission.Missile bolt = mission.Missiles.First();
            Assert.Same(mission.MainAgent, bolt.ShooterAgent);
            Assert.Equal("bolt_a", bolt.Weapon.CurrentUsageItem.Item.StringId);
            // The player stands at y = 0, so AddAgent faces it along +y. The value 70 is
            // crossbow_a's MissileSpeed in that direction.
            Assert.Equal(70f, bolt.Entity.Velocity.y);
            Assert.Equal("Player,Companion,Enemy crossbowman", Shooters(mission));
            Assert.Equal(Shooters(mission), string.Join(",", recorder.Shooters));
        }

        [Fact]
        public void OnlyCombatMissionsWithASceneGetTheLogic()
        {
            Module.StartCampaign();
            // A non-combat mission and a mission without a scene get no behaviours. A combat
            // mission with a scene gets exactly one, since Mission.Open adds nothing itself.
            Assert.Empty(Mission.Open(Mission.MissionCombatType.NoCombat, new Scene()).MissionBehaviours);
            Assert.Empty(Mission.Open(Mission.MissionCombatType.Combat, null).MissionBehaviours);
            Assert.Single(Mission.Open(Mission.MissionCombatType.Combat, new Scene()).MissionBehaviours);
        }

        [Theory]
        [InlineData(true, false, "", "Player")]
        [InlineData(false, true, "", "Player,Companion")]
        [InlineData(false, false, "crossbow_b", "Companion")]
        public void SettingsChooseWhoFires(bool onlyPlayer, bool onlyPlayerTeam, string specialCrossbow, string shooters)
        {
            Config.Instance.OnlyPlayer = onlyPlayer;
            Config.Instance.OnlyPlayerTeam = onlyPlayerTeam;
            Config.Instance.SpecialCrossbow = specialCrossbow;
            Mission mission = OpenBattle();
            mission.Tick(1f / 60f);
            Assert.Equal(shooters, Shooters(mission));
        }

        [Fact]
        public void ConsumeAmmoCountsDownAndStopsAtNone()
        {
            Config.Instance.ConsumeAmmo = true;
            // With interval 0, a volley can come every tick. The enemy starts with 5 bolts, so
            // after 6 ticks it has fired 5 and ammo stays at 0 rather than going negative.
            Config.Instance.Interval = 0;
            Mission mission = OpenBattle();
            Agent enemy = mission.AllAgents.Single(agent => agent.Name == "Enemy crossbowman");
            for (int tick = 0; tick < 6; tick++)
            {
                mission.Tick(1f / 60f);
            }
            Assert.Equal(0, enemy.WieldedWeapon.Ammo);
            Assert.Equal(5, mission.Missiles.Count(missile => missile.ShooterAgent == enemy));
        }

        [Fact]
        public void NoVolleyInsideTheInterval()
        {
            // With this interval, the second tick fires nothing, and the count stays at the three
            // missiles from the first tick.
            Config.Instance.Interval = 60000;
            Mission mission = OpenBattle();
            mission.Tick(1f / 60f);
            mission.Tick(1f / 60f);
            Assert.Equal(3, mission.Missiles.Count());
        }

        [Fact]
        public void CrosshairShowsForACrossbowOnlyWhileLoadedOrWithAmmo()
        {
            Mission mission = OpenBattle();
            Assert.True(CrosshairShows(mission));
            // A crossbow with no ammo and reload phase 0 hides the crosshair. Reload phase 2
            // counts as loaded and shows it again.
            Load(mission.MainAgent, 0, 0);
            Assert.False(CrosshairShows(mission));
            Load(mission.MainAgent, 0, 2);
            Assert.True(CrosshairShows(mission));
            mission.MainAgent = mission.AllAgents.Single(agent => agent.Name == "Enemy archer");
            // A bow with no ammo still shows the crosshair, because the ammo rule applies only to
            // crossbows.
            Load(mission.MainAgent, 0, 0);
            Assert.True(CrosshairShows(mission));
        }

        [Fact]
        public void CrosshairHidesInAConversationWithTheMouseOrWithoutTheReticule()
        {
            Mission mission = OpenBattle();
            // Each cause is set alone and undone before the next, so each assertion tests a single
            // reason for hiding.
            mission.Mode = MissionMode.Conversation;
            Assert.False(CrosshairShows(mission));
            mission.Mode = MissionMode.Battle;
            ScreenManager.MouseVisible = true;
            Assert.False(CrosshairShows(mission));
            ScreenManager.MouseVisible = false;
            BannerlordConfig.DisplayTargetingReticule = false;
            Assert.False(CrosshairShows(mission));
        }
    }
}
