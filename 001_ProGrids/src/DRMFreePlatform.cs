using System.Collections;
using System.IO;
using SimpleJSON;
using UnityEngine;

/// <summary>
/// Offline platform: achievements unlock locally and are kept inside the save file.
/// </summary>
public class DRMFreePlatform : Platform {

    public override PlatformID GetPlatformID() {
        PlatformID platformID = PlatformID.DRMFree;
        // Outside release builds a fake platform ID can stand in for testing.
        if (SausageSoccerPrefs.buildMode != BuildMode.Release && SausageSoccerPrefs.fakePlatformID != PlatformID.None) {
            platformID = SausageSoccerPrefs.fakePlatformID;
        }
        return platformID;
    }

    protected override IEnumerator InitializeRoutine() {
        yield break;
    }

    public override void SaveToDisk( JSONNode node ) {
        // Write achievement data over node, since PlayerData stores its achievements in an unreasonable format
        for (int i = 0; i < _achievementData.Length; i++) {
            node["Achievements"][i]["unlocked"] = _achievementData[i].unlocked.ToString();
        }

        string path = PlatformServices.GetSaveLocation();
        // The new data is written to a temporary file and then swapped in, so a failure during
        // writing leaves the previous save in place.
        string tempPath = path + ".tmp";
        using (FileStream file = File.Create( tempPath )) {
            node.SaveToStream( file );
        }
        if (File.Exists( path )) {
            File.Replace( tempPath, path, null );
        } else {
            File.Move( tempPath, path );
        }
    }

    public override JSONNode LoadFromDisk() {
        if (!File.Exists( PlatformServices.GetSaveLocation() )) return null;

        JSONNode node = null;
        using (FileStream fs = File.OpenRead( PlatformServices.GetSaveLocation() )) {
            using (BinaryReader br = new BinaryReader( fs )) {
                // The save is read as SimpleJSON binary, matching SaveToStream.
                node = JSONNode.Deserialize( br );
            }
        }

        // Load achievement data off node, since PlayerData stores its achievements in an unreasonable format
        _achievementData = PlatformServices.LocalAchievementData;
        for (int i = 0; i < _achievementData.Length && i < node["Achievements"].Count; i++) {
            _achievementData[i].unlocked = node["Achievements"][i]["unlocked"].AsBool;
        }

        return node;
    }

    public override Coroutine LoadAchievementData( Platform.User userInfo ) {
        // Shares the array from PlatformServices, so unlock flags change it in place.
        _achievementData = PlatformServices.LocalAchievementData;

        return base.LoadAchievementData( userInfo );
    }

    protected override IEnumerator TryToUnlockAchievementRoutine( AchievementData achievementData,
                                                                  System.Action unlockAction ) {
        // Unlocks immediately with no external call.
        unlockAction();

        yield break;
    }

}
