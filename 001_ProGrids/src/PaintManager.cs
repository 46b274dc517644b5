using System.Collections.Generic;
using UnityEngine;
using LinqTools;
using System;

public class PaintManager : Singleton<PaintManager>
{
    [SerializeField] private Texture2D _normalMap = null;

    private Texture2D[] _paintMaps;
    private Texture2D _dynamicBaseTex;

    /// <summary>
    /// Keys are material instance IDs; values index the dynamic map, pixel and team ID lists, which
    /// grow together.
    /// </summary>
    private Dictionary<int, int> _dynamicToIndexMap = new Dictionary<int, int>();
    private List<Texture2D> _dynamicMaps = new List<Texture2D>();
    private List<Color32[]> _dynamicPixels = new List<Color32[]>();
    private List<int[]> _dynamicTeamIDs = new List<int[]>();

    // we can hold 250 circles worth of data that we iterate through circularly for our paint data.
    // this may be a little risky.
    private PaintData[] _paintDataPool = new PaintData[250];
    private int _paintDataCounter;
    private Queue<PaintData> _paintDataQueue = new Queue<PaintData>();

    private List<int> _usedLightmapIndices = new List<int>();
    private List<int> _usedDynamicIndices = new List<int>();

    /// <summary>
    /// Per pixel paint slot, with -1 meaning unpainted, so the first coat takes no score from any
    /// team.
    /// </summary>
    private int[][] _paintMapTeamIDs;
    private Color32[][] _paintMapPixels;
    private int[] _paintTexSize = new int[2];
    private bool _lightmapsDirty;
    private bool _dynamicsDirty;

    private static readonly int _texWidth = 256;
    private static readonly int _dynamicTexWidth = 64;

    // we do lookups while walking in paint mode, so caching is good here.
    private Dictionary<int, Renderer> _hitRenderers = new Dictionary<int, Renderer>();
    private Dictionary<int, int> _teamPaintInfoMap = new Dictionary<int, int>();
    private List<Team> _teamList = new List<Team>();
    private List<int> _targetScores = new List<int>();

    // one pixel for each team
    private int[] _teamScores = new int[4];
    /// <summary>
    /// Mask channel per slot: slot 0 writes red, 1 green, 2 blue, 3 white, matching _PaintColor1 to
    /// _PaintColor4.
    /// </summary>
    private Color32[] _paintColors = new Color32[4]
    {
        Color.red,
        Color.green,
        Color.blue,
        Color.white
    };
    private Color32[] _teamColors = new Color32[4];

    public struct PaintData
    {
        public int dynamicsIndex;
        public int lightmapIndex;
        public Vector2 uvCoord;
        public int brushSize;
        public int teamID;
    }

    private void Start()
    {
        _paintDataCounter = 0;

        // push out all paint textures to be used indepentantly of the lightmaps loaded in
        _paintMaps = Resources.LoadAll<Texture2D>("Paintmaps").ToList().OrderBy(t => int.Parse(t.name.Replace("Paintmap-", string.Empty))).ToArray();
        _paintMapTeamIDs = new int[_paintMaps.Length][];
        _paintMapPixels = new Color32[_paintMaps.Length][];
        for (int i = 0; i < _paintMaps.Length; i++)
        {
            _paintMapTeamIDs[i] = new int[(_texWidth * _texWidth)];
            for (int j = 0; j < _paintMapTeamIDs[i].Length; j++)
            {
                _paintMapTeamIDs[i][j] = -1;
            }

            _paintMapPixels[i] = new Color32[_texWidth * _texWidth];
            // A new Color32 array is all zero, so every paint map begins with an empty mask.
            _paintMaps[i].SetPixels32(_paintMapPixels[i]);
            _paintMaps[i].Apply();
        }

        _dynamicBaseTex = new Texture2D(_dynamicTexWidth, _dynamicTexWidth);
        _dynamicBaseTex.SetPixels32(new Color32[_dynamicTexWidth * _dynamicTexWidth]);
        _dynamicBaseTex.Apply();

        // Lightmap UVs are scaled by the first paint map's size, and indices by _texWidth, so all
        // paint maps must be 256 by 256.
        _paintTexSize[0] = _paintMaps[0].width;
        _paintTexSize[1] = _paintMaps[0].height;

        // get active teams
        List<Team> teamsToUse = new List<Team>();
        List<PlayerInfo> infos = PlayerManager.GetPlayerInfos();
        List<Team> teamList = GameManager.GetTeamList();

        for (int i = 0; i < teamList.Count; i++)
        {
            for (int j = 0; j < infos.Count; j++)
            {
                if (teamList[i].teamID == infos[j].teamID && !teamsToUse.Contains(teamList[i]))
                {
                    teamsToUse.Add(teamList[i]);
                }
            }
        }
        // Sorting by TeamID gives the same slot order on every run whatever the player order.
        teamsToUse.Sort(TeamIDSort);

        // we only have pretty sustantial support for up to 4 separate paint shader color properties
        // that should be more than enough for any party game of this scale
        for (int i = 0; i < teamsToUse.Count; i++)
        {
            _teamColors[i] = Tweakables.Common.GetTeamColor(teamsToUse[i].teamID);
            Shader.SetGlobalColor("_PaintColor" + (i + 1), _teamColors[i]);
            // A team with no players gets no slot, so painting with its TeamID would throw in
            // PaintRenderer.
            _teamPaintInfoMap.Add((int)teamsToUse[i].teamID, i);
            _teamList.Add(teamsToUse[i]);
            _targetScores.Add(0);
        }
    }

    private int TeamIDSort(Team a, Team b)
    {
        return ((int)a.teamID).CompareTo(((int)b.teamID));
    }

    // draw a brush stroke onto a destination texture
    private bool SetCirclePixels(Color32[] pixels, int[] pixelTeamIDs, int texSize, int cx, int cy, int r, int teamID)
    {
        bool pixelsChanged = false;

        // Walks one quadrant and mirrors it; the x = 0 and y = 0 lines are set twice, and the
        // second write returns early.
        for (int x = 0; x <= r; x++)
        {
            // Example: r = 4 and x = 3 give ceil(sqrt(7)) = 3 rows above and below centre.
            int yMax = (int)Mathf.Ceil(Mathf.Sqrt(r * r - x * x));

            for (int y = 0; y <= yMax; y++)
            {
                // top right
                int currentX = cx + x;
                int currentY = cy + y;
                // Only the flat index is range-checked, so a circle off the left or right edge
                // wraps onto the neighbouring row.
                int pixelIndex = currentY * texSize + currentX;
                if (SetCirclePixel(pixels, pixelTeamIDs, pixelIndex, teamID)) { pixelsChanged = true; }

                // top left
                currentX = cx - x;
                currentY = cy + y;
                pixelIndex = currentY * texSize + currentX;
                if (SetCirclePixel(pixels, pixelTeamIDs, pixelIndex, teamID)) { pixelsChanged = true; }

                // bot right
                currentX = cx + x;
                currentY = cy - y;
                pixelIndex = currentY * texSize + currentX;
                if (SetCirclePixel(pixels, pixelTeamIDs, pixelIndex, teamID)) { pixelsChanged = true; }

                // bot left
                currentX = cx - x;
                currentY = cy - y;
                pixelIndex = currentY * texSize + currentX;
                if (SetCirclePixel(pixels, pixelTeamIDs, pixelIndex, teamID)) { pixelsChanged = true; }
            }
        }

        return pixelsChanged;
    }

    private bool SetCirclePixel(Color32[] pixels, int[] pixelTeamIDs, int pixelIndex, int teamID)
    {
        // Indices past the top or bottom of the texture are dropped, clipping the circle there.
        if (pixelIndex >= 0 && pixelIndex < pixels.Length)
        {
            // skip pixels if we're overlapping the same color repeatedly
            if (pixelTeamIDs[pixelIndex] == teamID)
                return false;

            // decrement score for the old team
            int previousTeamID = pixelTeamIDs[pixelIndex];
            // Only a previously painted pixel, with a slot from 0 to 3, loses a point for its old
            // team.
            if (previousTeamID >= 0 && previousTeamID < _teamScores.Length)
                _teamScores[previousTeamID]--;

            // teamID is already the team's paint slot from _teamPaintInfoMap,
            // so it indexes the paint colors and scores directly for 2 to 4 teams.
            pixels[pixelIndex] = _paintColors[teamID];
            pixelTeamIDs[pixelIndex] = teamID;
            _teamScores[teamID]++;
            return true;
        }

        return false;
    }

    private void Update()
    {
        // apply paint requests
        while(_paintDataQueue.Count > 0)
        {
            // Drains every request queued since the last frame, so the pool only needs to hold one
            // frame of requests.
            PaintData data = _paintDataQueue.Dequeue();

            // light map porition
            if (data.lightmapIndex >= 0)
            {
                if (!_usedLightmapIndices.Contains(data.lightmapIndex))
                    _usedLightmapIndices.Add(data.lightmapIndex);

                int circleCenterX = (int)(data.uvCoord.x * _paintTexSize[0]);
                int circleCenterY = (int)(data.uvCoord.y * _paintTexSize[1]);

                bool pixelChanged = SetCirclePixels(_paintMapPixels[data.lightmapIndex], _paintMapTeamIDs[data.lightmapIndex], _texWidth, circleCenterX, circleCenterY, data.brushSize, data.teamID);
                if (pixelChanged) { _lightmapsDirty = true; }
            }
            else
            {
                if (!_usedDynamicIndices.Contains(data.dynamicsIndex))
                    _usedDynamicIndices.Add(data.dynamicsIndex);

                int circleCenterX = (int)(data.uvCoord.x * _dynamicTexWidth);
                int circleCenterY = (int)(data.uvCoord.y * _dynamicTexWidth);
                bool pixelChanged = SetCirclePixels(_dynamicPixels[data.dynamicsIndex], _dynamicTeamIDs[data.dynamicsIndex], _dynamicTexWidth, circleCenterX, circleCenterY, data.brushSize, data.teamID);
                if (pixelChanged) { _dynamicsDirty = true; }
            }
        }

        // apply those paint requests
        // we do these every other frame to spread out the work on the shader a bit.
        bool evenFrame = Time.frameCount % 2 == 0;
        // Lightmap uploads happen on even frames and dynamic uploads on odd frames, so the two
        // sets of uploads are never in the same frame.
        if (_lightmapsDirty && evenFrame)
        {
            for (int i = 0; i < _usedLightmapIndices.Count; i++)
            {
                int index = _usedLightmapIndices[i];
                _paintMaps[index].SetPixels32(_paintMapPixels[index]);
                _paintMaps[index].Apply();
            }

            // Indices painted on an odd frame wait here until the next even frame.
            _usedLightmapIndices.Clear();
            _lightmapsDirty = false;
        }

        // the reverse of lightmaps, if we're dirty, the do the apply.
        if (_dynamicsDirty && !evenFrame)
        {
            for (int i = 0; i < _usedDynamicIndices.Count; i++)
            {
                int index = _usedDynamicIndices[i];
                _dynamicMaps[index].SetPixels32(_dynamicPixels[index]);
                _dynamicMaps[index].Apply();
            }

            _usedDynamicIndices.Clear();
            _dynamicsDirty = false;
        }

        // apply scores
        // each team's score is its painted pixel count divided by 100, rounded.
        for(int i = 0; i < _teamList.Count; i++)
        {
            _teamList[i].ResetScore();
            // Rebuilt from pixel counts every frame, so a team losing pixels loses score. Example:
            // 250 pixels give 3 points.
            _teamList[i].ChangeScore(Mathf.RoundToInt(_teamScores[i] / 100.0f));
        }
    }

    public static void PaintRenderer(Transform transform, RaycastHit rayHit, int brushSize, TeamID teamID)
    {
        if (!transform)
            return;

        Renderer renderer = null;
        Texture2D paintMap = null;

        // Renderer lookup and texture setup run once per hit transform; later hits reuse the
        // cached renderer.
        if (!instance._hitRenderers.ContainsKey(transform.GetInstanceID()))
        {
            renderer = transform.GetComponentInChildren<Renderer>();

            if (renderer)
            {
                bool baked = renderer.lightmapIndex >= 0;
                if (baked)
                {
                    // Baked renderers share the paint map of their lightmap, so every object on
                    // that lightmap paints into one texture.
                    paintMap = instance._paintMaps[renderer.lightmapIndex];
                }
                else
                {
                    // Each unbaked object gets its own 64 by 64 copy of the blank base texture.
                    paintMap = Instantiate(instance._dynamicBaseTex);
                }

                // paint mode walking code guarentees the asset will have the proper paint shader materials, so instantiate and set them for all materials on the mesh renderer.
                // we assume each paint object won't have dynamic differences from the baked textures anywhere if it's baked, and that each paint object will only have a single static
                // texture anywhere in the scene.
                for (int i = 0; i < renderer.materials.Length; i++)
                {
                    if (renderer.materials[i].HasProperty("_PaintMaskTex") && renderer.materials[i].HasProperty("_PaintBumpTex"))
                    {
                        renderer.materials[i].SetTexture("_PaintMaskTex", paintMap);
                        renderer.materials[i].SetTexture("_PaintBumpTex", instance._normalMap);

                        // initialize from the paint mask
                        // but don't initialize team ids, just initialize the color map
                        if (baked)
                        {
                            // Pixels are staged but not applied; the next upload for this map in
                            // Update applies them.
                            paintMap.SetPixels32(instance._paintMapPixels[renderer.lightmapIndex]);
                        }
                        else
                        {
                            // Each eligible material of an unbaked renderer gets its own dynamic
                            // slot, though all share the one texture instance.
                            int index = instance._dynamicMaps.Count;
                            instance._dynamicToIndexMap.Add(renderer.materials[i].GetInstanceID(), index); // correlate material with index.

                            instance._dynamicMaps.Add(paintMap);
                            instance._dynamicPixels.Add(new Color32[_dynamicTexWidth * _dynamicTexWidth]);
                            int[] teamIDs = new int[_dynamicTexWidth * _dynamicTexWidth];
                            for (int j = 0; j < teamIDs.Length; j++)
                            {
                                teamIDs[j] = -1;
                            }
                            instance._dynamicTeamIDs.Add(teamIDs);
                            paintMap.SetPixels32(instance._dynamicPixels[index]);
                        }
                    }
                }

                instance._hitRenderers.Add(transform.GetInstanceID(), renderer);
            }
        }
        else
        {
            renderer = instance._hitRenderers[transform.GetInstanceID()];
        }

        if (renderer)
        {
            bool baked = renderer.lightmapIndex >= 0;

            // manage queue data here
            foreach(Material material in renderer.materials)
            {
                if (material.HasProperty("_PaintMaskTex") && material.HasProperty("_PaintBumpTex"))
                {
                    // PaintData is a struct, so this copies the pool entry; the queue holds its
                    // own values.
                    PaintData paintData = instance._paintDataPool[instance._paintDataCounter++];
                    paintData.dynamicsIndex = baked ? -1 : instance._dynamicToIndexMap[material.GetInstanceID()];
                    paintData.lightmapIndex = baked ? renderer.lightmapIndex : -1;
                    // Baked surfaces use lightmap UVs into the shared map and others use mesh UVs
                    // into their own map.
                    paintData.uvCoord = baked ? rayHit.lightmapCoord : rayHit.textureCoord;
                    paintData.brushSize = brushSize;
                    // Converts the TeamID to its paint slot, the index used by colours and scores.
                    paintData.teamID = instance._teamPaintInfoMap[(int)teamID];
                    instance._paintDataQueue.Enqueue(paintData);

                    if (instance._paintDataCounter >= instance._paintDataPool.Length)
                    {
                        instance._paintDataCounter = 0;
                    }
                }
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // reset our paint data here
        if (_paintMapPixels != null)
        {
            for (int i = 0; i < _paintMapPixels.Count(); i++)
            {
                // Fresh zeroed arrays drop all painted pixels once this manager is destroyed.
                _paintMapPixels[i] = new Color32[_texWidth * _texWidth];
            }
        }
    }
}
