#:project ../src/DynamicMercenary.csproj
#:property PublishAot=false
// The mod loader's part, then the game's: one FixedUpdate of the combo and one of the dash in hit pause.
using EntityStates.Merc;
using RoR2;
using UnityEngine;

new DynamicMercenary.DynamicMercenary().Awake();

var motor = new CharacterMotor { velocity = new Vector3(1, 2, 3), isGrounded = args[5] == "ground" };
var inputBank = new InputBankTest
{
    aimDirection = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2])),
    moveVector = new Vector3(float.Parse(args[3]), 0, float.Parse(args[4])),
};
inputBank.skill1.down = args.Length > 6 && args[6] == "primary";

new GroundLight { characterMotor = motor, inputBank = inputBank }.FixedUpdate();
Console.WriteLine($"combo velocity: {motor.velocity}");

var dash = new Assaulter { characterMotor = motor, inputBank = inputBank, hitPauseTimer = .1f };
dash.FixedUpdate();
Console.WriteLine($"dash ended: {dash.ended}");
