// Small replacement for MonoMod's IL hooks (MonoMod.Cil, HookGen's IL events), handed on to Harmony.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using MonoMod.Cil;

namespace MonoMod.Cil
{
    public enum MoveType { Before, After }

    public class ILContext
    {
        public delegate void Manipulator(ILContext il);

        static readonly Dictionary<MethodBase, Manipulator> manipulators = new();
        public List<CodeInstruction> instructions;

        public static void Hook(Type type, string name, Manipulator manipulator)
        {
            MethodInfo method = type.GetMethod(name);
            // A second manipulator for the same method replaces the first in this dictionary,
            // while MonoMod keeps every IL hook on a method.
            manipulators[method] = manipulator;
            new Harmony(type.FullName).Patch(method, transpiler: new HarmonyMethod(typeof(ILContext), nameof(Transpile)));
        }

        static IEnumerable<CodeInstruction> Transpile(IEnumerable<CodeInstruction> instructions, MethodBase original)
        {
            var il = new ILContext { instructions = instructions.ToList() };
            manipulators[original](il);
            return il.instructions;
        }
    }

    public class ILCursor
    {
        readonly List<CodeInstruction> instructions;
        int index;

        public ILCursor(ILContext il)
        {
            instructions = il.instructions;
        }

        public IEnumerable<Label> IncomingLabels => instructions[index].labels;

        public void GotoNext(params Func<CodeInstruction, bool>[] predicates) => GotoNext(MoveType.Before, predicates);

        public void GotoNext(MoveType moveType, params Func<CodeInstruction, bool>[] predicates)
        {
            for (int i = index; i + predicates.Length <= instructions.Count; i++)
            {
                if (Enumerable.Range(0, predicates.Length).All(j => predicates[j](instructions[i + j])))
                {
                    index = moveType == MoveType.After ? i + predicates.Length : i;
                    return;
                }
            }
            // No match throws InvalidOperationException here, while MonoMod's GotoNext throws
            // KeyNotFoundException.
            throw new InvalidOperationException("GotoNext found no match");
        }

        public void Emit(Mono.Cecil.Cil.OpCode opcode, object operand = null) => Insert(new CodeInstruction((OpCode)typeof(OpCodes).GetField(opcode.Code.ToString()).GetValue(null), operand));

        public void EmitDelegate<T>(T action) where T : Delegate => Insert(CodeInstruction.CallClosure(action));

        void Insert(CodeInstruction instruction) => instructions.Insert(index++, instruction);

        public void RemoveRange(int count) => instructions.RemoveRange(index, count);

        public void MarkLabel(Label label) => instructions[index].labels.Add(label);
    }

    public static class ILPatternMatchingExt
    {
        public static bool MatchLdarg(this CodeInstruction instruction, int index) => instruction.IsLdarg(index);

        public static bool MatchLdfld<T>(this CodeInstruction instruction, string name) => instruction.LoadsField(AccessTools.Field(typeof(T), name));

        public static bool MatchStfld<T>(this CodeInstruction instruction, string name) => instruction.StoresField(AccessTools.Field(typeof(T), name));

        public static bool MatchCallOrCallvirt<T>(this CodeInstruction instruction, string name) => instruction.Calls(AccessTools.Method(typeof(T), name));

        public static bool MatchSub(this CodeInstruction instruction) => instruction.opcode == OpCodes.Sub;

        public static bool MatchBr(this CodeInstruction instruction, out Label? label) => MatchBranch(instruction, OpCodes.Br, OpCodes.Br_S, out label);

        public static bool MatchBrtrue(this CodeInstruction instruction, out Label? label) => MatchBranch(instruction, OpCodes.Brtrue, OpCodes.Brtrue_S, out label);

        static bool MatchBranch(CodeInstruction instruction, OpCode longForm, OpCode shortForm, out Label? label) => instruction.Branches(out label) && (instruction.opcode == longForm || instruction.opcode == shortForm);
    }
}

namespace IL.EntityStates.Merc
{
    public static class GroundLight
    {
        /// <summary>
        /// Unsubscribing does nothing in this stub, while HookGen's remove undoes the IL hook.
        /// </summary>
        public static event ILContext.Manipulator FixedUpdate { add => ILContext.Hook(typeof(global::EntityStates.Merc.GroundLight), nameof(FixedUpdate), value); remove { } }
    }

    public static class Assaulter
    {
        public static event ILContext.Manipulator FixedUpdate { add => ILContext.Hook(typeof(global::EntityStates.Merc.Assaulter), nameof(FixedUpdate), value); remove { } }
    }
}
