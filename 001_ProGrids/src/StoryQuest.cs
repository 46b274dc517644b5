/*
 * Base for story quests that spawn their NPCs at quest locations when the quest starts. Start
 * removes Tutorial and ArenaNPC locations from the candidates, then places each configured
 * character in turn. Override locations are used first, by index, and the remaining characters get
 * random tags that are redrawn until they pass the location and biome neighbour rules and the
 * manager's allowed biomes. The biome of each placement is stored so later characters can be
 * checked against it, and the first NPC carries the quest's start trigger.
 */
using LinqTools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public abstract class StoryQuest : Quest {
    public enum PlacementCondition {
        BanSame,    // This is the location to keep them away from the same quest, location wise
        ForceSame,  // This is the location to force them to match themselves, used for alternative quest lines
        AllowSame,  // Neither condition is filtered
    }

    public PlacementCondition GetLocationNeighborRule() {
        return _locationNeighborRule;
    }

    public QuestLocation[] GetQuestLocationOverrides() {
        return _questLocationOverrides;
    }

    protected virtual void Start() {
        List<QuestLocationTag> questLocationTags = TagManager.GetTagList<QuestLocationTag>();

        for(int i = 0; i < questLocationTags.Count; i++) {
            string altString = ((QuestLocationTag)questLocationTags[i]).ToString();
            if(altString.Contains("Tutorial") || altString.Contains("ArenaNPC")) {
                // Decrementing i after RemoveAt keeps the next element, which shifts into this
                // index, from being skipped.
                questLocationTags.RemoveAt(i--);
            }
        }

        QuestLocationTag prevCharacterLocationTag = null;
        for (int i = 0; i < _characterSetups.Length; i++) {
            QuestLocationTag desiredLocationTag = questLocationTags.Random();
            // Overrides apply by character index, so an override list of length 1 fixes only the
            // first character and the rules place the rest.
            if(i < _questLocationOverrides.Length) {
                if(i == 0)
                    // Override biome so the quest is always available
                    requiredBiome = (Biome)System.Enum.Parse(typeof(Biome), WadeUtils.SplitByCase(_questLocationOverrides[i].ToString())[0]);
                desiredLocationTag = AdventureManager.GetLocationTag(_questLocationOverrides[i]);
            } else {
                if (i > 0) {
                    if (_locationNeighborRule == PlacementCondition.ForceSame)
                        desiredLocationTag = prevCharacterLocationTag;
                }
                // Redraws a random tag until none of the three checks fails; the loop has no retry
                // limit.
                while (true) {
                    string desiredLocation = desiredLocationTag.GetLocation().ToString();
                    string locationBiomeString = WadeUtils.SplitByCase(desiredLocation)[0];

                    bool locationBiomeMatchesRequired = requiredBiome == Biome.None || locationBiomeString == requiredBiome.ToString();
                    // If this quest expects more than one character, 
                    // make sure any character after the first is in the same biome as the first
                    if (i > 0) 
                        locationBiomeMatchesRequired = locationBiomeString == _assignedBiome.ToString();

                    // Example with both rules set to ForceSame: a first character placed in biome
                    // X sets _assignedBiome to X, and a second candidate outside X fails the biome
                    // check and is redrawn.
                    bool biomeFailed = (_biomeNeighborRule == PlacementCondition.BanSame && locationBiomeMatchesRequired) ||
                                       (_biomeNeighborRule == PlacementCondition.ForceSame && !locationBiomeMatchesRequired);

                    // In-use tags are always rejected for the first character, but for later
                    // characters only under BanSame, so ForceSame can reuse the previous
                    // character's tag.
                    bool locationFailed = (i == 0 || _locationNeighborRule == PlacementCondition.BanSame) && desiredLocationTag.InUse();
                    bool biomeAllowed = AdventureManager.AllowedBiomes().Any(b => locationBiomeString == b.ToString());
                    if (biomeFailed || locationFailed || !biomeAllowed)
                        desiredLocationTag = questLocationTags.Random();
                    else
                        break;
                }
            }

            string locationTagString = desiredLocationTag.GetLocation().ToString();
            _assignedBiome = (Biome)System.Enum.Parse(typeof(Biome), WadeUtils.SplitByCase(locationTagString)[0]);

            PlayerInfo info = new PlayerInfo(null, -1);
            info.character = _characterSetups[i].character;
            info.skinData = PlayerManager.GetSkinData().Where(sd => sd.GetCharacter() == info.character).First();
            PlayerNPCInput npc = PlayerManager.SpawnNPC(info);

            // Parenting to the quest keeps the world position; the NPC is then snapped to the
            // chosen location and its configured sub-location.
            npc.transform.SetParent(this.transform, true);
            npc.SnapToLocation(desiredLocationTag.GetLocation(), _characterSetups[i].subLocation);

            if (i == 0) {
                // The start trigger is moved onto the first NPC, one unit below its origin, and
                // bound to that NPC before it is activated.
                _startTrigger.transform.SetParent(npc.transform);
                _startTrigger.transform.localPosition = Vector3.down;
                _startTrigger.transform.localRotation = Quaternion.identity;

                _startTrigger.SetNPC(npc);

                _startTrigger.gameObject.SetActive(true);
            }

            prevCharacterLocationTag = desiredLocationTag;
            npc.owner = this;
            _npcs.Add(npc);
        }
    }

    [SerializeField, FormerlySerializedAs("_sameQuestNeighbors")]
    private PlacementCondition _locationNeighborRule = PlacementCondition.ForceSame;
    [SerializeField, FormerlySerializedAs("_biomeCondition")]
    private PlacementCondition _biomeNeighborRule = PlacementCondition.ForceSame;
    [SerializeField] private QuestLocation[] _questLocationOverrides = new QuestLocation[0];
}
