using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player instance;

    /// <summary>
    /// The tower, oldest block first; currentBlock is its top.
    /// </summary>
    public List<Block> blocks = new List<Block>();

    public Block currentBlock;

    void Awake()
    {
        instance = this;
    }

    public void Initialize()
    {
        foreach (var block in blocks)
        {
            Destroy(block.gameObject);
        }
        blocks.Clear();

        currentBlock = BlockGenerator.instance.CreateBlock(0, 1);
        currentBlock.SetPositionInstant(0);
        currentBlock.SetColor(ObjectColor.Good);
        blocks.Add(currentBlock);
    }

    /// <summary>
    /// Stacks the block on top of the tower: the tower moves back one ring depth and the block
    /// stops spinning and slides to the front at the normal speed, through the pickups.
    /// </summary>
    public void CatchNewBlock(Block block, bool miss)
    {
        if (!miss)
        {
            var blockSound = Instantiate(GameController.instance.blockSoundPrefab);
            Destroy(blockSound, 2f);
        }

        currentBlock.SetColor(ObjectColor.Neutral);
        foreach (var towerBlock in blocks)
        {
            towerBlock.SetPosition(towerBlock.position - BlockGenerator.instance.depth);
        }

        block.rotationSpeed = 0;
        block.SetPosition(0);
        blocks.Add(block);
        currentBlock = block;
    }

    /// <summary>
    /// Takes the top block off the tower and returns it; the rest move forward one ring depth.
    /// </summary>
    public Block BlockBack()
    {
        var block = currentBlock;
        blocks.Remove(block);
        foreach (var towerBlock in blocks)
        {
            towerBlock.SetPosition(towerBlock.position + BlockGenerator.instance.depth);
        }

        currentBlock = blocks[blocks.Count - 1];
        return block;
    }

    public void EndAnimation(float cameraX)
    {
        foreach (var block in blocks)
        {
            if (block.transform.position.x > cameraX)
            {
                block.EndAnimation();
            }
        }
    }
}
