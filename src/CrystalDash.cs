/*
 * Holds the player's movement state when a dash begins and writes it back shortly after the dash
 * ends, but only in the map whose SID each hook compares against. DashBegin stores a
 * PreserveComponent snapshot on the player, DashEnd releases it, and the Update hook counts down
 * 0.1 seconds before copying the snapshot back and removing the component. Bounces, super jumps,
 * boosters, dream dashes and cassette flights remove the component first, so the speed they set is
 * kept.
 */
using System;
using Monocle;
using Microsoft.Xna.Framework;
using Celeste;

namespace Celeste.Mod.CrystalDash;

public class CrystalDashModule : EverestModule {
    /// <summary>
    /// Set by the constructor; the static Settings, Session and SaveData accessors cast through it,
    /// so they need the module to have been constructed.
    /// </summary>
    public static CrystalDashModule Instance { get; private set; }

    public override Type SettingsType => typeof(CrystalDashModuleSettings);
    public static CrystalDashModuleSettings Settings => (CrystalDashModuleSettings) Instance._Settings;

    public override Type SessionType => typeof(CrystalDashModuleSession);
    public static CrystalDashModuleSession Session => (CrystalDashModuleSession) Instance._Session;

    public override Type SaveDataType => typeof(CrystalDashModuleSaveData);
    public static CrystalDashModuleSaveData SaveData => (CrystalDashModuleSaveData) Instance._SaveData;

    public CrystalDashModule() {
        Instance = this;
        Logger.SetLogLevel(nameof(CrystalDashModule), LogLevel.Verbose);
    }

    /// <summary>
    /// Every hook added here is removed again in Unload; a hook added to one list but not the other
    /// would stay attached after unloading.
    /// </summary>
    public override void Load() {
        On.Celeste.Player.DashBegin += modDashBegin;
        On.Celeste.Player.DashEnd += modDashEnd;
        On.Celeste.Player.Update += modUpdate;
        On.Celeste.Player.Bounce += modBounce;
        On.Celeste.Player.SideBounce += modSideBounce;
        On.Celeste.Player.SuperBounce += modSuperBounce;
        On.Celeste.Player.SuperJump += modSuperJump;
        On.Celeste.Player.SuperWallJump += modSuperWallJump;
        On.Celeste.Player.BoostBegin += modBoostBegin;
        On.Celeste.Player.DreamDashBegin += modDreamDashBegin;
        On.Celeste.Player.StartCassetteFly += modStartCassetteFly;
    }

    /// <summary>
    /// Used by the external-speed hooks: dropping the snapshot before the original runs means the
    /// Update hook finds no component and never restores the old speed over the new one. Outside
    /// the map it does nothing.
    /// </summary>
    private void RemoveComponent(Player self) {
        if (self.SceneAs<Level>().Session.Area.GetSID() == "Quanoren/CrystalDash/CrystalDash") {
            PreserveComponent p = self.Get<PreserveComponent>();
            if (p != null) self.Remove(p);
        }
    }

    // In the case of external speed change, stop preserving logic
    private void modBounce(On.Celeste.Player.orig_Bounce orig, Player self, float fromY) {
        RemoveComponent(self);
        orig.Invoke(self, fromY);
    }

    private bool modSideBounce(On.Celeste.Player.orig_SideBounce orig, Player self, int dir, float fromX, float fromY) {
        RemoveComponent(self);
        return orig.Invoke(self, dir, fromX, fromY);
    }

    private void modSuperBounce(On.Celeste.Player.orig_SuperBounce orig, Player self, float fromY) {
        RemoveComponent(self);
        orig.Invoke(self, fromY);
    }

    private void modSuperJump(On.Celeste.Player.orig_SuperJump orig, Player self) {
        RemoveComponent(self);
        orig.Invoke(self);
    }

    private void modSuperWallJump(On.Celeste.Player.orig_SuperWallJump orig, Player self, int dir) {
        RemoveComponent(self);
        orig.Invoke(self, dir);
    }

    private void modBoostBegin(On.Celeste.Player.orig_BoostBegin orig, Player self) {
        RemoveComponent(self);
        orig.Invoke(self);
    } 

    private void modDreamDashBegin(On.Celeste.Player.orig_DreamDashBegin orig, Player self) {
        RemoveComponent(self);
        orig.Invoke(self);
    }

    private void modStartCassetteFly(On.Celeste.Player.orig_StartCassetteFly orig, Player self, Vector2 target, Vector2 control) {
        RemoveComponent(self);
        orig.Invoke(self, target, control);
    }

    /// <summary>
    /// A first dash snapshots speed, AutoJump, variable-jump and forced-move state before orig
    /// changes them. A dash while a component already exists, such as a second dash inside the 0.1
    /// s window, keeps the older snapshot and only rearms it, so the restored state is the one from
    /// before the first dash.
    /// </summary>
    private void modDashBegin(On.Celeste.Player.orig_DashBegin orig, Player self) {
        if (self.SceneAs<Level>().Session.Area.GetSID() == "Quanoren/CrystalDash/CrystalDash") {
            PreserveComponent p = self.Get<PreserveComponent>();
            if (p == null) {
                self.Add(new PreserveComponent(self.Speed, self.AutoJump, self.varJumpTimer, self.launched, self.varJumpSpeed, self.forceMoveX, self.forceMoveXTimer));
            } else {
                p.waiting = true;
                p.timer = .1f;
            }
        }
        orig.Invoke(self);
    }

    /// <summary>
    /// orig runs first; clearing waiting then lets the Update hook start its countdown. If no
    /// snapshot exists, for example because a bounce removed it, there is nothing to release.
    /// </summary>
    private void modDashEnd(On.Celeste.Player.orig_DashEnd orig, Player self) {
        orig.Invoke(self);
        if (self.SceneAs<Level>().Session.Area.GetSID() == "Quanoren/CrystalDash/CrystalDash") {
            PreserveComponent p = self.Get<PreserveComponent>();
            if (p == null) return;
            p.waiting = false;
        }
    }

    /// <summary>
    /// Runs after orig so the restore overrides whatever the frame computed. The timer drops only
    /// while not waiting; at 60 FPS DeltaTime is about 0.0167, so roughly six updates after the
    /// dash ends the seven saved fields are written back and the component removed.
    /// </summary>
    private void modUpdate(On.Celeste.Player.orig_Update orig, Player self) {
        orig.Invoke(self);
        if (self.SceneAs<Level>().Session.Area.GetSID() == "Quanoren/CrystalDash/CrystalDash") {
            PreserveComponent p = self.Get<PreserveComponent>();
            if (p == null) return;
            if (!p.waiting) {
                p.timer -= Engine.DeltaTime;
                if (p.timer <= 0) {
                    self.Speed = p.prevSpeed;
                    self.AutoJump = p.prevAutoJump;
                    self.varJumpTimer = p.prevVarJumpTimer;
                    self.launched = p.prevLaunched;
                    self.varJumpSpeed = p.prevVarJumpSpeed;
                    self.forceMoveX = p.prevForceMoveX;
                    self.forceMoveXTimer = p.prevForceMoveXTimer;
                    self.Remove(p);
                }
            }
        }
    }

    public override void Unload() {
        On.Celeste.Player.DashBegin -= modDashBegin;
        On.Celeste.Player.DashEnd -= modDashEnd;
        On.Celeste.Player.Update -= modUpdate;
        On.Celeste.Player.Bounce -= modBounce;
        On.Celeste.Player.SideBounce -= modSideBounce;
        On.Celeste.Player.SuperBounce -= modSuperBounce;
        On.Celeste.Player.SuperJump -= modSuperJump;
        On.Celeste.Player.SuperWallJump -= modSuperWallJump;
        On.Celeste.Player.BoostBegin -= modBoostBegin;
        On.Celeste.Player.DreamDashBegin -= modDreamDashBegin;
        On.Celeste.Player.StartCassetteFly -= modStartCassetteFly;
    }

}

/// <summary>
/// Empty types registered through SettingsType, SessionType and SaveDataType; they hold no options
/// or state.
/// </summary>
public class CrystalDashModuleSettings : EverestModuleSettings {

}

public class CrystalDashModuleSession : EverestModuleSession {

}

public class CrystalDashModuleSaveData : EverestModuleSaveData {

}
