using UnityEngine;

// The characters' meshes that SkinScript dresses, and the head skins, for the menu characters and the players alike.
public static class Skins
{
    // The head and eye meshes, the body meshes SkinScript shows and hides, and the skeleton node it leaves alone.
    public static Transform Meshes(Transform character, string tag)
    {
        Ui.Add<SkinnedMeshRenderer>(character, "Head");
        Ui.Add<SkinnedMeshRenderer>(character, "Eyes");
        string[] meshes = tag == "Granny"
            ? new[] { "female_elegantsuit01Mesh", "granny01Mesh", "Neck", "shoes01Mesh", "BootLeft", "BootRight" }
            : new[] { "Shirt", "Pants", "LeftArm", "LeftHand", "RightHand", "shoes02Mesh", "Shoulder", "LeftAnkle", "RightAnkle", "NinjaSkin" };
        foreach (string mesh in meshes)
        {
            Ui.Add<SkinnedMeshRenderer>(character, mesh, mesh != "NinjaSkin" && !mesh.StartsWith("Boot")); // SteelToes shows the boots
        }
        return Ui.Node(character, tag == "Granny" ? "Unity_compliant_skeleton" : "Unity_compliant_skeleton_001").transform;
    }

    // The head skins in the order the menu saves (GrannyHeadSkin/ToddlerHeadSkin) and the levels read; the last is locked.
    public static void HeadSkins(Transform holder, string tag)
    {
        holder.tag = tag;
        HeadSkin(holder, "DefaultSkin", "");
        HeadSkin(holder, "GuestMask", "");
        HeadSkin(holder, tag == "Granny" ? "PumpkinHead" : "NinjaSkin", "Unlock it with an achievement");
    }

    static void HeadSkin(Transform skins, string name, string howToUnlock)
    {
        SkinScript skin = Ui.Add<SkinScript>(skins, name, false);
        skin.grannyskinMat = new Material { name = name };
        skin.toddlerSkinMat = skin.grannyskinMat;
        skin.grannyEyeMat = new Material { name = name + "Eyes" };
        skin.ToddlerEyeMat = skin.grannyEyeMat;
        skin.howToUnlockString = howToUnlock;
    }
}
