/*
 * Names the project's layer numbers, builds the matching bit masks, and adds GameObject extension
 * methods that test an object's layer. The numbers are compile-time constants and must match the
 * layer list in the project settings, because nothing here reads that list. Each single mask sets
 * the bit at its layer's number, and each combined mask ORs several of those bits together. Each
 * IsLayer method compares the object's one layer number against one or more constants.
 */
using UnityEngine;

public static class Layer
{
    //ALWAYS CONFIGURE IN PROJECT LAYERS
    public const int _default = 0;
    public const int transparentFX = 1;
    
    public const int water = 4;
    public const int ui = 5;
    
    public const int terrain = 8;
    public const int dynamicCube = 9;
    public const int noPathCube = 10;
    
    
    public const int bullet = 11;
    public const int player = 12;
    public const int bot = 13;
    public const int terrainCubeMagnet = 14;
    
    public const int weapon = 15;
    public const int pickup = 16;
    public const int debris = 17;
    public const int flag = 18;
    
    public const int selectionCube = 19;
    public const int playspaceBounds = 20;
    public const int ghost = 21;
    public const int buff = 22;
    public const int portal = 23;
    public const int kinematicCube = 24;
    public const int avatar = 25;
    
    /// <summary>
    /// Unity allows layers 0 to 31, so 27 still fits in the 32-bit int masks below.
    /// </summary>
    public const int building = 27;
    /// <summary>
    /// Each mask is 1 shifted by its layer number, e.g. 1 &lt;&lt; pickup = 65536.
    /// </summary>
    public const int uiMask = 1 << ui;
    
    public const int pickupMask = 1 << pickup;
    public const int weaponMask = 1 << weapon;
    public const int terrainMask = 1 << terrain;
    public const int defaultMask = 1 << _default;
    
    public const int dynamicCubeMask = 1 << dynamicCube;
    public const int noPathCubeMask = 1 << noPathCube;

    public const int botMask = 1 << bot;
    public const int playerMask = 1 << player;
    public const int debrisMask = 1 << debris;
    public const int bulletMask = 1 << bullet;
    public const int flagMask = 1 << flag;
    /// <summary>
    /// A const may use portalMask and kinematicCubeMask even though they are declared further down,
    /// because constant values do not depend on declaration order. Its value is 512 + 1024 + 65536
    /// + 8388608 + 16777216 = 25,232,896.
    /// </summary>
    public const int cubeMask = dynamicCubeMask | noPathCubeMask | pickupMask | portalMask | kinematicCubeMask; //dynamic cube + noPath + pickup + portal + kinematic
    /// <summary>
    /// Layer 1 alone, so the value is 2.
    /// </summary>
    public const int selectionPasteMask = (1 << transparentFX);
    public const int selectionCubeMask = (1 << selectionCube);
    public const int playspaceBoundMask = (1 << playspaceBounds);
    /// <summary>
    /// This is cubeMask plus the terrain bit, 256.
    /// </summary>
    public const int constructionLayersMask = terrainMask | cubeMask; //25,233,152
    /// <summary>
    /// Same bit as buildingMask: 1 &lt;&lt; 27 = 134,217,728.
    /// </summary>
    public const int constructionSelectionMask = (1 << building);
    public const int ghostMask = (1 << ghost);
    public const int buffMask = (1 << buff);
    public const int portalMask = (1 << portal);
    public const int kinematicCubeMask = (1 << kinematicCube);

    public const int buildingMask = (1 << building);

    /// <summary>
    /// Meant for layers 0 to 31. C# keeps only the low five bits of an int shift count, so
    /// GetMask(32) returns 1, and GetMask(31) returns a negative number.
    /// </summary>
    public static int GetMask(int l)
    {
        return (1<<l);
    }

    /// <summary>
    /// Each of these extensions reads go.layer directly, so passing a null GameObject throws
    /// NullReferenceException.
    /// </summary>
    public static bool IsLayerPlayer(this GameObject go)
    {
        return go.layer == Layer.player;
    }

    public static bool IsLayerBullet(this GameObject go)
    {
        return go.layer == Layer.bullet;
    }
    
    public static bool IsLayerBot(this GameObject go)
    {
        return go.layer == Layer.bot;
    }

    public static bool IsLayerPlayerOrAi(this GameObject go)
    {
        // True for either agent layer, 13 or 12.
        return go.layer == Layer.bot || go.layer == Layer.player;
    }
    
    public static bool IsLayerBlock(this GameObject go)
    {
        // Counts only the three cube layers. Pickup and portal objects are left out here but are
        // included by IsLayerVoxel.
        return go.layer == Layer.dynamicCube || 
            go.layer == Layer.noPathCube || 
            go.layer == Layer.kinematicCube;
    }
    
    public static bool IsLayerVoxel(this GameObject go)
    {
        // Tests the same five layers whose bits make up cubeMask: the three cube layers plus
        // pickup and portal.
        return go.layer == Layer.dynamicCube || 
            go.layer == Layer.noPathCube || 
            go.layer == Layer.pickup || 
            go.layer == Layer.kinematicCube || 
            go.layer == Layer.portal;
    }
    
    public static bool IsLayerDynamicCube(this GameObject go)
    {
        return go.layer == Layer.dynamicCube;
    }
    
    public static bool IsLayerGizmo(this GameObject go)
    {
        return go.layer == Layer.dynamicCube;
    }

    public static bool IsLayerNoPathCube(this GameObject go)
    {
        return go.layer == Layer.noPathCube;
    }

    public static bool IsLayerWeapon(this GameObject go)
    {
        return go.layer == Layer.weapon;
    }
    
    public static bool IsLayerPortal(this GameObject go)
    {
        return go.layer == Layer.portal;
    }
    
    public static bool IsLayerPickup(this GameObject go)
    {
        return go.layer == Layer.pickup;
    }
    
    public static bool IsLayerWater(this GameObject go)
    {
        return go.layer == Layer.water;
    }

    public static bool IsLayerTerrain(this GameObject go)
    {
        return go.layer == Layer.terrain;
    }
    
    
    public static bool IsLayerDebris(this GameObject go)
    {
        return go.layer == Layer.debris;
    }
    
    public static bool IsLayerPlaypaceBounds(this GameObject go)
    {
        return go.layer == Layer.playspaceBounds;
    }

    public static bool IsLayerGhost(this GameObject go)
    {
        return go.layer == Layer.ghost;
    }

    public static bool IsLayerBuff(this GameObject go)
    {
        return go.layer == Layer.buff;
    }

    public static bool IsLayerKinematicCube(this GameObject go)
    {
        return go.layer == Layer.kinematicCube;
    }

    public static bool IsLayerBuilding(this GameObject go)
    {
        // Layer 27 is also the single bit in constructionSelectionMask.
        return go.layer == Layer.building;
    }
}
