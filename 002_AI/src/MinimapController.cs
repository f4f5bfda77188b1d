/*
 * Drives a player-centred, rotating minimap built from pooled MinimapElement icons. Awake derives
 * the map radius and level scale from the RectTransform. OnEnable lays out the map, fills an icon
 * pool, places the static markers once and marks the moving markers dirty. Each LateUpdate
 * rebuilds the moving icons when dirty, shifts posParent and rotates rotParent to follow the local
 * player, repositions the moving icons and counter-rotates the static ones. Icons move between an
 * inactive stack and two active stacks. Team changes only set the dirty flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AI.Core;
using u;
using UnityEngine;
using UnityEngine.UI;

public class MinimapController : SingleMonoBehaviourAuto<MinimapController>
{
    /// <summary>
    /// Transform that effects the player world position to element anchoredPosition.
    /// </summary>
    [SerializeField] private RectTransform posParent;

    /// <summary>
    /// Transform that rotates the map to face the players forward.
    /// </summary>
    [SerializeField] private RectTransform rotParent;
    /// <summary>
    /// New icons are created under dynamicParent; static icons are then reparented to staticParent,
    /// and moving ones to overParent.
    /// </summary>
    [SerializeField] private Transform staticParent, dynamicParent, overParent;
    [SerializeField] private DashedRect levelBounds;
    [SerializeField] private GameObject mapSymbolPrefab;
    /// <summary>
    /// Map-space size; divided by the world-space level size, which SetMinimapDims overwrites, it
    /// gives map units per world unit.
    /// </summary>
    [SerializeField] private float mapWidth = 1000, mapHeight = 1000;
    private float levelWidth = 100, levelHeight = 100;
    /// <summary>
    /// Overwritten in Initialize from the RectTransform size.
    /// </summary>
    [SerializeField] private float radius = 400;
    [SerializeField] internal AnimationCurve radiusClampHexrantDisplacement;
    [SerializeField] internal float displacementScale;

    private const int baseDashCount = 12;
    private const float baseMapMult = 8f;

    internal float angle => rotParent.localEulerAngles.z;
    private PlayerCharacter currentPlayer => PlayerCharacter.localInstance;

    private Stack<MinimapElement> inactivePool = new Stack<MinimapElement>();
    private Stack<MinimapElement> activeStaticPool = new Stack<MinimapElement>();
    private Stack<MinimapElement> activeDynamicPool = new Stack<MinimapElement>();

    private List<MinimapElement> staticSymbols = new List<MinimapElement>();
    private List<MinimapElement> dynamicSymbols = new List<MinimapElement>();

    /// <summary>
    /// Set only in Initialize.
    /// </summary>
    [NonSerialized] public static Vector2 LevelScale = Vector2.zero;

    /// <summary>
    /// Replaces the default 100 x 100 level size and rebuilds the hex corners with the current
    /// radius. Existing elements keep the scale they read in their Awake.
    /// </summary>
    public void SetMinimapDims(SaveLoadManager.SceneSize sceneSize)
    {
        var dims = SaveLoadManager.GetSceneDims(sceneSize);
        levelWidth = dims.dimsX;
        levelHeight = dims.dimsY;

        if (isHex) InitHexPoints();
    }

    /// <summary>
    /// Set by UpdateSymbols and cleared by TouchSymbols only when it actually rebuilds.
    /// </summary>
    private bool symbolsDirty;

    /// <summary>
    /// Read by every MinimapElement to choose hexagonal or circular edge clamping.
    /// </summary>
    public static bool isHex = true;
    /// <summary>
    /// Points are radius length and with hexrants equaling 0 degrees.
    /// </summary>
    public Vector2[] HexPoints;

    /// <summary>
    /// With a radius of 300, the first corner is (0, 300) and each next corner is the previous one
    /// turned by -60 degrees through Rotate, giving six corners.
    /// </summary>
    private void InitHexPoints()
    {
        HexPoints = new Vector2[6];
        HexPoints[0] = new Vector2(0, radius);
        for (int i = 1; i < 6; i++) HexPoints[i] = HexPoints[i - 1].Rotate(-60);
    }

    public Vector2 HexStart => HexPoints[0];

    private void UpdateMapTransform()
    {
        // Without a local player the map keeps its last position and rotation.
        if (currentPlayer == null) return;

        Vector3 playerPos = currentPlayer.tr.position;

        // World x/z is scaled to map units: with a level width of 100 and a map width of 1000,
        // player x = 20 maps to 200, and posParent moves to -200 so the player stays centred.
        float levelMappedX = ((playerPos.x) / levelWidth) * mapWidth;
        float levelMappedY = ((playerPos.z) / levelHeight) * mapHeight;

        posParent.anchoredPosition = new Vector2(-levelMappedX, -levelMappedY);
        float yRot = currentPlayer.tr.rotation.eulerAngles.y;

        // Apply the player's rotation to the map
        rotParent.localEulerAngles = new Vector3(0, 0, yRot);
    }
    private void UpdateDynamicPositions()
    {
        // Negating posParent's offset recovers the player's mapped position, which serves as the
        // clamp centre.
        Vector2 center = -posParent.anchoredPosition;

        for (int i = 0; i < dynamicSymbols.Count; i++)
        {
            dynamicSymbols[i].UpdatePosition(center, radius, rotParent.localEulerAngles);
        }
    }

    private void UpdateStaticRotations()
    {
        for (int i = 0; i < staticSymbols.Count; i++)
        {
            staticSymbols[i].UpdateRotation(rotParent.localEulerAngles);
        }
    }

    private void SetStaticPositions()
    {
        // Static markers are placed only during the destruction state and outside the pre-lobby.
        if (SingleMonoBehaviour<GameStateManager>.instance == null ||
            GameStateManager.gameState != GameState.destruction ||
            NetworkManager.isPreLobby)
            return;

        //Clear Old Static Symbols
        ResetStaticPool();
        staticSymbols.Clear();

        //Player Spawns
        var playerSpawns = Team.GetPlayerMarkers();
        //Baddie Spawns
        var baddieSpawns = Team.GetBaddieMarkers();
        // Flag Spawns
        var flagSpawns = ScoreManager.flagSpawners;
        //Scorepads
        var scorePads = ScoreManager.GetScorePads();
        // Called on every placement pass, even when goal icons are not drawn.
        var goals = ScoreManager.GetValidGoalsAndUpdateGoalMeshes().ToArray();

        //Add Static Map Symbols from known spawns
        for (int i = 0; i < playerSpawns.Length; i++)
        {
            var element = AddStaticMapSymbol(playerSpawns[i].transform, MapSymbol.PlayerSpawn, Color.white);
            element.transform.SetParent(staticParent, false);
            staticSymbols.Add(element);
        }

        for (int i = 0; i < baddieSpawns.Length; i++)
        {
            var element = AddStaticMapSymbol(baddieSpawns[i].transform, MapSymbol.BaddieSpawn, Color.white);
            element.transform.SetParent(staticParent, false);
            staticSymbols.Add(element);
        }

        // flagSpawners is the only source checked for null here.
        if (flagSpawns != null)
            for (int i = 0; i < flagSpawns.Length; i++)
            {
                var element = AddStaticMapSymbol(flagSpawns[i].transform, MapSymbol.FlagSpawn, Color.white);
                element.transform.SetParent(staticParent, false);
                staticSymbols.Add(element);
            }
        for (int i = 0; i < scorePads.Length; i++)
        {
            var element = AddStaticMapSymbol(scorePads[i].transform, MapSymbol.FlagGoal, Color.white);
            element.transform.SetParent(staticParent, false);
            staticSymbols.Add(element);
        }

        if (ScoreManager.isDaldatecBall)
        {
            for (int i = 0; i < goals.Length; i++)
            {
                // Goal i is tinted with team i's primary colour.
                var element = AddStaticMapSymbol(goals[i].transform, MapSymbol.SportsballGoal, Team.GetTeamColor((byte)i).primary);
                element.transform.SetParent(staticParent, false);
                staticSymbols.Add(element);
            }
        }
        
        // Static icons are positioned only here. Later frames just rotate them, and their symbol
        // types are not clamped, so their positions do not depend on this centre afterwards.
        Vector2 center = -posParent.anchoredPosition;

        // Draw the static symbols
        for (int i = 0; i < staticSymbols.Count; i++)
        {
            staticSymbols[i].UpdatePosition(center, radius, rotParent.localEulerAngles);
        }
    }

    /// <summary>
    /// Only flags the rebuild, so any number of calls in a frame cost one rebuild in the next
    /// LateUpdate.
    /// </summary>
    public void UpdateSymbols() => symbolsDirty = true;

    private void TouchSymbols()
    {
        // When a state guard fails while the flag is set, the flag stays set and the rebuild is
        // retried next frame.
        if (!symbolsDirty
            || SingleMonoBehaviour<GameStateManager>.instance == null
            || GameStateManager.gameState != GameState.destruction
            || GameStateManager.IsPassiveSpace
            || !gameObject.activeSelf) return;

        symbolsDirty = false;

        ResetDynamicPool();
        dynamicSymbols.Clear();

        MapSymbol symbol = MapSymbol.PlayerElement;
        // Shared across all loops: once any player or AI is tagged, infected or carrying a flag or
        // ball, the standalone flag icon at the end is skipped.
        var isGhostly = false;

        //Player Symbols
        for (int i = 0; i < PlayerCharacter.allPlayers.Count; i++)
        {
            PlayerCharacter player = PlayerCharacter.allPlayers[i];

            // In infection mode the colour slot is 1 for infected players and 0 otherwise, rather
            // than the player's UI team.
            byte teamIndex = ScoreManager.isInfection ? (MiniGame.Infection.IsInfected(player) ? (byte)1 : (byte)0) : player.uiTeam;

            Color teamColor = player.isGhostOrDead ? Color.gray : Team.GetTeamColor(teamIndex).primary;

            if (MiniGame.Tag.IsIt(player) || MiniGame.Infection.IsInfected(player))
            {
                // This overrides the grey used for dead players. Every tagged or infected icon is
                // green when the local player is infected and red otherwise.
                teamColor = MiniGame.Infection.IsInfected(PlayerCharacter.localInstance) ? Color.green : Color.red;
                symbol = MapSymbol.TagMarker;
                isGhostly = true;
            }
            else if (player.HasFlag())
            {
                symbol = MapSymbol.FlagMarker;
                isGhostly = true;
            }
            else if (player.HasQuirkballOrKeepAway())
            {
                symbol = MapSymbol.SportsballMarker;
                isGhostly = true;
            }
            else symbol = MapSymbol.PlayerElement;

            // The local player is skipped only after evaluation, so its own carrying still sets
            // isGhostly; it never gets an icon.
            if (player == PlayerCharacter.localInstance) continue;

            var playerElement = AddDynamicMapSymbol(player.transform, symbol, teamColor);
            dynamicSymbols.Add(playerElement);
            playerElement.transform.SetParent(overParent, false);
        }

        // AI Symbols
        symbol = MapSymbol.BaddieElement;
        foreach (AI.AgentController ai in AIManager.allAis)
        {
            if (ai.HasFlag())
            {
                symbol = MapSymbol.FlagMarker;
                isGhostly = true;
            }
            else if (ai.HasQuirkballOrKeepAway())
            {
                symbol = MapSymbol.SportsballMarker;
                isGhostly = true;
            }
            else symbol = MapSymbol.BaddieElement;

            Color teamColor = ai.isDead ? Color.gray : Team.GetTeamColor(ai.team).primary;


            var aiElement = AddDynamicMapSymbol(ai.transform, symbol, teamColor);
            dynamicSymbols.Add(aiElement);
            aiElement.transform.SetParent(overParent, false);
        }
        // rndAi
        symbol = MapSymbol.BaddieElement;
        foreach (AiWander ai in AiWander.allAis)
        {
            if (ai.HasFlag())
            {
                symbol = MapSymbol.FlagMarker;
                isGhostly = true;
            }
            else if (ai.HasQuirkballOrKeepAway())
            {
                symbol = MapSymbol.SportsballMarker;
                isGhostly = true;
            }
            else symbol = MapSymbol.BaddieElement;

            Color teamColor = ai.isDead ? Color.gray : Team.GetTeamColor(ai.team).primary;


            var aiElement = AddDynamicMapSymbol(ai.transform, symbol, teamColor);
            dynamicSymbols.Add(aiElement);
            aiElement.transform.SetParent(overParent, false);
        }

        // Special scoring game modes
        if (isGhostly || FlagHandler.instance == null)
            return;

        var flag = FlagHandler.instance;
        symbol = (FlagHandler.isQuirkballOrKeepAway) ? MapSymbol.SportsballMarker : MapSymbol.FlagMarker;

        var flagElement = AddDynamicMapSymbol(flag.transform.transform, symbol, Color.white);
        dynamicSymbols.Add(flagElement);
        flagElement.transform.SetParent(overParent, false);
    }

    private MinimapElement AddStaticMapSymbol(Transform _symbolTrans,
                                               MapSymbol _mapSymbol,
                                               Color _color)
    {
        // The pool grows by one element whenever it is empty, so the stack is never popped while
        // empty.
        if (inactivePool.Count < 1)
        {
            CreateNewSymbol();
        }

        MinimapElement symbol = inactivePool.Pop();
        symbol.Configure(_symbolTrans, _mapSymbol, _color);
        // The element is tracked on the static stack so ResetStaticPool can return it.
        activeStaticPool.Push(symbol);
        return symbol;
    }

    private MinimapElement AddDynamicMapSymbol(Transform _symbolTrans,
                                               MapSymbol _mapSymbol,
                                               Color _color)
    {
        if (inactivePool.Count < 1)
        {
            CreateNewSymbol();
        }

        MinimapElement symbol = inactivePool.Pop();
        symbol.Configure(_symbolTrans, _mapSymbol, _color);
        // The element is tracked on the dynamic stack so ResetDynamicPool can return it.
        activeDynamicPool.Push(symbol);
        return symbol;
    }

    private void ResetStaticPool()
    {
        while (activeStaticPool.Count > 0)
        {
            // Only the active subelement is hidden; the element object stays active and is reused
            // by the next Configure.
            activeStaticPool.Peek().HideActiveElement();
            inactivePool.Push(activeStaticPool.Pop());
        }
        
        activeStaticPool.Clear();
    }

    private void ResetDynamicPool()
    {
        while(activeDynamicPool.Count > 0)
        {
            activeDynamicPool.Peek().HideActiveElement();
            inactivePool.Push(activeDynamicPool.Pop());
        }

        activeDynamicPool.Clear();
    }

    private void CreateNewSymbol()
    {
        GameObject symbolObject = Instantiate(mapSymbolPrefab, dynamicParent);
        MinimapElement element = symbolObject.GetComponent<MinimapElement>();
        // Every variant starts hidden so that only the one chosen by Configure shows.
        element.HideAllElements();
        inactivePool.Push(element);
    }

    /// <summary>
    /// Destroys every icon, active or pooled, and empties all tracking collections.
    /// </summary>
    private void CleanMapSymbols()
    {
        ResetStaticPool();
        ResetDynamicPool();
        
        while(inactivePool.Count > 0)
        {
            Destroy(inactivePool.Pop().gameObject);
        }
        
        inactivePool.Clear();
        activeStaticPool.Clear();
        activeDynamicPool.Clear();
        dynamicSymbols.Clear();
        staticSymbols.Clear();
    }

    /// <summary>
    /// Pool size created on enable; the pool grows one element at a time beyond this.
    /// </summary>
    private const int startingPoolSize = 25;
    private float timer;
    private void InitializePool()
    {
        CleanMapSymbols();

        for(int i = 0; i < startingPoolSize; i++)
        {
            CreateNewSymbol();
        }
    }

    private void LateUpdate()
    {
        // Rebuilding comes first so new icons are placed this frame, and the map moves before
        // positions update so they use the current centre.
        TouchSymbols();
        UpdateMapTransform();
        UpdateDynamicPositions();
        UpdateStaticRotations();
    }

    private void OnEnable()
    {
        // Set the position and sizeDelta of the posParent to the size of the map
        posParent.anchoredPosition = new Vector2(mapWidth * .5f, mapHeight * .5f);
        posParent.sizeDelta = new Vector2(mapWidth, mapHeight);

        // Removing before adding keeps repeated enables from subscribing twice.
        Team.teamChanged -= UpdateSymbols;
        Team.teamChanged += UpdateSymbols;

        // The pool is cleaned and refilled before static icons are placed, and static icons use
        // the starting half-map centre.
        InitializePool();
        SetStaticPositions();
        UpdateSymbols();
    }

    private void OnDisable()
    {
        Team.teamChanged -= UpdateSymbols;
        // All icons are destroyed; the next enable recreates them.
        CleanMapSymbols();
    }

    /// <summary>
    /// With a 1000-unit map over a 100-unit level this is (10, 10) map units per world unit.
    /// </summary>
    public Vector2 GetLevelScale => new Vector2(mapWidth / levelWidth, mapHeight / levelHeight);

    protected override void Awake()
    {
        base.Awake();
        Initialize();
    }

    public void Initialize()
    {
        // The map is circular and the smallest dimension between x and y decides the diameter
        // where in .5 is representing half
        Rect rect = ((RectTransform)transform).rect;
        // A 800 x 600 rect gives a radius of 300, replacing the serialized value.
        radius = Mathf.Min(rect.width, rect.height) * .5f;

        // Calculate the scaling factors
        LevelScale = new Vector2(mapWidth / levelWidth, mapHeight / levelHeight);
    }
}
