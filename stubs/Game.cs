// Plain stand-in for the game (RoR2, EntityStates) and Unity.
using System;
using UnityEngine;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

        public static Vector3 zero => default;

        float length => MathF.Sqrt(x * x + y * y + z * z);

        /// <summary>
        /// A zero vector turns into NaN here, while Unity sets vectors shorter than 1e-5 to zero.
        /// </summary>
        public void Normalize() => this = this * (1 / length);

        public static float Angle(Vector3 from, Vector3 to)
        {
            float cosine = (from.x * to.x + from.y * to.y + from.z * to.z) / (from.length * to.length);
            // Zero-length input gives NaN here, while Unity returns 0.
            return MathF.Acos(Math.Clamp(cosine, -1f, 1f)) * 180f / MathF.PI;
        }

        public static Vector3 operator *(Vector3 vector, float scale) => new Vector3(vector.x * scale, vector.y * scale, vector.z * scale);

        public override string ToString() => $"({x}, {y}, {z})";
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public class Time
    {
        /// <summary>
        /// This stub fixes the step at 0.02, while in Unity it can be set and only defaults to
        /// 0.02.
        /// </summary>
        public static float fixedDeltaTime => .02f;
    }
}

namespace RoR2
{
    public class CharacterMotor
    {
        public Vector3 velocity;
        public bool isGrounded;
    }

    public class InputBankTest
    {
        public struct ButtonState
        {
            public bool down;
        }

        public Vector3 aimDirection, moveVector;
        public ButtonState skill1;
    }

    public static class Chat
    {
        public static void AddMessage(string message) => Console.WriteLine(message);
    }
}

namespace EntityStates
{
    public class EntityState
    {
        public RoR2.CharacterMotor characterMotor { get; set; }
        public RoR2.InputBankTest inputBank { get; set; }

        public virtual void FixedUpdate()
        {
        }
    }
}

namespace EntityStates.Merc
{
    public class GroundLight : EntityState
    {
        public bool isInHitPause;

        public override void FixedUpdate()
        {
            if (!isInHitPause) characterMotor.velocity = Vector3.zero;
        }
    }

    public class Assaulter : EntityState
    {
        public float hitPauseTimer;
        private float stopwatch;
        private float duration = .3f;
        public bool ended;

        public override void FixedUpdate()
        {
            if (hitPauseTimer <= 0f) stopwatch += Time.fixedDeltaTime;
            else hitPauseTimer -= Time.fixedDeltaTime;
            if (stopwatch >= duration) ended = true;
        }
    }
}
