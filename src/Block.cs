/*
 * Drives one ring segment at run time. Each frame it spins the object about the x axis and moves
 * four angle values, measured in whole turns where 1.0 is 360 degrees, so they stay in step with
 * the mesh. The generator sets the bad range angles after it creates the block, and they then move
 * with the main range. Update has three exclusive modes: the miss mode pulses alpha, the end mode
 * flies the block away, and otherwise it spins, eases the x position toward a target and blends
 * both material colors and the cone colors toward their targets.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Block : MonoBehaviour
{
	public float start;
	public float end;
	public float currentStart;
	public float currentEnd;
	/// <summary>
	/// C# % keeps the sign of the dividend, so -0.25 gives -0.25, not 0.75. Update lifts negative
	/// angles by one turn, and values above 1 are only reduced through these getters.
	/// </summary>
	public float currentStartMod1 { get { return currentStart % 1; } }
	public float currentEndMod1 { get { return currentEnd % 1; } }

	/// <summary>
	/// Bad range in turns. BlockGenerator assigns these fields directly, and Initialize leaves them
	/// untouched.
	/// </summary>
	public float currentBadStart;
	public float currentBadEnd;
	public float currentBadStartMod1 { get { return currentBadStart % 1; } }
	public float currentBadEndMod1 { get { return currentBadEnd % 1; } }

	public float rotationSpeed;
	public float position;


	public bool staticPositionChange = false;
	public bool badEnabled = false;

	public Color color;
	public Color color2;
	public MeshRenderer myMeshRenderer;

	public bool finishBlock = false;

	private bool endAnimation = false;
	private bool missAnimation = false;

	private Vector3 endAnimationDirection = Vector3.zero;
	public List<GameObject> cones;
	private float speedDown = 0;

	/// <summary>
	/// In the miss mode alpha bounces between 0 and this ceiling. missAlphaChange is the step per
	/// second, and its sign flips at each bound.
	/// </summary>
	private float missMaxAlpha = 0.75f;
	private float missAlphaChange = 1;

    private void Awake()
    {
		myMeshRenderer = GetComponent<MeshRenderer>();
    }

    /// <summary>
    /// Switches Update into the miss mode, after which the block no longer spins or moves. The
    /// material turns red, the block becomes ten times wider along x and shifts left by the
    /// generator's depth.
    /// </summary>
    public void MissingAnimation()
	{
		missAnimation = true;
		myMeshRenderer.material.color = Color.red;
		transform.localScale = new Vector3(transform.localScale.x * 10, transform.localScale.y,transform.localScale.z);
		transform.position += Vector3.left * BlockGenerator.instance.depth;
		
	}

	/// <summary>
	/// Picks a random direction in the y-z plane only on the first call, so later calls keep it. It
	/// also disables each cone's SphereCollider.
	/// </summary>
	public void EndAnimation()
	{
		endAnimation = true;
		if(endAnimationDirection == Vector3.zero)
		{
			endAnimationDirection = new Vector3(0, Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
		}

		foreach(var c  in cones)
		{
			c.GetComponent<SphereCollider>().enabled = false;
		}
	}

	/// <summary>
	/// Finish blocks keep their colors. Otherwise only the target changes, and Update blends toward
	/// it over several frames.
	/// </summary>
	public void SetColor(ObjectColor objectColor)
	{
		if(!finishBlock)
			color = GameController.instance.GetColor(objectColor);
	}

	public void SetColor2(ObjectColor objectColor)
	{
		if(!finishBlock)
			color2 = GameController.instance.GetColor(objectColor);
	}

	public void SetAllColorsColor(ObjectColor objectColor)
	{
		if(!finishBlock)
		{
			color = GameController.instance.GetColor(objectColor);
			color2 = GameController.instance.GetColor(objectColor);
		}
	}

	/// <summary>
	/// Start runs before the first Update, so the second material already has the bad color as its
	/// target when blending begins.
	/// </summary>
	private void Start()
	{
		SetColor2(ObjectColor.Bad);
	}

	/// <summary>
	/// Resets the current angles to the given range. The bad range is not touched.
	/// </summary>
	public void Initialize(float start, float end)
	{
		this.start = start;
		this.end = end;
		this.currentStart = start;
		this.currentEnd = end;
	}

	/// <summary>
	/// Slow ease: Update lerps x by deltaTime*5 each frame. SetPositionFast uses 20, and
	/// SetPositionInstant snaps the transform at once.
	/// </summary>
	public void SetPosition(float value)
	{
		staticPositionChange = false;
		position = value;
	}

	public void SetPositionFast(float value)
	{
		staticPositionChange = true;
		position = value;
	}

	public void SetPositionInstant(float value)
	{
		transform.position = new Vector3(value, transform.position.y, transform.position.z);
		position = value;
	}

	// Update is called once per frame
	void Update()
	{
		// The miss mode returns early, so spinning stops and every angle freezes.
		if (missAnimation)
		{
			Color c = myMeshRenderer.material.color;
			// At either bound the alpha is clamped and the step reversed. For example, with step 1
			// alpha rises from 0 to 0.75 in 0.75 s, then falls back.
			if (myMeshRenderer.material.color.a >= missMaxAlpha)
			{
				missAlphaChange *= -1;
				c.a = missMaxAlpha;
				myMeshRenderer.material.color = c;
			}

			if (myMeshRenderer.material.color.a <= 0)
			{
				missAlphaChange *= -1;
				c.a = 0;
				myMeshRenderer.material.color = c;
			}

			c = myMeshRenderer.material.color;
			c.a += missAlphaChange * Time.deltaTime;
			myMeshRenderer.material.color = c;
			return;
		}
		if(endAnimation)
		{
			// speedDown grows by 50 per second, so the speed is about 50*t and the distance grows
			// with the square of time.
			speedDown += 50f * Time.deltaTime;
			transform.position += endAnimationDirection * speedDown * Time.deltaTime;
			return;
		}
		
		// rotationSpeed is in turns per second: 0.5 rotates 180 degrees per second and adds 0.5 to
		// each angle per second.
		transform.Rotate(new Vector3(rotationSpeed * Time.deltaTime* 360, 0, 0));
		currentStart = currentStart + rotationSpeed * Time.deltaTime;
		currentEnd = currentEnd + rotationSpeed * Time.deltaTime;
		currentBadStart = currentBadStart + rotationSpeed * Time.deltaTime;
		currentBadEnd = currentBadEnd + rotationSpeed * Time.deltaTime;
		// This is an exact float compare. Lerp with a small factor only approaches the target, so
		// this branch usually keeps running once a move starts.
		if(transform.position.x != position)
		{
			if(staticPositionChange)
			{
				transform.position = Vector3.Lerp(transform.position, new Vector3(position, transform.position.y, transform.position.z), Time.deltaTime* 20);

			}
			else
			{
				transform.position = Vector3.Lerp(transform.position, new Vector3(position, transform.position.y, transform.position.z), Time.deltaTime * 5);

			}
		}
		if (myMeshRenderer.material.color != color)
		{
			myMeshRenderer.material.color = Color.Lerp(myMeshRenderer.material.color, color, Time.deltaTime * 5);
		}

		// The cones copy the same blend as the second material, computed from its value before the
		// update below.
		if (myMeshRenderer.materials[1].color != color2)
		{
			if(cones != null)
			{
				foreach(var c in cones)
				{
					c.GetComponent<MeshRenderer>().material.color = Color.Lerp(myMeshRenderer.materials[1].color, color2, Time.deltaTime * 5);
				}
			}
			myMeshRenderer.materials[1].color = Color.Lerp(myMeshRenderer.materials[1].color, color2, Time.deltaTime * 5);
		}

		// Wraps negative angles up by one turn, so with a negative speed -0.02 becomes 0.98.
		if (currentStart < 0)
			currentStart++;
		if (currentEnd < 0)
			currentEnd++;
		if (currentBadStart < 0)
			currentBadStart++;
		if (currentBadEnd < 0)
			currentBadEnd++;
	}

	/// <summary>
	/// Applies an instant turn in whole-turn units together with the same angle shift. Negative
	/// angles are wrapped later, by a normal Update.
	/// </summary>
	public void Rotate(float rotationDistance)
	{
		transform.Rotate(new Vector3(rotationDistance * 360, 0, 0));
		currentStart = currentStart + rotationDistance;
		currentEnd = currentEnd + rotationDistance;
		currentBadStart = currentBadStart + rotationDistance;
		currentBadEnd = currentBadEnd + rotationDistance;
	} 
}
