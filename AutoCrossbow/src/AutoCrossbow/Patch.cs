/*
 * Replaces several Mission and MissionState routines with Harmony prefix methods that write their
 * own result and return false, which makes Harmony skip the game's original method. The crosshair
 * prefix is bound by attribute to MissionGauntletCrosshair.GetShouldCrosshairBeVisible. It hides
 * the reticule for a crossbow that is neither loaded nor past reload phase 1. The mission-state
 * prefix rebuilds the per-frame tick, driving loading, fast-forward, timed ending and the popping
 * of a finished state. The missile prefix builds a projectile through the mission's non-public
 * AddMissileAux, registers it in the private _missiles dictionary and then tells every mission
 * behaviour about the shot.
 */
using System;
using HarmonyLib;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Core;
using System.Collections.Generic;
using static TaleWorlds.MountAndBlade.Mission;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.Missions;
using TaleWorlds.MountAndBlade.View.Screen;
using System.Reflection;
using System.Reflection.Emit;
using TaleWorlds.MountAndBlade.GauntletUI;
using TaleWorlds.Engine;
using TaleWorlds.Engine.Screens;
using System.Windows.Forms;

namespace AutoCrossbowCore.Patch
{
    [HarmonyPatch(typeof(MissionGauntletCrosshair), "GetShouldCrosshairBeVisible")]
    public class MissionGauntletCrosshairPatch
    {
        /// <summary>
        /// 对准星可见性 的 判定
        /// </summary>
        private static bool Prefix(MissionGauntletCrosshair __instance, ref bool __result)
        {
            // Starts from hidden, so every failed check below leaves the crosshair off; no later
            // path sets false again.
            __result = false;
            // The crosshair is considered only when the reticule option is on, no conversation is
            // running and the mouse cursor is hidden, so menus and dialogue never show it.
            if (BannerlordConfig.DisplayTargetingReticule && __instance.Mission.Mode != MissionMode.Conversation && !ScreenManager.GetMouseVisibility())
            {
                Agent agent = __instance.Mission.MainAgent;
                if (agent != null)
                {
                    if (!agent.WieldedWeapon.IsEmpty)
                    {
                        MissionWeapon wieldedWeapon = agent.WieldedWeapon;


                        // Any ranged weapon qualifies, but not while the character view is open or
                        // a custom camera is active.
                        if (wieldedWeapon.CurrentUsageItem.IsRangedWeapon && !__instance.MissionScreen.IsViewingChar() && __instance.MissionScreen.CustomCamera == null)
                        {
                            // Bows, throwing weapons and other non-crossbow ranged items show the
                            // crosshair once the checks above pass.
                            if (wieldedWeapon.CurrentUsageItem.WeaponClass != WeaponClass.Crossbow)
                            {
                                __result = true;
                            }
                            // A crossbow shows it only when reload is past phase 1 or it holds
                            // ammo; for example, Ammo 0 with ReloadPhase 0 keeps the result false,
                            // while Ammo 1 turns it on.
                            if (wieldedWeapon.ReloadPhase > 1 || wieldedWeapon.Ammo > 0)
                            {
                                __result = true;
                            }
                        }


                    }
                }
            }
            // Returning false stops the game's own visibility check from running, so __result is
            // the final answer.
            return false;
        }

    }







    public class MakeSoundPatch
    {
        /// <summary>
        /// Returns true, which lets the original sound method run unchanged.
        /// </summary>
        private static bool Prefix(Mission __instance, int soundIndex, Vec3 position, bool soundCanBePredicted, bool isReliable, int relatedAgent1, int relatedAgent2)
        {
            return true;
        }

    }

    // MissionState.OnTick -> MissionState.TickMission -> Mission.Tick
    public class MissionStatePatch
    {
        /// <summary>
        /// Follows the call chain noted above and returns false so the original OnTick body is
        /// skipped.
        /// </summary>
        private static bool Prefix(MissionState __instance, float realDt)
        {
            // Invokes the non-public instance OnTick declared on GameState on this state with the
            // same realDt, before any mission work.
            typeof(TaleWorlds.Core.GameState).GetMethod("OnTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(__instance, new object[] { realDt });

            // 由buff加载完成 进入 展示战斗
            Mission _mission = MyTools.Utils.InvokeField<Mission>(__instance, "_mission");
            // A mission still being created or initialized only advances loading, through the
            // state's TickLoading called by name.
            if (_mission.CurrentState == Mission.State.NewlyCreated || _mission.CurrentState == Mission.State.Initializing)
            {
                MyTools.Utils.InvokeMethod<object>(__instance, "TickLoading", new object[] { realDt });
            }
            else if (_mission.CurrentState == Mission.State.Continuing || _mission.MissionEnded())
            {
                // A pending fast-forward amount is consumed at once in 0.033 steps and reset to
                // zero, so it is applied a single time.
                if (__instance.MissionFastForwardAmount != 0f)
                {
                    _mission.FastForwardMission(__instance.MissionFastForwardAmount, 0.033f);
                    __instance.MissionFastForwardAmount = 0f;
                }
                bool missionScreenHasEnded = false;
                // A MissionEndTime of zero means no timed ending; once mission time passes a
                // nonzero end time, the mission is ended and the normal tick below is skipped for
                // this frame.
                if (__instance.MissionEndTime != 0f && _mission.Time > __instance.MissionEndTime)
                {
                    _mission.EndMission();
                    missionScreenHasEnded = true;
                }


                try
                {
                    if (!missionScreenHasEnded)
                    {
                        // 显示战斗
                        if (__instance.Handler == null || __instance.Handler.RenderIsReady())
                        {
                            // The mission advances only when there is no handler or the handler
                            // reports that rendering is ready.
                            MyTools.Utils.InvokeMethod<object>(__instance, "TickMission", new object[] { realDt });
                        }
                    }
                    // When the timed end fired while editor mission mode is on, that mode is left
                    // first and the mission gets one more tick.
                    if (missionScreenHasEnded && MBEditor._isEditorMissionOn)
                    {
                        MBEditor.LeaveEditMissionMode();
                        // 显示战斗
                        MyTools.Utils.InvokeMethod<object>(__instance, "TickMission", new object[] { realDt });
                    }
                }
                catch
                {
                    // Any exception from the tick is swallowed and shown only as a short on-screen
                    // message.
                    MyTools.Utils.DisplayMessage("-- error --");
                }
            }
            // Checked after the tick, so a mission that reached Over during this frame has its
            // state popped in the same call.
            if (_mission.CurrentState == Mission.State.Over)
            {
                Game.Current.GameStateManager.PopState();
            }
            return false;
        }

    }


    public class OnAgentShootMissilePatch
    {
        /// <summary>
        /// 2021.10.25 AutoCrossbowCore
        /// 抄袭 战斗cheat， 用于补充射击视角的箭矢
        /// </summary>
        private static bool Prefix(Mission __instance, Agent shooterAgent, EquipmentIndex weaponIndex, Vec3 position, Vec3 velocity, Mat3 orientation, bool hasRigidBody, bool isPrimaryWeaponShot, int forcedMissileIndex)
        {
            try
            {
                // Prints the shooter's name on screen for each shot handled here.
                MyTools.Utils.DisplayMessage(string.Format("== OnAgentShootMissile, {0} ==", shooterAgent.Name));
                MissionWeapon ammo;
                GameEntity missileEntity = null;

                float missileBaseDamage = 0f;
                // A ranged consumable item, such as a throwing weapon, is its own projectile; any
                // other launcher fires its loaded AmmoWeapon.
                if (shooterAgent.Equipment[weaponIndex].CurrentUsageItem.IsRangedWeapon && shooterAgent.Equipment[weaponIndex].CurrentUsageItem.IsConsumable)
                {
                    // thrown
                    ammo = shooterAgent.Equipment[weaponIndex];
                }
                else
                {
                    ammo = shooterAgent.Equipment[weaponIndex].AmmoWeapon;
                    // Only a launcher flagged CanPenetrateShield passes a base damage, taken from
                    // its thrust damage; the others leave it at 0.
                    if (shooterAgent.Equipment[weaponIndex].CurrentUsageItem.WeaponFlags.HasAnyFlag(WeaponFlags.CanPenetrateShield))
                    {
                        missileBaseDamage = shooterAgent.Equipment[weaponIndex].CurrentUsageItem.ThrustDamage;
                    }
                }
                ammo.Amount = 1;
                var weaponData = ammo.GetWeaponData(true);
                var stats = ammo.GetWeaponStatsData();
                var direction = velocity;
                // Normalize turns direction into the heading, and its return value is kept as
                // speed and passed to AddMissileAux next to the launcher's MissileSpeed.
                var speed = direction.Normalize();
                // isOffline is true only for a network client with no forced index; such a shot
                // goes through AddMissileAux but is not recorded in _missiles below.
                bool isOffline = GameNetwork.IsClient && forcedMissileIndex == -1;
                // Missile speed comes from the main-hand item, not from the weaponIndex slot.
                float missileSpeed = shooterAgent.Equipment[shooterAgent.GetWieldedItemIndex(Agent.HandIndex.MainHand)].CurrentUsageItem.MissileSpeed;

                int lastAddedMissileIndex;
                Type ThisType = __instance.GetType();
                MethodInfo theMethod = ThisType.GetMethod("AddMissileAux", BindingFlags.NonPublic | BindingFlags.Instance);
                // The argument order must match AddMissileAux exactly; the last slot is an out
                // parameter that reflection writes back into the array.
                object[] InvokeParams = new object[] { forcedMissileIndex, isOffline, shooterAgent, weaponData, stats, missileBaseDamage, position, direction, orientation, missileSpeed,
                        speed, hasRigidBody, null, isPrimaryWeaponShot, missileEntity };
                lastAddedMissileIndex = (int)theMethod.Invoke(__instance, InvokeParams);
                // The created entity is read back from the array, because the local missileEntity
                // is not updated by the reflective call.
                missileEntity = (GameEntity)InvokeParams[14];


                // Non-offline shots get a Missile keyed by the index AddMissileAux returned;
                // Dictionary.Add throws on an index already present, which lands in the catch
                // below.
                if (!isOffline)
                {
                    var missile = new Missile(__instance, missileEntity);
                    missile.ShooterAgent = shooterAgent;
                    missile.Weapon = ammo;
                    missile.Index = lastAddedMissileIndex;

                    FieldInfo thisFieldInfo = ThisType.GetField("_missiles", BindingFlags.NonPublic | BindingFlags.Instance);
                    Dictionary<int, Missile> dict = (Dictionary<int, Missile>)thisFieldInfo.GetValue(__instance);
                    dict.Add(lastAddedMissileIndex, missile);

                    MatrixFrame globalFrame = shooterAgent.AgentVisuals.GetGlobalFrame();
                    MatrixFrame boneEntitialFrameWithIndex = shooterAgent.AgentVisuals.GetSkeleton().GetBoneEntitialFrameWithIndex((byte)shooterAgent.Monster.MainHandItemBoneIndex);
                    MatrixFrame matrixFrame = globalFrame.TransformToParent(boneEntitialFrameWithIndex);

                    Vec3 rotationFrameOrigin = globalFrame.origin + globalFrame.rotation.f - matrixFrame.origin;
                    rotationFrameOrigin.Normalize();

                    Mat3 rotationFrameMat = Mat3.Identity;
                    rotationFrameMat.f = rotationFrameOrigin;
                    rotationFrameMat.Orthonormalize();


                    Mat3 latestVel = Mat3.Identity;
                    latestVel.f = direction;
                    latestVel.Orthonormalize();
                }

                // Every mission behaviour then receives OnAgentShootMissile with the original
                // arguments, including the unmodified velocity.
                foreach (MissionBehaviour missionBehaviour in __instance.MissionBehaviours)
                {
                    missionBehaviour.OnAgentShootMissile(shooterAgent, weaponIndex, position, velocity, orientation, hasRigidBody, forcedMissileIndex);
                }
            }
            catch (Exception err)
            {
                // Failures appear in a Windows Forms message box with the exception and inner
                // exception messages; false is still returned, so no shot is made.
                MessageBox.Show(err.Message + "\n\n" + err.InnerException?.Message);
            }
            return false;

        }

    }

}
