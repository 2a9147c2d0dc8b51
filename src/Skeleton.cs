/*
 * Models a bone hierarchy in which each bone has triangle and vertex index lists, and stores it in
 * a sectioned binary format. Load builds a skeleton from a resource, and Copy clones one with new
 * bone objects. SetTransforms then binds the bones to scene transforms, and LoadMeshes gives them
 * meshes. In memory bones link to each other directly, but the file and Copy store parents and
 * fallbacks as ids. They rebuild the links in a second pass once every bone exists. Bone.Gib
 * collapses a bone and its descendants and raises wasGibbed, which Mob.BakeMesh checks before
 * rebuilding its collider mesh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AI;

//Skeleton class that holds information about bone hierarchy. This is later applied through Mob.cs
public class Skeleton
{
    public string name;
    public Bone rootBone;
    public Bone[] bones;

    /// <summary>
    /// Copy fills this map, while the constructor leaves it empty and Load never adds to it.
    /// </summary>
    public Dictionary<string, Bone> bonesByName;

    public SkinnedMeshRenderer skinnedRenderer;

    public bool isRagdoll;
    /// <summary>
    /// Bone.Gib sets this flag and Mob.BakeMesh clears it.
    /// </summary>
    public bool wasGibbed;

    public Skeleton(string name)
    {
        this.name = name;
        bonesByName = new Dictionary<string, Bone>();
    }

    //This is where it is attached to the game object
    public void SetTransforms(Mob mob, Transform armature, Transform[] boneOrder)
    {
        skinnedRenderer = mob.skinnedRenderer;
        for (int i = 0; i < bones.Length; i++)
        {
            Bone bone = bones[i];
            string path = bone.name;
            // Builds a slash-separated path from the root down. Bone "Hand" under "Arm" under
            // "Root" gives "Root/Arm/Hand", which Transform.Find resolves under the armature, or
            // null if absent.
            for (Bone parent = bone.parent; parent != null; parent = parent.parent)
            {
                path = parent.name + "/" + path;
            }
            bone.transform = armature.Find(path);
        }

        // Reorders bones to match boneOrder and sets each id to its index there, dropping bones
        // with no match. Parent and fallback links are object references, so they survive, and a
        // later Save writes the new ids.
        List<Bone> orderedBones = new List<Bone>();
        for (int i = 0; i < boneOrder.Length; i++)
        {
            for (int j = 0; j < bones.Length; j++)
            {

                if (boneOrder[i] == bones[j].transform)
                {
                    bones[j].id = i;
                    orderedBones.Add(bones[j]);
                }
            }
        }
        bones = orderedBones.ToArray();
    }

    public void LoadMeshes(string filePath)
    {
        GameObject loadedPrefab = Resources.Load<GameObject>(filePath);
        // Each direct child of the prefab whose name contains both a bone's name and "Mesh" gives
        // that bone its shared mesh. Bone "Arm" also matches "UpperArmMesh", and a later match
        // replaces an earlier one.
        foreach (Transform child in loadedPrefab.transform)
        {
            for (int i = 0; i < bones.Length; i++)
            {
                Bone bone = bones[i];
                if (child.name.Contains(bone.name) && child.name.Contains("Mesh"))
                {
                    SkinnedMeshRenderer render = child.GetComponent<SkinnedMeshRenderer>();
                    if(render != null)
                    {
                        bone.mesh = render.sharedMesh;
                    }
                }
            }
        }
    }

    public void Save(string path)
    {
        Debug.Log("Saving at path " + path);

        FileStream stream = new FileStream(path, FileMode.Create);
        BinaryWriter writer = new BinaryWriter(stream);

        // Header: a section count, two zero ints, then for each section a magic string, an Int64
        // payload size and the payload.
        int sectionCount = 1;
        writer.Write(sectionCount);
        writer.Write(0);
        writer.Write(0);

        string magic = "skeleton";
        writer.Write(magic);

        // The payload size is worked out before writing: the name's Size() plus 4 for the bone
        // count, then for each bone its name's Size() plus 20 for five ints (id, fallback, parent
        // and two counts). Each triangle or vertex id adds 4, so a bone with 3 triangle ids adds
        // its name's Size() plus 32.
        long size = name.Size() + 4;
        for (int i = 0; i < bones.Length; i++)
        {
            Bone bone = bones[i];
            size += bone.name.Size() + 20;
            if (bone.triangleIds != null)
                size += 4 * bone.triangleIds.Length;
            if (bone.verticeIds != null)
                size += 4 * bone.verticeIds.Length;
        }

        writer.Write(size);

        writer.Write(name);

        writer.Write(bones.Length);
        for (int i = 0; i < bones.Length; i++)
        {
            Bone bone = bones[i];
            writer.Write(bone.name);
            writer.Write(bone.id);
            // A bone that falls back to itself is written as -1, and Load turns -1 back into the
            // bone itself. A missing parent is also written as -1.
            writer.Write(bone.fallback != bone ? bone.fallback.id : -1);
            writer.Write(bone.parent != null ? bone.parent.id : -1);
            if (bone.triangleIds != null)
            {
                writer.Write(bone.triangleIds.Length);
                for (int j = 0; j < bone.triangleIds.Length; j++)
                    writer.Write(bone.triangleIds[j]);
            }
            else
                writer.Write(0);
            if (bone.verticeIds != null)
            {
                writer.Write(bone.verticeIds.Length);
                for (int j = 0; j < bone.verticeIds.Length; j++)
                    writer.Write(bone.verticeIds[j]);
            }
            else
                writer.Write(0);
        }

        writer.Close();
        stream.Close();
    }

    public static Skeleton Load(string path)
    {
        TextAsset asset = Resources.Load<TextAsset>(path);
        MemoryStream mem = new MemoryStream(asset.bytes);
        BinaryReader reader = new BinaryReader(mem);

        int sectionCount = reader.ReadInt32();
        //Unused entries.
        reader.ReadInt32();
        reader.ReadInt32();

        // Stays null when no section has the "skeleton" magic. If there are several, the last one
        // wins.
        Skeleton skeleton = null;

        // Sections with an unknown magic are skipped by their stored size.
        for (int e = 0; e < sectionCount; e++)
        {
            string magic = reader.ReadString();
            long size = reader.ReadInt64();

            if (magic == "skeleton")
            {
                skeleton = new Skeleton(reader.ReadString());
                int boneCount = reader.ReadInt32();
                skeleton.bones = new Bone[boneCount];
                // Parent and fallback ids are held until every bone exists, because a bone may
                // refer to one later in the array.
                int[] associatedFallback = new int[boneCount];
                int[] associatedParent = new int[boneCount];
                for (int i = 0; i < boneCount; i++)
                {
                    // C# evaluates arguments left to right, so the name is read before the id,
                    // matching the write order in Save.
                    Bone bone = new Bone(skeleton, reader.ReadString(), reader.ReadInt32());
                    associatedFallback[i] = reader.ReadInt32();
                    associatedParent[i] = reader.ReadInt32();

                    int count = reader.ReadInt32();
                    if (count > 0)
                    {
                        bone.triangleIds = new int[count];
                        for (int j = 0; j < count; j++)
                            bone.triangleIds[j] = reader.ReadInt32();
                    }
                    count = reader.ReadInt32();
                    if (count > 0)
                    {
                        bone.verticeIds = new int[count];
                        for (int j = 0; j < count; j++)
                            bone.verticeIds[j] = reader.ReadInt32();
                    }
                    skeleton.bones[i] = bone;
                }

                for (int i = 0; i < boneCount; i++)
                {
                    Bone bone = skeleton.bones[i];
                    // Stored ids are used directly as indices into the bones array.
                    bone.fallback = associatedFallback[i] != -1 ? skeleton.bones[associatedFallback[i]] : bone;
                    bone.parent = associatedParent[i] != -1 ? skeleton.bones[associatedParent[i]] : null;
                }
            }
            else
            {
                // The stored Int64 size lets the reader skip a section it does not recognise.
                reader.BaseStream.Seek(size, SeekOrigin.Current);
            }
        }

        reader.Close();
        mem.Close();

        return skeleton;
    }

    public Skeleton Copy()
    {
        Skeleton newSk = new Skeleton(name);
        newSk.bonesByName = new Dictionary<string, Bone>();
        newSk.bones = new Bone[bones.Length];
        int[] parentIds = new int[bones.Length];
        int[] fallbackIds = new int[bones.Length];
        for (int i = 0; i < bones.Length; i++)
        {
            // New bones get their array index as id and share the source's mesh and index arrays
            // by reference. Transforms and physics parts are not copied, so the clone has to be
            // bound again.
            newSk.bones[i] = new Bone(newSk, bones[i].name, i);
            newSk.bones[i].mesh = bones[i].mesh;
            newSk.bones[i].verticeIds = bones[i].verticeIds;
            newSk.bones[i].triangleIds = bones[i].triangleIds;
            // Source ids serve as indices into the new array in the second pass.
            parentIds[i] = bones[i].parent != null ? bones[i].parent.id : -1;
            fallbackIds[i] = bones[i].fallback != bones[i] ? bones[i].fallback.id : -1;
            // Dictionary.Add throws if two bones share a name.
            newSk.bonesByName.Add(newSk.bones[i].name, newSk.bones[i]);


        }
        for (int i = 0; i < bones.Length; i++)
        {
            //Source fallback
            newSk.bones[i].fallback = fallbackIds[i] != -1 ? newSk.bones[fallbackIds[i]] : newSk.bones[i];
            //Source parent
            newSk.bones[i].parent = parentIds[i] != -1 ? newSk.bones[parentIds[i]] : null;
        }

        return newSk;
    }

}
public class Bone
{
    public Skeleton skeleton;
    public int id;
    public string name;
    public Bone parent;
    public Transform transform;
    public Rigidbody rigidbody;
    public Collider collider;
    public CharacterJoint joint;
    public int[] triangleIds;
    public int[] verticeIds;
    /// <summary>
    /// Defaults to 1.
    /// </summary>
    public float damageScale = 1.0f;

    /// <summary>
    /// Points at the bone itself by default, and that case is stored as -1.
    /// </summary>
    public Bone fallback;
    public bool destroyable;
    public bool gibOnlyOnDeath;
    public bool gibFallback;
    public bool missing;
    public bool bleeding;

    public Mesh mesh;

    public Bone(Skeleton skeleton, string name, int id)
    {
        this.skeleton = skeleton;
        this.name = name;
        this.id = id;
        fallback = this;
        destroyable = true;

    }

    /// <summary>
    /// Shrinks this bone and every descendant to scale 0.01 at its parent's origin, and marks them
    /// all missing.
    /// </summary>
    public void Gib(Vector3 velocity)
    {
        skeleton.wasGibbed = true;
        Vector3 scaleVec = new Vector3(0.01f, 0.01f, 0.01f);
        Main.EmitParticles("BulletHit", transform.position, 3);
        Main.EmitParticles("Scrap", transform.position, 75);
        List<Bone> cBones = new List<Bone>();
        cBones.Add(this);
        cBones.AddRange(GetChilds());

        transform.localScale = scaleVec;
        transform.localPosition = Vector3.zero;
        for (int i = 0; i < cBones.Count; i++)
        {
            Bone bone = cBones[i];
            // Physics parts are removed only from bones not already missing that have triangle ids
            // and a rigidbody. A joint is destroyed only if present.
            if (!bone.missing && bone.triangleIds != null && bone.rigidbody != null)
            {
                if (bone.joint != null)
                    UnityEngine.Object.Destroy(bone.joint);
                UnityEngine.Object.Destroy(bone.rigidbody);
                UnityEngine.Object.Destroy(bone.collider);
            }
            bone.missing = true;
            // This loop also clears bleeding on this bone, since it is first in the list. The
            // assignments after the loop therefore leave only the gibbed bone bleeding.
            bone.bleeding = false;
            bone.transform.localScale = scaleVec;
            bone.transform.localPosition = Vector3.zero;
        }
        missing = true;
        bleeding = true;
    }

    public List<Bone> GetChilds()
    {
        // Returns every descendant, not just direct children, in skeleton array order and without
        // this bone.
        List<Bone> bones = new List<Bone>();
        for (int i = 0; i < skeleton.bones.Length; i++)
        {
            Bone bone = skeleton.bones[i];
            if (IsParentOf(bone))
            {
                bones.Add(bone);
            }
        }
        return bones;
    }

    /// <summary>
    /// Walks up the other bone's parent chain looking for this bone. For this bone itself, the
    /// answer comes from orEqual.
    /// </summary>
    public bool IsParentOf(Bone bone, bool orEqual = false)
    {
        if (bone == this)
            return orEqual;

        for (Bone parent = bone.parent; parent != null; parent = parent.parent)
        {
            if (parent == this)
                return true;
        }
        return false;
    }
}

/// <summary>
/// Describes one ragdoll collider: its shape name, offset, size, mass, the name it attaches to and,
/// for capsules, an axis.
/// </summary>
public class RagdollPart
{
    public string colliderType;
    public Vector3 colliderOffset;
    public Vector3 colliderSize;
    public float mass;

    public string attachment;
    public int direction;

    public RagdollPart()
    {
    }

    public static RagdollPart Box(string attachment, Vector3 colliderOffset, Vector3 colliderSize, float mass)
    {
        return new RagdollPart
        {
            attachment = attachment,
            colliderType = "box",
            colliderOffset = colliderOffset,
            colliderSize = colliderSize,
            mass = mass
        };
    }

    public static RagdollPart Capsule(string attachment, Vector3 colliderOffset, float colliderRadius, float colliderHeight, int dir, float mass)
    {
        return new RagdollPart
        {
            attachment = attachment,
            colliderType = "capsule",
            colliderOffset = colliderOffset,
            colliderSize = new Vector3(colliderRadius, colliderHeight),
            direction = dir,
            mass = mass
        };
    }
}
