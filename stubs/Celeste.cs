// A stand-in for the game Celeste, its engine (Monocle, FNA), its mod loader (Everest) and the hook
// classes that the loader generates for Player: only the members that src/ calls. It is not the game;
// the player's methods run the hooks on them and do nothing of their own.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework {
    public record struct Vector2(float X, float Y);
}

namespace Monocle {
    public class Component {
        /// <summary>
        /// Both arguments are ignored here, while Monocle's Component stores them as Active and
        /// Visible.
        /// </summary>
        public Component(bool active, bool visible) { }
    }

    public class Scene { }

    public class Entity {
        private readonly List<Component> components = new List<Component>();

        public Scene Scene { get; set; }

        public T SceneAs<T>() where T : Scene => Scene as T;

        public T Get<T>() where T : Component => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Only appends to the list, while Monocle's Entity.Add also calls the component's Added
        /// with this entity.
        /// </summary>
        public void Add(Component component) => components.Add(component);

        public void Remove(Component component) => components.Remove(component);
    }

    public static class Engine {
        // The game's fixed frame: 166667 ticks.
        public static float DeltaTime => (float) TimeSpan.FromTicks(166667).TotalSeconds;
    }
}

namespace Celeste {
    using Microsoft.Xna.Framework;
    using Monocle;

    public class Level : Scene {
        public Session Session;
    }

    public class Session {
        public AreaKey Area;
    }

    public struct AreaKey {
        public string SID;

        public string GetSID() => SID;
    }

    public class Player : Entity {
        public Vector2 Speed;
        public bool AutoJump;
        public float varJumpTimer;
        public bool launched;
        public float varJumpSpeed;
        public int forceMoveX;
        public float forceMoveXTimer;

        public void DashBegin() => On.Celeste.Player.DashBegin?.Invoke(self => { }, this);
        public void DashEnd() => On.Celeste.Player.DashEnd?.Invoke(self => { }, this);
        public void Update() => On.Celeste.Player.Update?.Invoke(self => { }, this);
        public void Bounce(float fromY) => On.Celeste.Player.Bounce?.Invoke((self, y) => { }, this, fromY);
        /// <summary>
        /// With no hook this gives true, while the game's SideBounce can return false.
        /// </summary>
        public bool SideBounce(int dir, float fromX, float fromY) =>
            On.Celeste.Player.SideBounce?.Invoke((self, d, x, y) => true, this, dir, fromX, fromY) ?? true;
        public void SuperBounce(float fromY) => On.Celeste.Player.SuperBounce?.Invoke((self, y) => { }, this, fromY);
        public void SuperJump() => On.Celeste.Player.SuperJump?.Invoke(self => { }, this);
        public void SuperWallJump(int dir) => On.Celeste.Player.SuperWallJump?.Invoke((self, d) => { }, this, dir);
        public void BoostBegin() => On.Celeste.Player.BoostBegin?.Invoke(self => { }, this);
        public void DreamDashBegin() => On.Celeste.Player.DreamDashBegin?.Invoke(self => { }, this);
        public void StartCassetteFly(Vector2 target, Vector2 control) =>
            On.Celeste.Player.StartCassetteFly?.Invoke((self, t, c) => { }, this, target, control);
    }
}

namespace On.Celeste {
    using Microsoft.Xna.Framework;
    using Self = global::Celeste.Player;

    /// <summary>
    /// The hooks are public static fields here, while the generated class declares events. A field
    /// holding several hooks calls each of them with the same empty orig instead of chaining them.
    /// </summary>
    public static class Player {
        public delegate void orig_DashBegin(Self self);
        public delegate void hook_DashBegin(orig_DashBegin orig, Self self);
        public static hook_DashBegin DashBegin;

        public delegate void orig_DashEnd(Self self);
        public delegate void hook_DashEnd(orig_DashEnd orig, Self self);
        public static hook_DashEnd DashEnd;

        public delegate void orig_Update(Self self);
        public delegate void hook_Update(orig_Update orig, Self self);
        public static hook_Update Update;

        public delegate void orig_Bounce(Self self, float fromY);
        public delegate void hook_Bounce(orig_Bounce orig, Self self, float fromY);
        public static hook_Bounce Bounce;

        public delegate bool orig_SideBounce(Self self, int dir, float fromX, float fromY);
        public delegate bool hook_SideBounce(orig_SideBounce orig, Self self, int dir, float fromX, float fromY);
        public static hook_SideBounce SideBounce;

        public delegate void orig_SuperBounce(Self self, float fromY);
        public delegate void hook_SuperBounce(orig_SuperBounce orig, Self self, float fromY);
        public static hook_SuperBounce SuperBounce;

        public delegate void orig_SuperJump(Self self);
        public delegate void hook_SuperJump(orig_SuperJump orig, Self self);
        public static hook_SuperJump SuperJump;

        public delegate void orig_SuperWallJump(Self self, int dir);
        public delegate void hook_SuperWallJump(orig_SuperWallJump orig, Self self, int dir);
        public static hook_SuperWallJump SuperWallJump;

        public delegate void orig_BoostBegin(Self self);
        public delegate void hook_BoostBegin(orig_BoostBegin orig, Self self);
        public static hook_BoostBegin BoostBegin;

        public delegate void orig_DreamDashBegin(Self self);
        public delegate void hook_DreamDashBegin(orig_DreamDashBegin orig, Self self);
        public static hook_DreamDashBegin DreamDashBegin;

        public delegate void orig_StartCassetteFly(Self self, Vector2 target, Vector2 control);
        public delegate void hook_StartCassetteFly(orig_StartCassetteFly orig, Self self, Vector2 target, Vector2 control);
        public static hook_StartCassetteFly StartCassetteFly;
    }
}

namespace Celeste.Mod {
    public abstract class EverestModule {
        public EverestModuleSettings _Settings;
        public EverestModuleSession _Session;
        public EverestModuleSaveData _SaveData;

        public virtual Type SettingsType => typeof(EverestModuleSettings);
        public virtual Type SessionType => typeof(EverestModuleSession);
        public virtual Type SaveDataType => typeof(EverestModuleSaveData);

        public abstract void Load();
        public abstract void Unload();
    }

    public class EverestModuleSettings { }

    public class EverestModuleSession { }

    public class EverestModuleSaveData { }

    public enum LogLevel { Verbose }

    public static class Logger {
        /// <summary>
        /// Does nothing here, while Everest's Logger keeps the level for the tag.
        /// </summary>
        public static void SetLogLevel(string tag, LogLevel level) { }
    }
}
