/*
 * Holds the player's pre-dash movement values, a countdown and a waiting flag, which the module's
 * hooks read, rearm and restore.
 */
using Microsoft.Xna.Framework;
using Monocle;

namespace Celeste.Mod.CrystalDash;

internal class PreserveComponent : Component
{
    public Vector2 prevSpeed;
    public bool prevAutoJump;
    public float prevVarJumpTimer;
    public bool prevLaunched;
    public float prevVarJumpSpeed;
    public int prevForceMoveX;
    public float prevForceMoveXTimer;
    public float timer;
    public bool waiting;


    /// <summary>
    /// base(false, false) makes the component inactive and invisible, so timer changes only in the
    /// module's Update hook; it starts at 0.1 s with waiting set until DashEnd clears it.
    /// </summary>
    public PreserveComponent(Vector2 prevSpeed, bool prevAutoJump, float prevVarJumpTimer, bool prevLaunched, float prevVarJumpSpeed, int prevForceMoveX, float prevForceMoveXTimer) : base(false, false)
    {
        this.prevSpeed = prevSpeed;
        this.prevAutoJump = prevAutoJump;
        this.prevVarJumpTimer = prevVarJumpTimer;
        this.prevLaunched = prevLaunched;
        this.prevVarJumpSpeed = prevVarJumpSpeed;
        this.prevForceMoveX = prevForceMoveX;
        this.prevForceMoveXTimer = prevForceMoveXTimer;
        timer = .1f;
        waiting = true;
    }
}
