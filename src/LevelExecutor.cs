/*
 * Holds the level data types and deals a level's blocks one at a time. A level is a
 * LevelDefinition asset loaded from Resources at "Levels/level" plus its number, with level 200
 * used when that asset is missing. GetNextBlock turns each BlockDefinition into a rotating block,
 * builds a full-turn finish block in place of the last one, and fires triggers whose coins and
 * bombs are spawned through GameController. The level number is saved under the "level"
 * PlayerPrefs key.
 */
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class LevelDefinition : ScriptableObject
{

    /// <summary>
    /// Number of blocks GameController queues ahead of the current one.
    /// </summary>
    public int nextBlocksDisplay;
    public List<BlockDefinition> blocks;
    public List<TriggerDefinition> triggers;
}

[System.Serializable]
public class BlockDefinition
{
    public float length;
    public float position;
    public float rotationSpeed;
    public float badStart;
    public float badEnd;
}

[System.Serializable]
public class CoinDefinition
{
    public float position;
    public float rotationSpeed;
    public float rotationSpeedChange;
}

[System.Serializable]
public class BombDefinition
{
    public float position;
    public float rotationSpeed;
    public float rotationSpeedChange;
    public int durablity;
}

[System.Serializable]
public class TriggerDefinition
{
    /// <summary>
    /// Counted from 1 by blocks dealt; the default -1 never matches, since the block index is never
    /// negative.
    /// </summary>
    public int blockNumber = -1;
    public List<CoinDefinition> coins;
    public List<BombDefinition> bombs;

    private bool afterAllCoinsGathered;
}

public class LevelExecutor : MonoBehaviour {

    public static LevelExecutor instance;

    public TextMeshProUGUI levelText;

    public TextMeshProUGUI currentLevelText;

    public TextMeshProUGUI nextLevelText;

    private int currentBlockID = 0;

    public LevelDefinition currentLevel;

    public int blocksRemaining
    {
        get
        {
            // Definitions not yet dealt, the finish block's slot included.
            return (currentLevel.blocks.Count - currentBlockID);
        }
    }

    public int blocksTotal
    {
        get
        {
            return (currentLevel.blocks.Count);
        }
    }

    /// <summary>
    /// NonSerialized keeps the inspector from storing it; Awake replaces it with the saved level,
    /// or 1 if none is saved.
    /// </summary>
    [System.NonSerialized]
    public int currentLevelID = 1;

    public LevelDefinition LoadLevel(int levelID)
    {
        BackgroundAnimator.instance.SetLevel(levelID);
        levelText.text = "Level " + (levelID);
        currentLevelText.text = string.Empty + (levelID);
        nextLevelText.text = string.Empty + (levelID + 1);
        LevelDefinition level =  Resources.Load<LevelDefinition>("Levels/level" + (levelID));

        if (level == null)
        {
            Debug.Log("Missing Level: " + currentLevelID);
            level = Resources.Load<LevelDefinition>("Levels/level" + 200);

        }

        return level;
    }


    /// <summary>
    /// Loads the level in Awake so GameController's Start finds currentLevel set.
    /// </summary>
    void Awake()
    {
        instance = this;
        currentLevelID = PlayerPrefs.GetInt("level",currentLevelID);
        currentLevel = LoadLevel(currentLevelID);

    }

    public Block GetNextBlock()
    {
        Block returnValue = null;

        // Example with 5 definitions: calls 1 to 4 build blocks from definitions 0 to 3, call 5
        // builds the finish block in place of definition 4, and later calls return null.
        if (  currentLevel.blocks.Count-1 > currentBlockID)
        {
            var blockDefinition = currentLevel.blocks[currentBlockID++];
            returnValue = BlockGenerator.instance.CreateBlock(0, blockDefinition.length, blockDefinition.badStart, blockDefinition.badEnd, false);
            returnValue.Rotate(blockDefinition.position);
            returnValue.rotationSpeed = blockDefinition.rotationSpeed;
        }
        else if (currentLevel.blocks.Count-1 == currentBlockID)
        {
            currentBlockID++;
           returnValue = BlockGenerator.instance.CreateBlock(0f, 1f, 0f, 0f, true);
            returnValue.color2 = Color.black;
            returnValue.color = Color.white;
            returnValue.finishBlock = true;
            returnValue.GetComponent<MeshCollider>().enabled = false;
        }

        // Checked after the index advances, so blockNumber n fires with the nth block dealt; past
        // the end the index stays put, and a trigger matching it fires on each later call.
        foreach (var trigger in currentLevel.triggers)
        {
            if(trigger.blockNumber == currentBlockID)
            {
                ExecuteTrigger(trigger);
            }
        }

        return returnValue;
    }

    public void ExecuteTrigger(TriggerDefinition trigger)
    {

        foreach (var bomb in trigger.bombs)
        {
            GameController.instance.GenerateNewBomb(bomb);
        }

        foreach (var coin in trigger.coins)
        {
            GameController.instance.GenerateNewCoin(coin);
        }
    }


    public void NextLevel()
    {
        currentLevelID++;
        PlayerPrefs.SetInt("level", currentLevelID);
        currentBlockID = 0;
        currentLevel = LoadLevel(currentLevelID);
    }

    public void ResetProgress()
    {
        PlayerPrefs.DeleteKey("level");
        PlayerPrefs.DeleteKey("points");
        // Set to 0 so the NextLevel call that GameController makes next lands on 1.
        currentLevelID = 0;
    }

    public void RestartLevel()
    {
        // Only rewinds the block index; GameController destroys the dealt blocks itself.
        currentBlockID = 0;
    }

}
