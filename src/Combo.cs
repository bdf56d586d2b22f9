/*
 * Tracks a combo counter and its UI. Each IncreaseCombo raises the count and restarts a timer.
 * ExecuteCombo, called repeatedly, advances that timer and shrinks a progress bar, and the combo
 * ends in success when the timer runs out. At a count of 3 the panel and effect appear. ComboEnd
 * starts the Hide coroutine, which grants one to five points by combo size and shows the matching
 * coins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Combo : MonoBehaviour
{
	public static Combo instance;

	public Image comboImage;
	public Sprite[] comboImageFrames;
	public GameObject comboPanel;
    public GameObject comboTexts;

	public GameObject coinsReward;
	public List<GameObject> coins;
	public TextMeshProUGUI comboValueText;

	public RectTransform comboProgress;
	private float comboCurrentTime;
	/// <summary>
	/// Seconds the combo may sit idle. ExecuteCombo recomputes it from the block's rotation speed.
	/// </summary>
	private float comboTime = 1;
	public int comboValue;
	private float lastAnimChange;
	public float animDelay;
	private int imageID;

	private bool comboShowed = false;

	private bool animShow = false;

	//animation values
	public Color animColor;

	public void Awake()
	{
		instance = this;
	}

	// Start is called before the first frame update
	public void Start()
	{
		ShowAnim();
	}

	// Update is called once per frame
	void Update()
	{
		if(animShow)
		{
			// Target alpha falls as the timer runs: full at 0, zero once the timer reaches
			// comboTime.
			SetAnimColor(1.0f - Mathf.Clamp(comboCurrentTime / comboTime, 0, 1));
			lastAnimChange += Time.deltaTime;
			// Moves to the next sprite every animDelay seconds, carrying over the excess time so
			// the rate stays steady, and mirrors the image at random on each axis.
			if(lastAnimChange > animDelay)
			{
				lastAnimChange -= animDelay;
				imageID = (imageID + 1) % comboImageFrames.Length;
				comboImage.sprite = comboImageFrames[imageID];
				Vector3 scale = new Vector3(1, 1, 1);
				if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
				{
					scale.x = -1;
				}
				if (UnityEngine.Random.Range(0f, 1f) < 0.5f)
				{
					scale.y = -1;
				}
				comboImage.transform.localScale = scale;
			}
			comboImage.color = Color.Lerp(comboImage.color, animColor, Time.deltaTime * 5);
		}
	}

	public void ShowAnim()
	{
		animShow = true;
		comboImage.gameObject.SetActive(true);
	}

	public void IncreaseAnimColor(float amount)
	{
		animColor = new Color(1, 1, 1, animColor.a + amount);
	}

	public void SetAnimColor(float value)
	{
		animColor = new Color(1, 1, 1, value);
	}

	public void HideAnim()
	{
		animShow = false;
		comboImage.gameObject.SetActive(false);
	}

	public void IncreaseCombo()
	{
		comboValue++;
		comboCurrentTime = 0;
		comboTime = 1;
		// Only the third hit shows the panel, and its triggers fire only if it is not already
		// shown.
		if(comboValue == 3)
		{
			ShowAnim();
			comboValueText.text = "x3";
			comboValueText.faceColor = Color.white;
			if (!comboShowed)
			{
				comboPanel.GetComponent<Animator>().SetTrigger("Show");
				comboTexts.GetComponent<Animator>().SetTrigger("Show");
			}
			comboShowed = true;
		}
		else if(comboValue > 3)
		{
			IncreaseAnimColor(0.1f);
			comboValueText.text = "x"+comboValue;
			comboValueText.gameObject.GetComponent<Animator>().SetTrigger("IncreaseCombo");
		}

	}

	/// <summary>
	/// Does nothing unless the panel is showing, so a combo under 3 ends silently and keeps its
	/// comboValue.
	/// </summary>
	public void ComboEnd(bool success)
	{
		if(comboShowed)
		{
			// Hide computes the reward before its first yield, which runs inside StartCoroutine,
			// so it still sees comboValue before the reset below.
			StartCoroutine(Hide(success));
			if(success)
			{
				comboValueText.faceColor = Color.green;
			}
			else
			{
				comboValueText.faceColor = Color.red;
			}
			comboShowed = false;
			comboValue = 0;
		}
	}

	public IEnumerator Hide(bool success)
	{
		
		comboPanel.GetComponent<Animator>().SetTrigger("Hide");
		int reward = 0;
		if(success)
		{
			comboTexts.GetComponent<Animator>().SetTrigger("HideSuccess");

			// Reward tiers: 3–4 gives 1, 5–6 gives 2, 7–9 gives 3, 10–14 gives 4, and 15 or more
			// gives 5.
			if(comboValue < 5 )
			{
				reward = 1;
			}
			else if(comboValue < 7)
			{
				reward = 2;
			}
			else if (comboValue < 10)
			{
				reward = 3;
			}
			else if (comboValue < 15)
			{
				reward = 4;
			}
			else
			{
				reward = 5;
			}
		}

		animColor.a = 0;
		yield return new WaitForSeconds(0.5f);
		if(!success)
		{
			comboTexts.GetComponent<Animator>().SetTrigger("Hide");
		}
		else
		{
			foreach(var c in coins)
			{
				c.SetActive(false);
			}
			// Each reward unit adds one point and shows one coin, so coins needs at least five
			// entries for the top tier.
			for(int i = 0; i < reward; i++)
			{
				GameController.instance.ChangePoints(1, true);
				coins[i].SetActive(true);
			}

			coinsReward.GetComponent<Animator>().SetTrigger("Close One");

		}
		HideAnim();
	}

	public void ExecuteCombo(Block currentBlock)
	{
		// Faster blocks shorten the window: speed 2 gives 0.5 s, clamped to 0.3–2 s. A null block
		// or zero speed keeps the current window.
		if(currentBlock != null && currentBlock.rotationSpeed != 0)
		{
			comboTime = Mathf.Clamp(1 / Mathf.Abs(currentBlock.rotationSpeed),0.3f,2f);
		}
		comboCurrentTime += Time.deltaTime;
		comboProgress.localScale = new Vector3(1.0f - Mathf.Clamp(comboCurrentTime/ comboTime, 0, 1), 1, 1);
		if (comboCurrentTime >= comboTime)
		{
			ComboEnd(true);
		}

	}
}
