/*
 * Tests for visual effects and skeleton data: the explosion's shader channel factors, planet and
 * cloud rotation, tangent rebuilding on mirrored UVs, and skeleton loading, saving, copying and
 * mesh binding. Chain and Describe turn a skeleton into a single string, so two skeletons can be
 * compared with one equality check. Tests that write into the Resources folder use a unique name
 * and delete the file in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DecorTests
{
  [Fact]
  public void ExplosionColourFactorsCycleAndSumToOne()
  {
    var game = new Game();
    var effect = game.Find<ExplosionEffect>();
    // The colour is read 40 times, once after each Play("7"). Each sample must sum to 1 to four
    // decimal places. Across the samples, x must vary by more than 1, so the factors keep changing
    // instead of staying fixed.
    var factors = new Vector4[40];
    for (int i = 0; i < factors.Length; i++)
    {
      game.Play("7");
      factors[i] = effect.meshRenderer.material.GetVector("_ChannelFactor");
    }
    Assert.All(factors, f => Assert.Equal(1, f.x + f.y + f.z, 4));
    Assert.True(factors.Max(f => f.x) - factors.Min(f => f.x) > 1);
    Assert.InRange(effect.lifeTime, 0, 1);
  }

  [Fact]
  public void PlanetAndCloudsTurnWithTime()
  {
    var game = new Game();
    var planet = game.Find<Planet>();
    planet.cloudRotOffset = new Vector3(20, 0, 0);
    game.Play("30");
    // The planet must turn at half the rate of time: at Time.time = 10 its yaw is 5°. The clouds
    // turn at full rate with the 20° x offset added, giving (20, 10, 0). Both must match within
    // 0.01°.
    Assert.True(Quaternion.Angle(Quaternion.Euler(0, Time.time / 2, 0), planet.transform.rotation) < 0.01f);
    Assert.True(Quaternion.Angle(Quaternion.Euler(20, Time.time, 0), planet.cloudsSphere.transform.rotation) < 0.01f);
  }

  [Fact]
  public void TangentsAreRecalculatedOnACopyWithHandedness()
  {
    new Game();
    // These are two separate triangles. In the second one, u falls as x rises (vertex 3 has u = 1,
    // vertex 4 has u = 0), so its tangent points along -x and the sign of w flips.
    var mesh = new Mesh
    {
      vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0), new Vector3(2, 0, 0), new Vector3(3, 0, 0), new Vector3(2, 1, 0) },
      uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(0, 0), new Vector2(1, 1) },
      normals = Enumerable.Repeat(Vector3.back, 6).ToArray(),
      triangles = new[] { 0, 2, 1, 3, 5, 4 },
    };
    var filter = new GameObject("Decal").AddComponent<MeshFilter>();
    filter.sharedMesh = mesh;
    filter.gameObject.AddComponent<TangentTest>();
    // The component must swap in a copy of the mesh, leaving the caller's mesh without tangents.
    Assert.NotSame(mesh, filter.sharedMesh);
    Assert.Empty(mesh.tangents);
    var left = new Vector4(1, 0, 0, -1);
    var right = new Vector4(-1, 0, 0, 1);
    Assert.Equal(new[] { left, left, left, right, right, right }, filter.sharedMesh.tangents);
  }

  /// <summary>
  /// Builds the path from the root down, for example "Hips/Spine/Chest".
  /// </summary>
  static string Chain(Bone b) { return b.parent == null ? b.name : Chain(b.parent) + "/" + b.name; }

  static string Describe(Skeleton s)
  {
    // For each bone it writes the id joined to the path, then ">" and the fallback's name, then
    // ":" and the comma-joined triangle ids. A null triangle list is written as nothing after the
    // colon.
    return s.name + string.Join(" ", s.bones.Select(b => b.id + Chain(b) + ">" + b.fallback.name + ":" + string.Join(",", b.triangleIds ?? new int[0])));
  }

  [Fact]
  public void ShippedSkeletonsLoadAndBindToTheMobsArmatures()
  {
    var game = new Game();
    Assert.Contains("Hips/Spine/Chest/RightShoulder/RightUpperArm/RightLowerArm/RightHand/RightItem", Robot.baseSkeleton.bones.Select(Chain));
    Assert.Contains("Hips/LeftUpperLeg/LeftLowerLeg/LeftFoot", Robot.baseSkeleton.bones.Select(Chain));
    // In the base skeleton, every bone's fallback is the bone itself.
    Assert.All(Robot.baseSkeleton.bones, b => Assert.Same(b, b.fallback));
    Droid droid = game.Find<Droid>();
    Assert.Equal(new[] { "Body", "Body/Head", "Body/GunLeft", "Body/GunRight" }, droid.skeleton.bones.Select(Chain));
    // Each droid bone is bound to a transform with the same name, and none of its bones are shared
    // with the static base skeleton.
    Assert.All(droid.skeleton.bones, b => Assert.Equal(b.name, b.transform.name));
    Assert.Empty(droid.skeleton.bones.Intersect(Droid.baseSkeleton.bones));
  }

  [Fact]
  public void SavedSkeletonLoadsBackTheSameBones()
  {
    Skeleton skeleton = Skeleton.Load(Robot.skeletonPath);
    // Setting non-default triangle ids and a fallback shows these fields survive the round trip.
    // Load is given the bare resource name, not the file path.
    skeleton.bones[4].triangleIds = new[] { 3, 7, 11 };
    skeleton.bones[13].fallback = skeleton.bones[12];
    string name = "Skeleton" + Guid.NewGuid().ToString("N");
    string file = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".bytes");
    try
    {
      skeleton.Save(file);
      Assert.Equal(Describe(skeleton), Describe(Skeleton.Load(name)));
    }
    finally
    {
      File.Delete(file);
    }
  }

  [Fact]
  public void CopyMakesIndependentBonesWithTheSameLinks()
  {
    Skeleton original = Skeleton.Load(Robot.skeletonPath);
    original.bones[13].fallback = original.bones[12];
    original.bones[4].triangleIds = new[] { 5 };
    Skeleton copy = original.Copy();
    Assert.Equal(Describe(original), Describe(copy));
    Assert.Empty(copy.bones.Intersect(original.bones));
    // Bone 13 is RightItem. Its fallback must point to the copy's own bone 12, not to the
    // original's.
    Assert.Same(copy.bones[12], copy.bonesByName["RightItem"].fallback);
    Assert.All(copy.bones, b => Assert.Same(copy, b.skeleton));
    copy.bones[4].missing = true;
    Assert.False(original.bones[4].missing);
    // With a second bone named Hips, Copy must throw ArgumentException.
    original.bones[1].name = "Hips";
    Assert.Throws<ArgumentException>(() => original.Copy());
  }

  static Mesh Child(GameObject parent, string name, bool skinned)
  {
    var child = new GameObject(name);
    child.transform.parent = parent.transform;
    // A new Mesh is returned only when a SkinnedMeshRenderer is attached; otherwise the result is
    // null.
    return skinned ? child.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh() : null;
  }

  [Fact]
  public void LoadMeshesGivesBonesTheMeshesOfTheirMeshChildren()
  {
    string name = "Meshes" + Guid.NewGuid().ToString("N");
    string file = Path.Combine(AppContext.BaseDirectory, "Resources", name + ".prefab");
    // An empty prefab file is written so that Resources.Load can find an object by this name.
    File.WriteAllText(file, "");
    try
    {
      GameObject prefab = Resources.Load<GameObject>(name);
      Mesh head = Child(prefab, "HeadMesh", true);
      Child(prefab, "Body", true);
      Child(prefab, "GunLeftMesh", false);
      Skeleton skeleton = Skeleton.Load(Droid.skeletonPath);
      skeleton.LoadMeshes(name);
      // The droid's bones are Body, Head, GunLeft and GunRight. Only Head gets a mesh, from the
      // skinned child HeadMesh. The skinned child named plain "Body" and the unskinned GunLeftMesh
      // both give null.
      Assert.Equal(new[] { null, head, null, null }, skeleton.bones.Select(b => b.mesh));
    }
    finally
    {
      File.Delete(file);
    }
  }
}
