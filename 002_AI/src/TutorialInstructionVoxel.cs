/*
 * Puts instruction text on the tutorial wall blocks, picking one line from a fixed table by
 * tutorial type, platform and the block's position among all tagged instruction blocks. Each mode
 * change rebuilds a 3 by 2 grid of string arrays, with rows matching the enum order play, build,
 * armory and columns PC then VR. The block's index in the tagged set, shifted by
 * buildTutorialOffset for build blocks, selects the line. An in-range index with empty text hides
 * the block while playing and shows it while building, with a marker caption instead of text.
 */
using TMPro;
using UnityEngine;
using EvviNex;

/// <summary>
/// This class controls the text found along the wall of the tutorial level.
/// </summary>
public class TutorialInstructionVoxel : VoxelData {
    /// <summary>
    /// Chosen per block; its integer value is used directly as the row into the tip grid in
    /// ModeChanged, so it must stay in step with the enum order.
    /// </summary>
    public TutorialType type;
    /// <summary>
    /// The declaration order matters: play is row 0, build row 1, armory row 2 of the grid, so
    /// reordering these members would pair blocks with the wrong arrays.
    /// </summary>
    public  enum TutorialType {play, build, armory};

    /// <summary>
    /// Static and shared by every build block; it defaults to 0. For example, with an offset of 2,
    /// the build block found at position 3 shows entry 5 of the build array.
    /// </summary>
    public static int buildTutorialOffset; //amount we need to shift the display element index by for the build tutorial

    /// <summary>
    /// Entries are indexed by block position, so each slot lines up with the same slot in the VR
    /// array; the empty entry makes that block hide itself during play on PC.
    /// </summary>
    private static readonly string[] tutorialInstructionsPC = {
      "Hit the space bar to jump. Double jump and see if you can get up here.",
      "Press E to use your hammer. Smash this pile of boxes with your hammer.",
      "Try sprinting down this hall by pressing the Shift key while walking forward.",
      "Try going up these stairs by simply walking into them.",
      "Run over one of these weapons to pick it up. Press X to drop it.",
      "Point a weapon at one of the yellow crystals. Press the Left Mouse Button to shoot it.",
      "Move close to a ball until it highlights yellow. Press the Left Mouse Button to pick it up. Press Left Mouse Button and release to throw it.",
      "Run over one of these jet packs to pick it up. Press the Right Mouse Button to fly into the air. Press X to drop it.",
      "",
      "To exit the tutorial, press the ESC key and select Exit on the menu."
    };

    /// <summary>
    /// Parallel to the PC array; here the third entry is empty instead, so a different block hides
    /// on VR than on PC.
    /// </summary>
    private static readonly string[] tutorialInstructionsVR = {
      "Pull the trigger to jump. Double jump and see if you can get up here.",
      "Simply swing your weapon hand to use your hammer. Try smashing this pile of boxes with your hammer.",
      "",
      "Try going up these stairs by simply walking into them.",
      "Run over one of these weapons to pick it up. Press the grip buttons to drop it.",
      "Point a weapon at one of the yellow crystals. Pull the trigger on your weapon hand to shoot it.",
      "Move close to a ball until it highlights yellow. Pull the trigger on your weapon hand to pick it up. Make a throwing motion and release the trigger to throw.",
      "Run over a jet pack to pick it up. Pull the trigger on your movement controller and point the controller in the direction you want to fly. Pull the grip button to drop the pack.",
      "Your movement controller displays tips on how to move. There are three different movement types. To change movement, walk into this kiosk, then select from the menu.",
      "To exit the tutorial, press the top menu button (above the Touch Pad) and select Exit on the menu."
    };

    /// <summary>
    /// Ten entries, read with the block index plus buildTutorialOffset.
    /// </summary>
    private static readonly string[] tutorialInstructionsBuildPC = {
      "W,A,S,D keys will move you around. Q key will bring you closer to the ground. E Key will lift you into the air. Holding SHIFT will make you move faster.",
      "Press the CTRL button to bring up the building tools menu. Simply click on the block you want to build with. Try placing a few blocks on the ground.",
      "There are many different building blocks you can use in Q.U.I.R.K. You can cycle through the blocks by using the left and right arrows beside the build menu.",
      "Try placing three different types of block on the ground.",
      "You can lay down a whole line of blocks by simply holding down your mouse button and drawing a line with your mouse.Give it a try now.",
      "You can copy and paste groups of blocks. Select the copy tool. Click and hold the left mouse button, and pull the mouse toward you to draw out a selection box.",
      "Anything inside the box will be copied.Hold SHIFT and spin the mouse wheel to move it up and down.Try copying and pasting these purple blocks.",
      "To erase blocks, press and hold the X key. Anything you left click while holding X will be erased.Try erasing these purple blocks.",
      "You can save, preview, or exit your level by accessing the ESC menu.",
      "As you level up, you will unlock more blocks to build with. Time to get playing and building."
    };
    /// <summary>
    /// Same length and slot meaning as the PC build array; only the control wording differs.
    /// </summary>
    private static readonly string[] tutorialInstructionsBuildVR = {
      "Press the D pad in the direction you want to travel. Point the controller toward the ground or into the air before pressing the D pad to move up and down.",
      "The building tools appear on your build controller. Press the D pad to select a block, then pull the trigger to place it. Try placing a few blocks on the ground.",
      "There are many different building blocks you can use in Q.U.I.R.K. You can cycle through the blocks by swipping left or right on the D pad.",
      "Try placing three different types of block on the ground.",
      "You can lay down a whole line of blocks by simply holding down the trigger and drawing a line with your build controller. Give it a try now.",
      "You can copy and paste groups of blocks. Select the copy tool. Pull the trigger then move the build controller toward you to draw out a selection box.",
      "Anything inside your selection box will be copied. Try copying and pasting this wall of purple blocks.",
      "To enter erase mode, press the grip button on your build controller. Hover over a block and pull the trigger to erase it. Try erasing these purple blocks.",
      "You can save, preview, or exit your level by pressing the menu button above the D pad.",
      "As you level up, you will unlock more blocks to build with. Time to get playing and building."
    };
    /// <summary>
    /// Nine entries, one fewer than the play and build arrays, so an armory block at position 9 or
    /// above gets no text change.
    /// </summary>
    private static readonly string[] tutorialInstructionsArmoryPC = {
      "To pick up a weapon, simply walk over it.",
      "To drop a weapon, press X.",
      "The rocket launcher shoots projectiles in a straight line. Upon impact, the projectile does damage to everything within a short radius.",
      "The roman candle shoots a projectile that will chase its target for a short time. Upon impact, it does damage to everything within a short radius.",
      "The potato launcher shoots in a straight line. Potatoes are powerful, and do damage upon impact. They do not explode unless microwaved.",
      "The Toast-A-Lyzer causes its target to be paralyzed for several seconds. To kill a paralyzed adversary, hit them with your hammer or a thrown block.",
      "Turrets are stationary weapons. They can fire unlimited ammo, but will overheat and need to cool down if they are fired too often. Press X to exit a turret.",
      "The bait gun fires a chunk of delicious stinky cheese. Baddies find stinky cheese to be irresistible, and will be drawn to it.",
      "The plunger gun can help you reach high places. It can also pull loose objects, like buffs and stray balls, toward you for retrieval. Press X to drop a line.",
    };
    /// <summary>
    /// Slot for slot the same as the PC armory array except for the controls named.
    /// </summary>
    private static readonly string[] tutorialInstructionsArmoryVR = {
      "To pick up a weapon, simply walk over it.",
      "To drop a weapon, press the grip button on your weapon hand.",
      "The rocket launcher shoots projectiles in a straight line. Upon impact, the projectile does damage to everything within a short radius.",
      "The roman candle shoots a projectile that will chase its target for a short time. Upon impact, it does damage to everything within a short radius.",
      "The potato launcher shoots in a straight line. Potatoes are powerful, and do damage upon impact. They do not explode unless microwaved.",
      "The Toast-A-Lyzer causes its target to be paralyzed for several seconds. To kill a paralyzed adversary, hit them with your hammer or a thrown block.",
      "Turrets are stationary weapons. They can fire unlimited ammo, but will overheat and need to cool down if they are fired too often. Press the grip button to exit a turret.",
      "The bait gun fires a chunk of delicious stinky cheese. Baddies find stinky cheese to be irresistible, and will be drawn to it.",
      "The plunger gun can help you reach high places. It can also pull loose objects, like buffs and stray balls, toward you for retrieval. Press the grip button to drop a line.",
    };

    /// <summary>
    /// returns all blocks that display a text instruction.
    /// </summary>
    public static GameObject[] GetTutorialInstructionBlocks() {
      // Every instruction block, whatever its type, shares this tag, so the positions used for
      // indexing count blocks of all three types together.
      return GameObject.FindGameObjectsWithTag("TutorialInstructions");
    }

    /// <summary>
    /// Decides from a single tagged object whether the level holds build instructions.
    /// </summary>
    public static bool DoesLevelHaveBuildTutorialInstructions() {
      // Only the one object returned here is checked, so a level mixing types answers by that
      // object's type alone.
      GameObject tutorialInstructions = GameObject.FindGameObjectWithTag("TutorialInstructions");
      // No tagged object at all means the answer is false.
      if (!tutorialInstructions) return false;
      return tutorialInstructions.GetComponent<TutorialInstructionVoxel>().type ==
             TutorialType.build;
    }

    
    /// <summary>
    /// Runs on every game state change, so text and visibility are reapplied each time the mode
    /// switches between building and playing.
    /// </summary>
    public override void ModeChanged(GameState priorState) {
      base.ModeChanged(priorState);
      // Worked case: an armory block on VR reads row 2, column 1, which is
      // tutorialInstructionsArmoryVR.
      string[,][] allTutorialTips = {
          {tutorialInstructionsPC, tutorialInstructionsVR},
          {tutorialInstructionsBuildPC, tutorialInstructionsBuildVR},
          {tutorialInstructionsArmoryPC, tutorialInstructionsArmoryVR}
        };
        
        // Position of this block among the tagged blocks as returned by the find call; it decides
        // which entry this block shows.
        int index = GetTutorialInstructionBlocks().GetIndexOfObject(this.gameObject);
        if(type == TutorialType.build)
          index += buildTutorialOffset;

        // The VR column is read on a VR platform, otherwise the PC column.
        string[] tutorialInstructions = allTutorialTips[(int) type, u.Platform.currentIsVR ? 1 : 0];

        // Guards against positions past the end of the chosen array, such as the tenth armory
        // block; out of range leaves the block untouched.
        if (index >= 0 && index < tutorialInstructions.Length) {
            // The non-empty branch sets text but never restores visibility, so a block hidden
            // earlier stays in its last state until an empty-entry pass runs again.
            string text = tutorialInstructions[index];
            //turn voxel off if no text
            if (text.IsNullOrEmpty()) {
                //visible while building, hidden while playing
                bool isActive = GameStateManager.isStateConstruction;
                // Children, renderer and collider are all switched together, so during play the
                // empty slot is neither seen nor blocks movement.
                foreach (Transform child in transform)
                    child.gameObject.SetActive(isActive);
                GetComponent<Renderer>().enabled = isActive;
                GetComponent<Collider>().enabled = isActive;

                // Both faces get the same marker caption so a builder sees which block has no
                // instruction from either side.
                transform.Find("TextSideA").GetComponent<TextMeshPro>().text = "To be removed";
                transform.Find("TextSideB").GetComponent<TextMeshPro>().text = "To be removed";
            }
            else {
                // Writing to both TextSideA and TextSideB makes the instruction readable from
                // either face of the wall block.
                transform.Find("TextSideA").GetComponent<TextMeshPro>().text = text;
                transform.Find("TextSideB").GetComponent<TextMeshPro>().text = text;
              
            }
        }
    }
  }
