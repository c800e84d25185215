// Stand-in for Rain World, BepInEx, Unity and MonoMod, on Harmony.
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

// Runs the plugin's Awake and applies every Harmony patch, then, for each command-line number,
// sets the player's maulTimer, calls the held yeek's mass setter and Update, and prints the
// resulting mass and held count.
AccessTools.Method(typeof(YeekGolf.YeekGolf), "Awake").Invoke(new YeekGolf.YeekGolf(), null);
new Harmony("IL").PatchAll();
var player = new Player();
var yeek = new MoreSlugcats.Yeek();
yeek.grabbedBy.Add(new Creature.Grasp(player));
foreach (var arg in args)
{
    player.maulTimer = int.Parse(arg);
    yeek.SetPlayerHoldingBodyMass();
    yeek.Update(false);
    Console.WriteLine($"maulTimer {arg}: mass {yeek.mass}, held {yeek.held}");
}

public class Creature
{
    public List<Grasp> grabbedBy = new();

    public class Grasp(Creature grabber)
    {
        public Creature grabber = grabber;
    }
}

public class Player : Creature
{
    public int maulTimer;
}

namespace MoreSlugcats
{
    public class Yeek : Creature
    {
        public float mass = 1;
        public int held;

        public void Update(bool eu)
        {
            if (grabbedBy[0].grabber is Player) held++;
            Player player = grabbedBy[0].grabber as Player;
            if (player != null) held++;
        }

        public void SetPlayerHoldingBodyMass()
        {
            On.MoreSlugcats.Yeek.orig_SetPlayerHoldingBodyMass orig = self => self.mass = 0.2f;
            if (On.MoreSlugcats.Yeek.SetPlayerHoldingBodyMass == null) orig(this);
            else On.MoreSlugcats.Yeek.SetPlayerHoldingBodyMass(orig, this);
        }

        public void SetStandardBodyMass() => mass = 1;
    }
}

namespace UnityEngine { }

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// This stub ignores its arguments, whereas the BepInEx attribute keeps the GUID, name and
        /// version.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin
    {
        protected Logging.ManualLogSource Logger { get; } = new();
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public void LogMessage(object data) => Console.WriteLine(data);
        /// <summary>
        /// This stub prints errors just like messages, with no error level.
        /// </summary>
        public void LogError(object data) => Console.WriteLine(data);
    }
}

namespace MonoMod.Cil
{
    public enum MoveType { After }

    public class ILContext(IEnumerable<CodeInstruction> instructions) : CodeMatcher(instructions)
    {
        public delegate void Manipulator(ILContext il);
    }

    public class ILCursor(ILContext il)
    {
        public CodeInstruction Prev => il.InstructionAt(-1);

        public void GotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates) =>
            il.MatchEndForward(Array.ConvertAll(predicates, p => new CodeMatch(p))).ThrowIfInvalid("No match").Advance(1);

        public void Emit(Mono.Cecil.Cil.OpCode opcode, object operand = null) =>
            il.InsertAndAdvance(new CodeInstruction((OpCode)typeof(OpCodes).GetField(opcode.Code.ToString()).GetValue(null), operand));

        public void EmitDelegate<T>(T cb) where T : Delegate => il.InsertAndAdvance(CodeInstruction.CallClosure(cb));
    }

    public static class ILPatternMatchingExt
    {
        extension(CodeInstruction instr)
        {
            public object Operand => instr.operand;
            public bool Match(Mono.Cecil.Cil.OpCode opcode) => instr.opcode.Name.Replace(".s", "") == opcode.Name;
            public bool MatchLdfld<T>(string name) => instr.LoadsField(typeof(T).GetField(name));
            public bool MatchIsinst<T>() => instr.Is(OpCodes.Isinst, typeof(T));
            public bool MatchStloc(int index) => instr.IsStloc() && instr.LocalIndex() == index;
            public bool MatchLdloc(int index) => instr.IsLdloc() && instr.LocalIndex() == index;
        }
    }
}

namespace IL.MoreSlugcats
{
    [HarmonyPatch(typeof(global::MoreSlugcats.Yeek), "Update")]
    public static class Yeek
    {
        public static event ILContext.Manipulator Update;

        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var il = new ILContext(instructions);
            Update?.Invoke(il);
            return il.InstructionEnumeration();
        }
    }
}

namespace On.MoreSlugcats
{
    public static class Yeek
    {
        public delegate void orig_SetPlayerHoldingBodyMass(global::MoreSlugcats.Yeek self);
        public delegate void hook_SetPlayerHoldingBodyMass(orig_SetPlayerHoldingBodyMass orig, global::MoreSlugcats.Yeek self);
        public static hook_SetPlayerHoldingBodyMass SetPlayerHoldingBodyMass;
    }
}
