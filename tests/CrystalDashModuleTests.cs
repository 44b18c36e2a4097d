/*
 * Checks with xunit that the loaded module snapshots a player's movement fields when a dash begins
 * in the level with the given SID, and writes them back on the sixth Update after DashEnd. Each
 * test builds a running player, calls the player's methods in the order the game would, which
 * fires the stubbed hooks, and compares seven fields before and after. Other tests show what
 * resets, cancels or pauses that countdown: a second dash, the eight outside calls, another level,
 * and Unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Celeste;
using Celeste.Mod;
using Celeste.Mod.CrystalDash;
using Microsoft.Xna.Framework;
using Xunit;

namespace CrystalDash.Tests;

// The module's Instance and the hooks are static: these tests stay in one class, which xunit runs one at a time.
public class CrystalDashModuleTests : IDisposable {
    private const string SID = "Quanoren/CrystalDash/CrystalDash";

    /// <summary>
    /// One entry for each hooked Player method other than DashBegin, DashEnd and Update. The
    /// stubbed methods change no field, so any effect seen comes from the module's hooks.
    /// SideBounce also checks that the hook still returns true, the value the stub's orig gives.
    /// </summary>
    private static readonly Dictionary<string, Action<Player>> OutsideCalls = new Dictionary<string, Action<Player>> {
        ["Bounce"] = p => p.Bounce(0),
        ["SideBounce"] = p => Assert.True(p.SideBounce(1, 0, 0)),
        ["SuperBounce"] = p => p.SuperBounce(0),
        ["SuperJump"] = p => p.SuperJump(),
        ["SuperWallJump"] = p => p.SuperWallJump(-1),
        ["BoostBegin"] = p => p.BoostBegin(),
        ["DreamDashBegin"] = p => p.DreamDashBegin(),
        ["StartCassetteFly"] = p => p.StartCassetteFly(new Vector2(10, 20), new Vector2(5, 5)),
    };

    public static IEnumerable<object[]> OutsideCallNames => OutsideCalls.Keys.Select(name => new object[] { name });

    private readonly CrystalDashModule module = new CrystalDashModule();

    /// <summary>
    /// xunit makes a new instance for each test, so every test starts with a freshly loaded module,
    /// and Dispose unloads it.
    /// </summary>
    public CrystalDashModuleTests() {
        module._Settings = (EverestModuleSettings) Activator.CreateInstance(module.SettingsType);
        module._Session = (EverestModuleSession) Activator.CreateInstance(module.SessionType);
        module._SaveData = (EverestModuleSaveData) Activator.CreateInstance(module.SaveDataType);
        module.Load();
    }

    public void Dispose() => module.Unload();

    /// <summary>
    /// The eleven hook fields of the stub, one per hooked method. A field is null while no hook is
    /// set.
    /// </summary>
    private static FieldInfo[] Hooks => typeof(On.Celeste.Player).GetFields(BindingFlags.Public | BindingFlags.Static);

    private static Level InLevel(string sid) => new Level { Session = new Session { Area = new AreaKey { SID = sid } } };

    private static Player RunningPlayer(string sid) => new Player { Scene = InLevel(sid), Speed = new Vector2(90, 0) };

    /// <summary>
    /// Assert.Equal compares these seven values one by one, so a restore must give back each field
    /// exactly.
    /// </summary>
    private static object[] State(Player p) =>
        new object[] { p.Speed, p.AutoJump, p.varJumpTimer, p.launched, p.varJumpSpeed, p.forceMoveX, p.forceMoveXTimer };

    // DashBegin as the game calls it, then the movement fields that a dash changes; returns the dash's state.
    private static object[] Dash(Player p) {
        // The hook on DashBegin runs before the fields below change, so a snapshot taken there
        // holds the state from before the dash.
        p.DashBegin();
        p.Speed = new Vector2(240, -240);
        p.AutoJump = true;
        p.varJumpTimer = .2f;
        p.launched = true;
        p.varJumpSpeed = -105;
        p.forceMoveX = 1;
        p.forceMoveXTimer = .15f;
        return State(p);
    }

    private static void Frames(Player p, int count) {
        for (int i = 0; i < count; i++) p.Update();
    }

    [Fact]
    public void LoadMakesTheModuleDataAndHooksThePlayer() {
        // The static accessors must return the very instances the constructor made from the
        // module's type properties.
        Assert.Same(module._Settings, CrystalDashModule.Settings);
        Assert.Same(module._Session, CrystalDashModule.Session);
        Assert.Same(module._SaveData, CrystalDashModule.SaveData);
        Assert.All(Hooks, hook => Assert.NotNull(hook.GetValue(null)));
    }

    [Fact]
    public void SixthFrameAfterDashEndRestoresTheStateFromBeforeTheDash() {
        Player p = RunningPlayer(SID);
        object[] before = State(p);
        object[] dashed = Dash(p);
        // Ten frames while dashing do not count toward the restore; only frames after DashEnd do.
        Frames(p, 10);
        p.DashEnd();
        Frames(p, 5);
        Assert.Equal(dashed, State(p));
        p.Update();
        Assert.Equal(before, State(p));

        // The restored player dashes again from a new speed, and six frames right after DashEnd
        // restore this newer state, not the first snapshot.
        p.Speed = new Vector2(-60, 0);
        before = State(p);
        Dash(p);
        p.DashEnd();
        Frames(p, 6);
        Assert.Equal(before, State(p));
    }

    [Fact]
    public void ADashDuringTheCountdownResetsItAndKeepsTheFirstSnapshot() {
        Player p = RunningPlayer(SID);
        object[] before = State(p);
        Dash(p);
        p.DashEnd();
        Frames(p, 3);
        // This second dash, three frames into the countdown, takes no new snapshot. The restore
        // below brings back the state from before the first dash, six frames after the second
        // DashEnd.
        object[] dashed = Dash(p);
        Frames(p, 10);
        p.DashEnd();
        Frames(p, 5);
        Assert.Equal(dashed, State(p));
        p.Update();
        Assert.Equal(before, State(p));
    }

    [Theory]
    [MemberData(nameof(OutsideCallNames))]
    public void AnOutsideChangeOfSpeedCancelsTheRestore(string call) {
        Player p = RunningPlayer(SID);
        object[] dashed = Dash(p);
        p.DashEnd();
        Frames(p, 3);
        // Three frames in, the call ends the countdown, so nine frames after DashEnd the dashed
        // state is still there.
        OutsideCalls[call](p);
        Frames(p, 6);
        Assert.Equal(dashed, State(p));
    }

    [Fact]
    public void OtherLevelsAreLeftAlone() {
        Player p = RunningPlayer("Other/Level");
        object[] dashed = Dash(p);
        p.DashEnd();
        Frames(p, 6);
        Assert.Equal(dashed, State(p));
        // The dash elsewhere took no snapshot, so a dash in the level restores the state it began from.
        p.Scene = InLevel(SID);
        Dash(p);
        p.DashEnd();
        Frames(p, 6);
        Assert.Equal(dashed, State(p));

        // A countdown begun in the level waits elsewhere, and the eight calls there leave it alone.
        p = RunningPlayer(SID);
        object[] before = State(p);
        dashed = Dash(p);
        p.DashEnd();
        p.Scene = InLevel("Other/Level");
        foreach (Action<Player> call in OutsideCalls.Values) call(p);
        Frames(p, 6);
        Assert.Equal(dashed, State(p));
        p.Scene = InLevel(SID);
        Frames(p, 6);
        Assert.Equal(before, State(p));
    }

    [Fact]
    public void UnloadRemovesEveryHook() {
        module.Unload();
        Assert.All(Hooks, hook => Assert.Null(hook.GetValue(null)));

        // After Unload, a dash in the level runs no hook, so nothing is restored.
        Player p = RunningPlayer(SID);
        object[] dashed = Dash(p);
        p.DashEnd();
        Frames(p, 6);
        Assert.Equal(dashed, State(p));
    }

    [Fact]
    public void CallsWithNoDashBeforeChangeNothing() {
        Player p = RunningPlayer(SID);
        object[] before = State(p);
        // DashEnd, Update and Bounce with no snapshot taken must leave every field as it was.
        p.DashEnd();
        p.Update();
        p.Bounce(0);
        Assert.Equal(before, State(p));
    }
}
