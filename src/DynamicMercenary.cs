/*
 * Patches the IL of two Mercenary skill states' FixedUpdate when the plugin wakes. In GroundLight,
 * a delegate inserted after the hit-pause check sets the motor velocity from the movement input
 * each tick. The instructions that assign Vector3.zero to that velocity are cut out, so they
 * cannot overwrite it. In Assaulter, a delegate inserted after the hit-pause timer decrement
 * watches the primary skill button and, while it is held, posts the stopwatch value to chat and
 * sets it to 10000.
 */
using System;
using System.Linq.Expressions;
using BepInEx;
using UnityEngine;
using RoR2;
using R2API.Utils;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using EntityStates;
using Console = System.Console;

namespace DynamicMercenary
{
    [R2API.Utils.R2APISubmoduleDependency("LoadoutAPI")]
    [BepInDependency("com.bepis.r2api")]

    [BepInPlugin("com.AlviDex.DynamicMercenary", "DynamicMercenary", "1.0")]
    public class DynamicMercenary : BaseUnityPlugin
    {
        /// <summary>
        /// Both hooks are registered once here, and each lambda rewrites the method body it is
        /// given; GotoNext throws if its pattern is not found.
        /// </summary>
        public void Awake()
        {
            IL.EntityStates.Merc.GroundLight.FixedUpdate += (il) =>
            {
                var c = new ILCursor(il);

                c.GotoNext(MoveType.After,
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld<EntityStates.Merc.GroundLight>("isInHitPause"),
                    x => x.MatchBrtrue(out _)
                    );

                // The state instance is pushed first, then the motor and the input bank, matching
                // the Action's parameter order; the delegate consumes all three.
                c.Emit(OpCodes.Ldarg_0);

                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Call, typeof(EntityState).GetMethodCached("get_characterMotor"));

                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Call, typeof(EntityState).GetMethodCached("get_inputBank"));
                c.EmitDelegate<Action<EntityStates.Merc.GroundLight, CharacterMotor, InputBankTest>>((_this, characterMotor, inputBank) =>
                {
                        Vector3 viewDir = inputBank.aimDirection;
                        // Zeroing y and renormalizing leaves a horizontal aim direction to compare
                        // against the move input.
                        viewDir.y = 0;
                        viewDir.Normalize();

                        float combatSpeed = 22;
                        float airModifier = .8f;

                        float angle = Vector3.Angle(viewDir, inputBank.moveVector);
                        // Only upward aim lifts the dash: an aim y of -0.4 clamps to 0, while 0.3
                        // stays 0.3.
                        float yangle = Mathf.Clamp(inputBank.aimDirection.y, 0f, 1f);

                        Vector3 movementVector = new Vector3(inputBank.moveVector.x, yangle, inputBank.moveVector.z);

                        if (!characterMotor.isGrounded)
                        {
                            // Airborne speed becomes 22 * 0.8 = 17.6.
                            combatSpeed *= airModifier;
                        }

                    // Velocity is replaced only when the move input lies within 60 degrees of the
                    // flattened aim; otherwise it is left unchanged.
                    if(angle <= 60)
                    {
                        characterMotor.velocity = movementVector * combatSpeed;
                    }
                    
                });
                // Without MoveType.After the cursor stays before the matched ldarg.0, so
                // RemoveRange(4) deletes exactly the zero-velocity assignment.
                c.GotoNext(
                    x => x.MatchLdarg(0),
                    x => x.MatchCallOrCallvirt<EntityStates.EntityState>("get_characterMotor"),
                    x => x.MatchCallOrCallvirt<Vector3>("get_zero"),
                    x => x.MatchStfld<RoR2.CharacterMotor>("velocity")
                    );
                // The first label that targeted the removed ldarg.0 is captured here and re-marked
                // on the following instruction afterwards, so a branch to it still lands on valid
                // code.
                var labels = c.IncomingLabels.GetEnumerator();
                
                c.RemoveRange(4);
                if (labels.MoveNext()) c.MarkLabel(labels.Current);
            };
            IL.EntityStates.Merc.Assaulter.FixedUpdate += (il) =>
            {
                ILCursor c = new ILCursor(il);

                c.GotoNext(MoveType.After,
                    x => x.MatchBr(out _),
                    x => x.MatchLdarg(0),
                    x => x.MatchLdarg(0),
                    x => x.MatchLdfld<EntityStates.Merc.Assaulter>("hitPauseTimer"),
                    x => x.MatchCallOrCallvirt<Time>("get_fixedDeltaTime"),
                    x => x.MatchSub(),
                    x => x.MatchStfld<EntityStates.Merc.Assaulter>("hitPauseTimer")
                    );

                c.Emit(OpCodes.Ldarg_0);

                c.Emit(OpCodes.Ldarg_0);
                c.Emit(OpCodes.Call, typeof(EntityState).GetMethodCached("get_inputBank"));

                c.EmitDelegate<Action<EntityStates.Merc.Assaulter, InputBankTest>>((_this, inputBankTest) =>
                {
                    // This check runs every fixed tick while the button is held, so chat receives
                    // one message per tick.
                    if (inputBankTest.skill1.down)
                    {
                        Chat.AddMessage(_this.GetFieldValue<float>("stopwatch").ToString());
                        _this.SetFieldValue<float>("stopwatch", 10000f);
                    }
                });
            };
        }
    }
}
