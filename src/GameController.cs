/*
 * Runs one level's play loop. It keeps a queue of upcoming blocks sliding toward the player, and
 * on each tap, or automatically two seconds into the finish block, tests whether the approaching
 * block's arc overlaps the player's top block, then either catches it or ends the run. Blocks come
 * one at a time from LevelExecutor.GetNextBlock, whose triggers call back into GenerateNewBomb and
 * GenerateNewCoin, so pickups are created while the queue is being filled. A loss goes through
 * GameOver, GameLost and then Continue or Restart; running out of blocks goes through GameVictory
 * and then LoadNextLevel.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour {

    /// <summary>
    /// Set in Awake; Pickup and LevelExecutor reach the controller through it.
    /// </summary>
    public static GameController instance;

    public GameObject camera;

    public ElementsColorPreset objectsColorPreset;

    public GameObject looserScreen;

    public GameObject victoryScreen;

    public GameObject touchEffectPrefab;

    public GameObject blockSoundPrefab;

    public Button continueButton;

    public TextMeshProUGUI continueText;

    public RectTransform levelProgressIndicator;

    public TextMeshProUGUI pointsText;

    public Image soundImage;

    public Sprite soundOnSprite;

    public Sprite soundOfSprite;

    public Animator closeOne1;

    public Animator closeOne2;

    public TextMeshProUGUI soundText;

    /// <summary>
    /// Running coin total; Start seeds it from the saved value and every ChangePoints call writes
    /// it back under the "points" key.
    /// </summary>
    private int points = 0;

    private bool soundEnabled = true;


    public Pickup coinPrefab;

    public Pickup bombPrefab;

    public Block currentBlock;

    public List<Block> nextBlocks;

    /// <summary>
    /// Spacing in depth units between queue slots; with the values set in Start, the current block
    /// sits at depth * 8, slot 0 at depth * 23 and slot 1 at depth * 38.
    /// </summary>
    private float nextBlocksDistance;

    private float currentBlockDistance;

    /// <summary>
    /// Live coins and bombs; entries leave the list on contact, at the end of DurablityEnd, and
    /// when Restart or GameVictory clear it.
    /// </summary>
    public List<Pickup> pickups;

    private bool gameEnabled = false;

    /// <summary>
    /// Seconds spent while the current block is the finish block; past 2 it acts as a tap.
    /// </summary>
    private float timeSinceLevelEndBlock = 0f;

    /// <summary>
    /// Recorded by GameOver; decides whether GameLost hands the block to the player and whether
    /// Continue requeues it.
    /// </summary>
    private bool lostByBomb;

    /// <summary>
    /// The current block's rotation speed at the moment of loss, given back to the block resumed in
    /// Continue.
    /// </summary>
    private float lossRotation;

    /// <summary>
    /// How many blocks the queue is filled with at level start, read from the current level asset.
    /// </summary>
    private int nextBlocksAmount
    {
        get
        {
            return LevelExecutor.instance.currentLevel.nextBlocksDisplay;
        }
    }

    void Awake()
    {
        // Awake runs before any Start, so LevelExecutor has already loaded currentLevel when Start
        // below reads it.
        instance = this;
    }

    public Color GetColor(ObjectColor objectColor)
    {
        // Levels cycle through the preset colors: with 5 good colors, level 7 gives (7 - 1) % 5 =
        // 1. badColor and neutralColor need at least as many entries as goodColor.
        var colorID = (LevelExecutor.instance.currentLevelID - 1) % objectsColorPreset.goodColor.Count;

        switch (objectColor)
        {
            case ObjectColor.Good:
                return objectsColorPreset.goodColor[colorID];
            case ObjectColor.Bad:
                return objectsColorPreset.badColor[colorID];
            case ObjectColor.Neutral:
                return objectsColorPreset.neutralColor[colorID];
        }
        // Reached only for an ObjectColor value without a case above.
        return Color.black;
    }

    void Start() {
        Application.targetFrameRate = 60;

        // points starts at 0, so adding the saved total restores it.
        ChangePoints(PlayerPrefs.GetInt("points", 0));
        nextBlocksDistance = 15f;
        currentBlockDistance = 8f;
        pickups = new List<Pickup>();
        nextBlocks = new List<Block>();

        Player.instance.Initialize();

        // The player is initialized first, then the queue is filled; GenerateNewBlock then moves
        // the front block to the current position and deals one more to keep the queue full.
        for (int i = 0; i < nextBlocksAmount; i++)
        {             
            AddNextBlock();
            
        }


        GenerateNewBlock();

        PluginManager.StartPluginManager();

        // Handlers are attached after the plugin is started; a watched video continues the run at
        // no cost.
        PluginManager.VideoWatchedWithSuccessEvent += ContinueVideoWatchedSuccess;
        PluginManager.PluginManagerIsReadyEvent += PluginManager_PluginManagerIsReadyEvent;

    }

    private void PluginManager_PluginManagerIsReadyEvent() {
        PluginManager.IsAnyVideoAdAvaileable("VIDEO");
    }

    public void StartGame()
    {
        gameEnabled = true;
    }

    public void ResetProgress()
    {
        // LevelExecutor.ResetProgress sets the level to 0 and deletes both saved keys, so
        // NextLevel lands on level 1 and the saved points read back as 0.
        LevelExecutor.instance.ResetProgress();
        LevelExecutor.instance.NextLevel();
        points = 0;

        ChangePoints(PlayerPrefs.GetInt("points", 0));
        Restart();
        // Restart leaves play running; switching it off here makes play wait for StartGame.
        gameEnabled = false;
    }

    public void ChangeSound()
    {
        // Pausing AudioListener silences all audio, and the label and icon follow the state.
        if(soundEnabled == true)
        {
            soundEnabled = false;
            soundText.text = "Sound OFF";
            AudioListener.pause = true;
            soundImage.sprite = soundOfSprite;
        }
        else
        {
            soundEnabled = true;
            soundText.text = "Sound ON";
            AudioListener.pause = false;
            soundImage.sprite = soundOnSprite;
        }
    }

    public void AddNextBlock()
    {          
            // The new block is snapped far down the tube at depth * 200 and then every queued
            // block, old and new, eases to its slot. Once the level is exhausted GetNextBlock
            // returns null and the queue is only re-spaced.
            var block = LevelExecutor.instance.GetNextBlock();
            if (block != null)
            {
                block.SetPositionInstant(BlockGenerator.instance.depth * 200);
                nextBlocks.Add(block);
            }
        for (int i = 0; i < nextBlocks.Count; i++)
        {
            nextBlocks[i].SetPositionFast(BlockGenerator.instance.depth * (currentBlockDistance + ((i+1) * nextBlocksDistance)));

        }
    }

    public void GenerateNewBlock()
    {
        if (nextBlocks.Count > 0)
        {
            // Normal case: the front of the queue becomes the current block, and AddNextBlock
            // deals one more to replace it.
            var newBlock = nextBlocks[0];
            newBlock.SetPositionFast(BlockGenerator.instance.depth * currentBlockDistance);
            currentBlock = newBlock;

            nextBlocks.Remove(newBlock);
            AddNextBlock();
        }
        else
        {
            // Queue empty: deal straight from the level; when that returns null no blocks are left
            // and the level is won.
            var block = LevelExecutor.instance.GetNextBlock();
            if (block != null)
            {
                block.SetPositionInstant(BlockGenerator.instance.depth * 200);
                block.SetPositionFast(BlockGenerator.instance.depth * currentBlockDistance);
                currentBlock = block;
            }
            else
            {
                StartCoroutine(GameVictory());
            }

            //Level ended
        }


           // Runs on every branch; on victory currentBlock still holds the block set earlier.
           currentBlock.SetColor(ObjectColor.Good);
    }

    public void GenerateNewBomb(BombDefinition definition)
    {
        var bomb = Instantiate(bombPrefab.gameObject).GetComponent<Pickup>();
        bomb.durablity = definition.durablity;
        bomb.Rotate(definition.position);
        bomb.rotationSpeed = definition.rotationSpeed;
        bomb.rotationSpeedChange = definition.rotationSpeedChange;
        bomb.SetPositionInstant(BlockGenerator.instance.depth * 100);
        // Called from level triggers inside GetNextBlock before the block being dealt is queued,
        // so the bomb follows the last block already in the queue, riding 5 depth units beyond it;
        // with an empty queue it is released at once.
        if (nextBlocks.Count > 0)
        {
            bomb.followBlock = nextBlocks[nextBlocks.Count - 1];
        }
        else
        {
            bomb.EnablePickup();
        }

        pickups.Add(bomb);
    }

    public void GenerateNewCoin(CoinDefinition definition)
    {
        var coin = Instantiate(coinPrefab.gameObject).GetComponent<Pickup>();
        coin.Rotate(definition.position);
        coin.rotationSpeed = definition.rotationSpeed;
        coin.rotationSpeedChange = definition.rotationSpeedChange;
        coin.SetPositionInstant(BlockGenerator.instance.depth * 100);
        // Same placement rule as for bombs; durablity is not set here, so a coin keeps the value
        // its instance already has.
        if (nextBlocks.Count > 0)
        {
            coin.followBlock = nextBlocks[nextBlocks.Count - 1];
        }
        else
        {
            coin.EnablePickup();
        }

        pickups.Add(coin);
    }

    void Update()
    {
        // While the finish block is current, every pickup is told to lose all durability each
        // frame, and the timer runs toward the automatic tap.
        if (gameEnabled && currentBlock.finishBlock)
        {
            foreach (var pickup in pickups)
            {
                pickup.RemoveDurablity(true);
            }
            timeSinceLevelEndBlock += Time.deltaTime;
        }

       
        if (gameEnabled)
        {
            // The timer can fire a tap only during the finish block, since that is the only time
            // it grows.
            if (Input.GetMouseButtonDown(0) || timeSinceLevelEndBlock > 2f )
            {

                if(currentBlock.finishBlock)
                {
                    // Reset so the finish block's automatic tap fires once.
                    timeSinceLevelEndBlock = 0f;
                }


                // A screen position with z = 1 puts the effect one unit in front of the camera.
                var effect = Instantiate(touchEffectPrefab, Camera.main.ScreenToWorldPoint(Input.mousePosition + Vector3.forward * 1), Quaternion.identity);
                Destroy(effect, 2f);

                // The finish block counts as caught whatever the overlap.
                if (BlocksCover(currentBlock,Player.instance.currentBlock) || currentBlock.finishBlock)
                {
                    if (currentBlock.finishBlock)
                    {
                        Combo.instance.ComboEnd(true);
                    }
                    else
                    {
                        Combo.instance.IncreaseCombo();
                    }

                    Player.instance.CatchNewBlock(currentBlock, false);

                    // Share of the level no longer waiting: with 10 blocks in total, 4 still in
                    // the level and 2 queued, the bar scales to 1 - 6 / 10 = 0.4.
                    levelProgressIndicator.localScale = new Vector3(1f - (LevelExecutor.instance.blocksRemaining + nextBlocks.Count) / (float)LevelExecutor.instance.blocksTotal, 1f, 1f);
                    GenerateNewBlock();
                    // Each successful catch costs every released pickup one durability point.
                    for (int i = 0; i < pickups.Count; i++)
                    {
                        if(pickups[i].pickupEnabled == true)
                        pickups[i].RemoveDurablity(false);
                    }

                    // Pickups riding the block the player now holds are released into play.
                    foreach (var pickup in pickups)
                    {
                        if (pickup.followBlock == Player.instance.currentBlock)
                        {
                            pickup.EnablePickup();
                        }

                    }
                }
                else
                {
                    GameOver();
                }
            }
        }

        // Runs every frame, also while play is paused or over.
        Combo.instance.ExecuteCombo(currentBlock);
    }


    /// <summary>
    /// value may be negative, as in ContinueForCoins; the total is saved on every call.
    /// </summary>
    public void ChangePoints(int value,bool playSound = false)
    {
        if (playSound)
        {
            PlayCoinSound();
        }
        points += value;
        pointsText.text = "Coins: " + points;
        PlayerPrefs.SetInt("points", points);
    }

    public void GameOver(bool lostByBomb = false)
    {
        // Ignored when play is already stopped, so a second hit in the same run doesn't start
        // GameLost twice.
        if (!gameEnabled)
            return;
        Combo.instance.ComboEnd(false);

        this.lostByBomb = lostByBomb;
        StartCoroutine(GameLost());
    }

    /// <summary>
    /// Transparent marker built by DisplayBlockMiss; destroyed by Restart and Continue.
    /// </summary>
    Block missBlock;

    public void Restart()
    {
        if (missBlock != null)
        {
            Destroy(missBlock.gameObject);
        }
        foreach (var pickup in pickups)
        {
            pickup.DestroyPickup();
        }

        pickups.Clear();

        // Rewinds the block index before dealing below, so the rebuilt queue starts from the
        // level's first block.
        LevelExecutor.instance.RestartLevel();
        looserScreen.SetActive(false);
        foreach (var block in nextBlocks)
        {
            Destroy(block.gameObject);
        }

        nextBlocks.Clear();
        // Unity destroys objects at the end of the frame, so the old blocks disappear after the
        // new queue is built.
        if (currentBlock != null)
            Destroy(currentBlock.gameObject);

        for (int i = 0; i < nextBlocksAmount; i++)
        {
            AddNextBlock();
        }
        GenerateNewBlock();

        

        Player.instance.Initialize();
        gameEnabled = true;

        levelProgressIndicator.localScale = new Vector3(0f, 1f, 1f);
    }


    public void ContinueForAd()
    {
        // A video is shown only when one is reported available; the reward arrives through
        // ContinueVideoWatchedSuccess.
        if (PluginManager.IsAnyVideoAdAvaileable("VIDEO"))
        {
            PluginManager.ShowVideoForCoin("VIDEO");
        }
    }

    public void ContinueVideoWatchedSuccess(int points)
    {
        // Continues at no coin cost, then asks again whether a video is available.
        Continue(0);
        PluginManager.IsAnyVideoAdAvaileable("VIDEO");
    }

    public void ContinueForCoins()
    {
        // Costs as many coins as the level number, e.g. 4 coins on level 4; GameLost enables the
        // button only when points cover this.
        Continue(-LevelExecutor.instance.currentLevelID);
    }

    public void Continue(int coinsCost)
    {
        if (missBlock != null)
        {
            Destroy(missBlock.gameObject);
        }
        ChangePoints(coinsCost);
        // The block the player hands back becomes the current block again.
        var nextBlock = Player.instance.BlockBack();

        // After a bomb loss the block being approached was never caught, so it is pushed back to
        // the front of the queue and every queued block shifts one slot back, the last one
        // duplicated first to grow the list; an empty queue is simply given the block.
        if (lostByBomb)
        {
            if (nextBlocks.Count > 0)
            {
                nextBlocks.Add(nextBlocks[nextBlocks.Count - 1]);
                // Example: [B1, B2, B3] grows to [B1, B2, B3, B3], the loop copies down to [B1,
                // B1, B2, B3], and the next line gives [C, B1, B2, B3].
                for (int i = nextBlocks.Count - 3; i >= 0; i--)
                {
                    nextBlocks[i + 1] = nextBlocks[i];
                }
            }
            else
            {
                nextBlocks.Add(currentBlock);
            }
            nextBlocks[0] = currentBlock;
            // Every slot is re-spaced after the shift.
            for (int i = 0; i < nextBlocks.Count; i++)
            {
                nextBlocks[i].SetPositionFast(BlockGenerator.instance.depth * (currentBlockDistance + ((i + 1) * nextBlocksDistance)));
            }
        }

        currentBlock = nextBlock;
        currentBlock.SetPositionFast(BlockGenerator.instance.depth * currentBlockDistance);
        // Restores the speed recorded in GameLost.
        currentBlock.rotationSpeed = lossRotation;

        looserScreen.SetActive(false);
        gameEnabled = true;
        if (Player.instance.blocks.Count > 0)
        {
            // The player's top block is colored as the target again.
            Player.instance.blocks[Player.instance.blocks.Count - 1].SetColor(ObjectColor.Good);
        }
    }

    IEnumerator GameLost()
    {
        gameEnabled = false;
        // Saved first, before the block is handed to the player or recolored.
        lossRotation = currentBlock.rotationSpeed;
        // A normal miss passes the block to the player as a failed catch; a bomb loss leaves it in
        // the neutral color.
        if(lostByBomb == false)
        Player.instance.CatchNewBlock(currentBlock, true);
        else
        {
            if(currentBlock != null)
                currentBlock.SetColor(ObjectColor.Neutral);
        }

        // The button is usable only when points reach the level's coin cost, which is also its
        // label.
        continueButton.interactable = LevelExecutor.instance.currentLevelID <= points;
        continueText.text = LevelExecutor.instance.currentLevelID + "";
        // One second for the loss to play out before the screen appears.
        yield return new WaitForSeconds(1f);

        looserScreen.SetActive(true);
    }

    IEnumerator GameVictory()
    {
        // Only started when both the queue and the level are out of blocks; input stops at once,
        // and the screen follows one second later.
        gameEnabled = false;



        yield return new WaitForSeconds(1f);
        victoryScreen.SetActive(true);
        victoryScreen.GetComponent<TextMeshProUGUI>().text = "Level " + LevelExecutor.instance.currentLevelID + " passed";

        Vector3 velocity = Vector3.zero;

        float animationTime = 0f;

        // Pickups are cleared before the camera pan.
        foreach (var pickup in pickups)
        {
            pickup.DestroyPickup();
        }

        pickups.Clear();

        // The camera target is 50 units left of the player's first block.
        var target = Player.instance.blocks[0].transform.position + Vector3.left * 50;
        while (true)
        {
            yield return new WaitForEndOfFrame();
            Player.instance.EndAnimation(camera.transform.position.x);
            // Smoothing time grows with the tower, clamped to 1 to 5 seconds: 60 blocks give 3
            // seconds, and the loop ends one second after that, at 4.
            camera.transform.position = Vector3.SmoothDamp(camera.transform.position, target, ref velocity, Mathf.Clamp(Player.instance.blocks.Count / 20f,1f,5f));
            animationTime += Time.deltaTime;
            if (animationTime > (Mathf.Clamp(Player.instance.blocks.Count / 20f, 1f, 5f) + 1f)) // + add time
                break;
        }
        LoadNextLevel();
    }

    public void LoadNextLevel()
    {
        // The camera returns to its start position before the next level is dealt.
        camera.transform.position = new Vector3(-16f, 0f, 0f);
        // NextLevel raises the level number, saves it and resets the block index; the queue is
        // already empty here, since victory only follows an empty queue.
        LevelExecutor.instance.NextLevel();

        victoryScreen.SetActive(false);

        for (int i = 0; i < nextBlocksAmount; i++)
        {
            AddNextBlock();
        }
        GenerateNewBlock();

        Player.instance.Initialize();
        gameEnabled = true;

        levelProgressIndicator.localScale = new Vector3(0f, 1f, 1f);
    }




    /// <summary>
    /// blockA is the approaching block and blockB the player's top block, with edges in turns from
    /// their Mod1 values. A block with a bad section counts as caught only when its arc overlaps
    /// blockB and its bad arc does not; a hit on the bad section shows neither a miss nor a close
    /// one.
    /// </summary>
    public bool BlocksCover(Block blockA, Block blockB)
    {
        float blockAStart = blockA.currentStartMod1;
        float blockAEnd = blockA.currentEndMod1;

        float blockBStart = blockB.currentStartMod1;
        float blockBEnd = blockB.currentEndMod1;

        if (blockA.badEnabled)
        {
            var blockToCollisionBlock = DoesLinesOverlap(blockAStart, blockAEnd, blockBStart, blockBEnd);

            var blockerCollisionBlockA = DoesLinesOverlap(blockA.currentBadStartMod1, blockA.currentBadEndMod1, blockB.currentStartMod1, blockB.currentEndMod1);

            if(!blockToCollisionBlock)
            {
                DisplayBlockMiss(blockA,blockB);
            }
            else if(!blockerCollisionBlockA)
            {
                CloseOne(blockA, blockB);
            }

            return blockToCollisionBlock && !blockerCollisionBlockA;
        }
        else
        {
            var blockToCollision = DoesLinesOverlap(blockAStart, blockAEnd, blockBStart, blockBEnd);
            if (!blockToCollision)
            {
                DisplayBlockMiss(blockA, blockB);
            }
            else
            {
                CloseOne(blockA, blockB);
            }

            return blockToCollision;
        }
    }

    /// <summary>
    /// A hit that overlaps the target by less than 0.02 turns on one side shows that side's close
    /// one and pays 5 coins.
    /// </summary>
    public void CloseOne(Block blockA, Block blockB)
    {
        float closeStartSize = EdgeGap(blockA.currentStartMod1, blockB.currentEndMod1);
        float closeEndSize = EdgeGap(blockA.currentEndMod1, blockB.currentStartMod1);

        // The start side is checked first, so a hit tight on both sides shows only closeOne1.
        if (closeStartSize < 0.02f)
        {
            closeOne1.SetTrigger("Show");
            StartCoroutine(CloseOneCoroutine());
        }
        else if (closeEndSize < 0.02f)
        {
            closeOne2.SetTrigger("Show");
            StartCoroutine(CloseOneCoroutine());
        }
    }

    IEnumerator CloseOneCoroutine()
    {
        // Pays one coin every 0.2 seconds, five in all; each pays with its own sound plus one
        // queued through PlayCoinSound.
        for (int i = 0; i < 5; i++)
        {
            yield return new WaitForSeconds(0.2f);
            var coinSound = Instantiate(coinSoundPrefab);
            Destroy(coinSound, 2f);
            ChangePoints(1, true);
        }
    }


    public void PlayCoinSound()
    {
        // Sounds are queued instead of stacked: only the call that raises the count from 0 to 1
        // starts the player coroutine, and later calls lengthen its run. Example: three coins at
        // once play at 0, 0.075 and 0.15 seconds.
        coinsSoundToPlay++;
        if(coinsSoundToPlay == 1)
        {
            StartCoroutine(CoinsSoundPlayer());
        }
    }

    public GameObject coinSoundPrefab;
    int coinsSoundToPlay = 0;
    IEnumerator CoinsSoundPlayer()
    {
        while (coinsSoundToPlay > 0)
        {
            var coinSound = Instantiate(coinSoundPrefab);
            Destroy(coinSound, 2f);
            yield return new WaitForSeconds(0.075f);

            // The count drops only after each wait, so it stays above 0 while a sound is pending
            // and no second coroutine starts.
            coinsSoundToPlay--;

        }
    }


    /// <summary>
    /// The gap between two edges in turns, measured the short way round, so a gap across 0 is not
    /// taken as nearly a whole turn.
    /// </summary>
    private float EdgeGap(float edgeA, float edgeB)
    {
        float gap = Mathf.Abs(edgeA - edgeB);
        // Example: edges at 0.98 and 0.01 differ by 0.97, so the gap is 0.03.
        return Mathf.Min(gap, 1f - gap);
    }

    public void DisplayBlockMiss(Block blockA, Block blockB)
    {
        float missRightSize = EdgeGap(blockA.currentStartMod1, blockB.currentEndMod1);
        float missLeftSize = EdgeGap(blockA.currentEndMod1, blockB.currentStartMod1);

        // The smaller gap is drawn: if the right gap is larger, a block the size of the left gap
        // is placed starting at A's end, otherwise one the size of the right gap starting at B's
        // end.
        if (missRightSize > missLeftSize)
        {
            missBlock = BlockGenerator.instance.CreateBlock(0,missLeftSize,0,0, false);
            missBlock.Rotate(blockA.currentEndMod1);
        }
        else
        {
            missBlock = BlockGenerator.instance.CreateBlock(0, missRightSize, 0, 0, false);
            missBlock.Rotate(blockB.currentEndMod1);
        }
        // Transparent material and a disabled collider keep the marker visual only.
        missBlock.GetComponent<MeshRenderer>().material = BlockGenerator.instance.transparentMaterial;
        missBlock.GetComponent<MeshCollider>().enabled = false;
        missBlock.MissingAnimation();

    }


    /// <summary>
    /// Arcs are measured in turns; an arc whose end is not above its start wraps past 0, so 0.9 to
    /// 0.1 covers 0.9 to 1 and 0 to 0.1. The result is true when an endpoint of one arc lies inside
    /// the other.
    /// </summary>
    public bool DoesLinesOverlap(float lineAStart, float lineAEnd, float lineBStart, float lineBEnd,bool debug = false)
    {

        if (debug)
            Debug.Log("Block A: " + lineAStart + " " + lineAEnd + " Block B: " + lineBStart + " " + lineBEnd);

        // Plain arc B: an endpoint of A must lie strictly between B's edges, so an endpoint
        // exactly on an edge doesn't count.
        if (lineBEnd > lineBStart)
        {
            if ((lineAStart > lineBStart && lineAStart < lineBEnd) || (lineAEnd > lineBStart && lineAEnd < lineBEnd))
            {
                if (debug)
                    Debug.Log("true 1");
                return true;
            }
        }
        else
        {
            // Wrapped arc B: a point is inside when above its start or below its end; A starting
            // at 0.95 is inside 0.9 to 0.1.
            if (lineAStart > lineBStart || lineAStart < lineBEnd || lineAEnd > lineBStart || lineAEnd < lineBEnd)
            {
                if (debug)
                    Debug.Log("true 2");
                return true;
            }
        }


        // The same tests with the arcs swapped catch A fully containing B, where neither of A's
        // endpoints lies inside B.
        if (lineAEnd > lineAStart)
        {
            if ((lineBStart > lineAStart && lineBStart < lineAEnd) || (lineBEnd > lineAStart && lineBEnd < lineAEnd))
            {
                if (debug)
                    Debug.Log("true 3");
                return true;
            }
        }
        else
        {
            if (lineBStart > lineAStart || lineBStart < lineAEnd || lineBEnd > lineAStart || lineBEnd < lineAEnd)
            {
                if (debug)
                    Debug.Log("true 4");
                return true;
            }
        }

        if (debug)
            Debug.Log("false");
        return false;
    }

}
