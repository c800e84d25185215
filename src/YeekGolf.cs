/*
 * Keeps a yeek from acting as though a player holds it while that player is mauling it. Awake
 * registers two hooks on the yeek: one swaps the held body mass for the standard one during a
 * maul, and the other rewrites Update. The Update rewrite finds two checks of whether the grabber
 * is a Player and makes them branch the non-player way during a maul.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using MoreSlugcats;
using UnityEngine;

namespace YeekGolf;

[BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
public class YeekGolf : BaseUnityPlugin
{
    public const string PLUGIN_GUID = "altevo.yeek_golf";
    public const string PLUGIN_NAME = "Yeek Mauling Fix";
    public const string PLUGIN_VERSION = "1.0.0";

    public static new ManualLogSource Logger { get; private set; }

    private void Awake()
    {
        // Must be set before the hooks run, because the IL hook logs through it.
        Logger = base.Logger;

        IL.MoreSlugcats.Yeek.Update += YeekUpdateILHook;
        On.MoreSlugcats.Yeek.SetPlayerHoldingBodyMass += YeekPlayerMassHook;
    }

    private void YeekPlayerMassHook(On.MoreSlugcats.Yeek.orig_SetPlayerHoldingBodyMass orig, MoreSlugcats.Yeek self)
    {
        // Assumes grabbedBy[0] exists; a non-player grabber leaves the mass to orig.
        if ((self.grabbedBy[0].grabber as Player)?.maulTimer > 0)
            self.SetStandardBodyMass();
        else orig(self);
    }

    private void YeekUpdateILHook(ILContext il)
    {
        try
        {
            Logger.LogMessage("Starting");
            ILCursor c = new ILCursor(il);
            c.GotoNext(MoveType.After, (instr) => instr.MatchLdfld<global::Creature.Grasp>("grabber"), (instr) => instr.MatchIsinst<Player>(), (instr) => instr.Match(OpCodes.Brfalse));
            // Prev is the matched brfalse, so label is where Update goes when the grabber is not a
            // Player.
            var label = c.Prev.Operand;

            c.Emit(OpCodes.Ldarg_0);
            c.EmitDelegate((global::MoreSlugcats.Yeek self) => (self.grabbedBy[0].grabber as Player).maulTimer > 0);
            // With maulTimer at 5 the delegate returns true and control takes that non-player
            // path; at 0 it falls through unchanged.
            c.Emit(OpCodes.Brtrue, label);

            Logger.LogMessage("First successful");

            // This second check stores the cast in local 0 before testing it.
            c.GotoNext(MoveType.After, (instr) => instr.MatchLdfld<global::Creature.Grasp>("grabber"), (instr) => instr.MatchIsinst<Player>(), (instr) => instr.MatchStloc(0), (instr) => instr.MatchLdloc(0), (instr) => instr.Match(OpCodes.Brfalse));
            label = c.Prev.Operand;

            c.Emit(OpCodes.Ldarg_0);
            c.EmitDelegate((global::MoreSlugcats.Yeek self) => (self.grabbedBy[0].grabber as Player).maulTimer > 0);
            c.Emit(OpCodes.Brtrue, label);
        }
        catch (System.Exception ex)
        {
            // A failed GotoNext match throws and ends up here.
            Logger.LogError(ex);
        }
    }
}
