// The host example's start: builds the park, then plays an input script, one line per stretch:
//   FRAMES [Name] [Name=value] [pad0.Control] [pad0.Stick=x,y] ...
// Buttons and axes get the player's id after their name (Horizontal0, Run0, ...); Cancel has none.
// A pad control (Action1..3, LeftTrigger, RightTrigger, LeftStick, RightStick) attaches pad 0.
// After each line it prints the park's status; the run ends with the script or when the game quits.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using InControl;
using UnityEngine;

/// <summary>
/// Drives a built Park from a text script, one line per stretch of frames, and prints its status
/// after each line.
/// </summary>
public static class Program
{
    /// <summary>
    /// Returns 2 when no script is given, 1 if the engine recorded any errors, and otherwise 0.
    /// </summary>
    public static int Main(string[] args)
    {
        if (args.Length < 1)
        {
            Console.Error.WriteLine("usage: dotnet run --project example -- SCRIPT [SEED]");
            return 2;
        }
        // Invariant culture makes printed vectors and parsed numbers use a dot as the decimal
        // separator on every machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // The seed defaults to 1 when no second argument is given.
        Park park = Park.Build(args.Length > 1 ? int.Parse(args[1]) : 1);
        // The pad is created lazily and, once attached, stays attached for every later line.
        InputDevice pad = null;
        foreach (string raw in File.ReadAllLines(args[0]))
        {
            // Everything after # is a comment. A line that is empty once trimmed is skipped.
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0)
            {
                continue;
            }
            string[] tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // The pad is attached on the first line that names any pad0 control. The first token
            // is the frame count, which is why it is skipped.
            if (tokens.Skip(1).Any(t => t.StartsWith("pad0.")) && pad == null)
            {
                pad = new InputDevice();
                InputManager.AttachDevice(pad);
            }
            Play(park, pad, int.Parse(tokens[0]), tokens.Skip(1).ToArray());
            Console.WriteLine("> " + line);
            Console.Write(Status(park));
            // Once the game has quit, the remaining lines are not played.
            if (Engine.hasQuit)
            {
                break;
            }
        }
        return Engine.errors.Count == 0 ? 0 : 1;
    }

    /// <summary>Holds the given buttons, axes and pad controls for that many frames.</summary>
    public static void Play(Park park, InputDevice pad, int frames, params string[] tokens)
    {
        // Plain buttons and axes go into values, pad buttons into padControls, and stick pairs
        // into sticks.
        Dictionary<string, float> values = new Dictionary<string, float>();
        HashSet<string> padControls = new HashSet<string>();
        Dictionary<string, float[]> sticks = new Dictionary<string, float[]>();
        foreach (string token in tokens)
        {
            string[] pair = token.Split('=');
            if (token.StartsWith("pad0."))
            {
                // Substring(5) drops "pad0.". For example, "pad0.LeftStick=0.5,-1" becomes stick
                // LeftStick with value [0.5, -1], while "pad0.Action1" becomes a held button.
                string control = pair[0].Substring(5);
                if (pair.Length > 1)
                {
                    sticks[control] = pair[1].Split(',').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray();
                }
                else
                {
                    padControls.Add(control);
                }
            }
            else
            {
                // A bare name is held at 1. For example, "Run0" gives 1, and "Horizontal0=-0.5"
                // gives -0.5.
                values[pair[0]] = pair.Length > 1 ? float.Parse(pair[1], CultureInfo.InvariantCulture) : 1f;
            }
        }
        // The same inputs are applied on every frame of the stretch. The loop stops early if the
        // game quits partway through.
        for (int i = 0; i < frames && !Engine.hasQuit; i++)
        {
            Input.SetState(values);
            if (pad != null)
            {
                // Every pad control is set on every frame, so any control not named on this line
                // is released.
                pad.Action1.Set(padControls.Contains("Action1"));
                pad.Action2.Set(padControls.Contains("Action2"));
                pad.Action3.Set(padControls.Contains("Action3"));
                pad.LeftTrigger.Set(padControls.Contains("LeftTrigger"));
                pad.RightTrigger.Set(padControls.Contains("RightTrigger"));
                // A stick that is not named is centred at (0, 0).
                float[] left = sticks.TryGetValue("LeftStick", out float[] l) ? l : new float[2];
                float[] right = sticks.TryGetValue("RightStick", out float[] r) ? r : new float[2];
                pad.LeftStick.X = left[0];
                pad.LeftStick.Y = left[1];
                pad.RightStick.X = right[0];
                pad.RightStick.Y = right[1];
            }
            Engine.RunFrame();
        }
    }

    /// <summary>
    /// Prints "nothing" for a null grabbable.
    /// </summary>
    static string Name(GrabbableScript g) => g == null ? "nothing" : g.gameObject.name.Replace("(Clone)", "");

    public static string Status(Park park)
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"frame {Time.frameCount}");
        foreach (DogSphere dog in DogManager.instance.frontDogSpheres)
        {
            // Being in water takes priority over being grounded.
            string where = dog.inWater ? "in water" : dog.grounded ? "grounded" : "in the air";
            // The player's dog shows walking or running, while an AI dog shows its AI state.
            string ai = dog.playerControlled ? (dog.running ? "running" : "walking") : dog.curAIState.ToString();
            sb.AppendLine($"  {(dog.playerControlled ? "player" : "AI")} dog at {dog.myTransform.position} {where} {dog.curPhysicsState} {ai} mouth {(dog.mouthOpen ? "open" : "closed")} holds {Name(dog.myDogHead.grabbableGrabbed)}{(dog.myBackSphere.hideVisuals ? " hidden" : "")}");
        }
        sb.AppendLine("  frogs: " + string.Join(", ", FrogManager.instance.allFrogScripts.Select(f => $"{f.curFrogAIState}{(f.inWater ? " in water" : "")} at {f.myTransform.position}")));
        // A flower counts as awake when its top collider is enabled.
        sb.AppendLine($"  flowers awake: {FlowerManager.instance.allFlowerScripts.Count(f => f.flowerTopCollider.enabled)} of {FlowerManager.instance.allFlowerScripts.Count}");
        // A prop counts as tilted when its visuals' up vector has y below 0.999, which is about
        // 2.6 degrees off vertical. A pad with no target counts as 0 drift.
        sb.AppendLine($"  props tilted: {CanBePushedManager.instance.allCanBePushedScripts.Count(c => (c.transform.Find("visuals").rotation * Vector3.up).y < 0.999f)}, lily pads off their place by {park.lilyPads.Max(p => p.targetTransform == null ? 0f : Vector3.Distance(p.transform.position, p.targetTransform.position)):0.00}");
        // The throw is read from the lower sphere, the one HumanRelease marks as having just
        // thrown.
        sb.AppendLine($"  human: {(park.humanUpper.humanGrabbableGrabbing != null ? "holds a ball" : "holds nothing")}{(park.humanLower.humanGrabbableJustThrown != null ? $", threw the ball (now at {park.humanLower.humanGrabbableJustThrown.myTransform.position})" : "")}");
        sb.AppendLine($"  bones collected: {GameManager.instance.boneCount}, left {BoneManager.instance.allBoneScripts.Count}");
        sb.AppendLine("  achievements: " + (AchievementHelper.unlockedAchievements.Count == 0 ? "none" : string.Join(", ", AchievementHelper.unlockedAchievements)));
        sb.AppendLine($"  camera at {park.cameraScript.myTransform.position} zoom {park.cameraScript.DistanceAway:0.00}");
        sb.AppendLine($"  transition circle {park.transition.PostProcessMat.GetFloat("_CircleSize"):0.000}{(GameManager.instance.parkIsClosing ? ", park closing" : "")}");
        sb.AppendLine($"  game quit: {(Engine.hasQuit ? "yes" : "no")}");
        if (Engine.errors.Count > 0)
        {
            sb.AppendLine($"  errors: {Engine.errors.Count} (first: {Engine.errors[0].Message})");
        }
        return sb.ToString();
    }
}
