using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>Runs the example's park the way the host does.</summary>
public static class ParkHelpers
{
    public static Park Build(int seed = 1) => Park.Build(seed);

    public static void Frames(Park park, int frames, params string[] tokens) => Program.Play(park, null, frames, tokens);

    public static DogSphere Player => DogManager.instance.frontDogSpheres.First(d => d.playerControlled);

    public static List<DogSphere> AIDogs => DogManager.instance.frontDogSpheres.Where(d => !d.playerControlled).ToList();

    /// <summary>Moves a whole dog (both spheres and the head) so its front sphere stands at pos.</summary>
    public static void Teleport(DogSphere dog, Vector3 pos)
    {
        Vector3 shift = pos - dog.myTransform.position;
        foreach (Transform t in new[] { dog.myTransform, dog.myBackSphere.myTransform, dog.myDogHead.myTransform })
        {
            t.position += shift;
            t.GetComponent<Rigidbody>().velocity = Vector3.zero;
        }
    }

    /// <summary>Moves a whole dog so it stands on the ground at pos.</summary>
    public static void StandAt(DogSphere dog, Vector3 pos) => Teleport(dog, new Vector3(pos.x, 0.64f, pos.z));

    public static Vector3 Flat(Vector3 v) => new Vector3(v.x, 0f, v.z);
}
