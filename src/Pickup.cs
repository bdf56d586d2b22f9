/*
 * Drives one coin or bomb that circles the tube and slides along it. Each frame the orbit speed
 * swings between plus and minus rotationSpeed, currentStart and currentEnd track the angle in
 * turns, and the object eases toward position, which tracks followBlock until EnablePickup
 * releases it. Once enabled, touching a collider pays a coin or ends the run through
 * GameController; when durability runs out it falls and removes itself from
 * GameController.pickups.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;


public class Pickup : MonoBehaviour {

    public PickupType type;
    public float start;
    public float end;

    public float currentStart;
    public float currentEnd;

    public float currentStartMod1
    {
        get
        {
            return currentStart % 1f;
        }
    }

    public float currentEndMod1
    {
        get
        {
            return currentEnd % 1f;
        }
    }
    public Transform model;

    public MeshRenderer[] submodels;

    public GameObject bombExplosionPrefab;

    public float rotationSpeed;

    public float rotationSpeedChange;

    /// <summary>
    /// Current orbit speed in turns per second, starting at rotationSpeed.
    /// </summary>
    public float roatationSpeedCurrent;

    public float position;

    public Vector3 modelRotiation;

    public bool pickupEnabled;

    public Block followBlock;

    /// <summary>
    /// Chooses the faster of the two easing rates in Update.
    /// </summary>
    public bool staticPositionChange;

    public Color color;

    public void Start (){
        // Offsets the model down by the tube radius so it sits on the wall.
        model.localPosition = Vector3.down * BlockGenerator.instance.r;

        roatationSpeedCurrent = rotationSpeed;
	}

    IEnumerator AnimateTowards()
    {
        yield return new WaitForSeconds(0.5f);
        while(model.localPosition.y != -1f * BlockGenerator.instance.r)
        {
            model.localPosition = Vector3.Lerp(model.localPosition, new Vector3(model.localPosition.x, -1f * BlockGenerator.instance.r, model.localPosition.z), Time.deltaTime * 10f);
            yield return new WaitForEndOfFrame();
        }
    }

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

    public void EnablePickup()
    {
        followBlock = null;
        StartCoroutine(EnableCoroutine());
        // Parks the pickup 5 depth units along, a bomb 2 units short of that, and makes it live
        // after 0.3 seconds.
        position = BlockGenerator.instance.depth * 5;

        if(type == PickupType.Bomb)
        {
            position = BlockGenerator.instance.depth * 5 - 2;
            color = Color.red;
            model.GetComponent<Animator>().SetTrigger("Start");
        }
    }

    public IEnumerator EnableCoroutine()
    {
        yield return new WaitForSeconds(0.3f);
        pickupEnabled = true;
    }

    public void DisablePickup()
    {
        pickupEnabled = false;
    }

    public int durablity = 99999999;

    void Update () {
        // The speed bounces between -|rotationSpeed| and |rotationSpeed|, reversing at each bound:
        // with rotationSpeed 0.5 and rotationSpeedChange 1 it sweeps from 0.5 to -0.5 in one
        // second and back. A change of 0 keeps it constant.
        if(roatationSpeedCurrent > Mathf.Abs(rotationSpeed))
        {
            roatationSpeedCurrent = Mathf.Abs(rotationSpeed);
            rotationSpeedChange *= -1f;
        }

        if (roatationSpeedCurrent < -Mathf.Abs(rotationSpeed))
        {
            roatationSpeedCurrent = -Mathf.Abs(rotationSpeed);
            rotationSpeedChange *= -1f;
        }

        roatationSpeedCurrent += rotationSpeedChange * Time.deltaTime;

        model.Rotate(modelRotiation * Time.deltaTime * 360);
        // Speeds are in turns, so multiplying by 360 gives degrees around the x axis.
        transform.Rotate(new Vector3(roatationSpeedCurrent * Time.deltaTime * 360, 0f, 0f));
        currentStart += roatationSpeedCurrent * Time.deltaTime;
        currentEnd += roatationSpeedCurrent * Time.deltaTime;


        if (followBlock != null)
        {
            // A following pickup stays 5 depth units beyond its block.
            position = followBlock.position + BlockGenerator.instance.depth * 5;
        }

        if (transform.position.x != position)
        {
            if (staticPositionChange)
            {
                // Each frame covers a share of the remaining distance: at 60 fps, 20 / 60 is about
                // a third and 7 / 60 about an eighth.
                transform.position = Vector3.Lerp(transform.position, new Vector3(position, transform.position.y, transform.position.z), Time.deltaTime * 20f);
            }
            else
            {
                transform.position = Vector3.Lerp(transform.position, new Vector3(position, transform.position.y, transform.position.z), Time.deltaTime * 7f);
            }

        }

        // Reading .material gives the renderer its own material instance, so fading one pickup
        // leaves the others as they are.
        if (model.GetComponent<MeshRenderer>().material.color != color)
        {
            model.GetComponent<MeshRenderer>().material.color = Color.Lerp(model.GetComponent<MeshRenderer>().material.color, color, Time.deltaTime * 5f);

            foreach (var submodel in submodels)
            {
                submodel.GetComponent<MeshRenderer>().material.color = Color.Lerp(submodel.GetComponent<MeshRenderer>().material.color, color, Time.deltaTime * 5f);
            }
        }

    }

    public void Rotate(float rotationDistance)
    {
        transform.Rotate(new Vector3(rotationDistance * 360, 0f, 0f));
        currentStart += rotationDistance;
        currentEnd += rotationDistance;
    }

    public void OnTriggerEnter(Collider other)
    {
        // Disabled pickups, including those still following a block or falling, ignore contact.
        if (pickupEnabled)
        {
            if (type == PickupType.Bomb)
            {
                var effect = Instantiate(bombExplosionPrefab, model.transform.position, Quaternion.identity);
                Destroy(effect, 2f);
                GameController.instance.GameOver(true);
            }

            if (type == PickupType.Coin)
            {
                var effect = Instantiate(bombExplosionPrefab, model.transform.position, Quaternion.identity);
                Destroy(effect, 2f);

                GameController.instance.ChangePoints(1, true);
            }


            // Removed from the list before it is destroyed, since DestroyPickup leaves the list
            // alone.
            GameController.instance.pickups.Remove(this);

            DestroyPickup();
        }
    }

    public void RemoveDurablity(bool loseAll = false)
    {
        // Example: a bomb with durablity 2 falls after its second catch while enabled; with
        // loseAll, durablity 5 drops to 4 and then falls at once.
        durablity--;

        // Set to -1 so later ticks go negative and never restart the fall; loseAll only hits
        // pickups with durability left after this tick.
        if (durablity == 0 || (loseAll == true && durablity > 0))
        {
            durablity = -1;
            StartCoroutine(DurablityEnd());
        }
    }

    IEnumerator DurablityEnd()
    {
        // Short delay, then the model is handed to physics, with ten times gravity applied for 100
        // fixed steps.
        yield return new WaitForSeconds(0.2f);

        pickupEnabled = false;
        color = Color.gray;

        var myRigidbody = model.gameObject.AddComponent<Rigidbody>();

        for (int i = 0; i < 100; i++)
        {
            myRigidbody.AddForce(Physics.gravity * myRigidbody.mass * 10f);
            yield return new WaitForFixedUpdate();
        }

        GameController.instance.pickups.Remove(this);
        // Stays in the scene 3 seconds after leaving the list, then is destroyed.
        yield return new WaitForSeconds(3f);

       

        DestroyPickup();
    }

    public void DestroyPickup()
    {
        // Destroys the object only; callers take it out of GameController.pickups themselves, as
        // Restart and GameVictory do by clearing the list.
        Destroy(gameObject);
    }
}
