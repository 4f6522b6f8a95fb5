/*
 * Gives this piece a random life of up to Lifetime seconds. When that time runs out, Update deals
 * 100 damage with player -1 to its Health on every frame. Reset restores the start position, full
 * white colour and a fresh random countdown, then reactivates the object for reuse.
 */
using fentevo.Blockships.Behaviors;
using fentevo.Blockships.Entities;
using UnityEngine;

public class MicroBlock : MonoBehaviour
{

    Vector3 StartPosition;

    public float Lifetime;

    float countdown = 2f;
    float frameCount = 2f;
    public Vector2 ExplosionForce { get; set; }
    public Vector3 ExplosionPosition { get; set; }



    void Awake()
    {
        countdown = Lifetime * Random.Range(0.0f, 1.0f);
        StartPosition = transform.localPosition;
    }

    void Start()
    {
        // Hides the Block's selection marker when a Block is on the same object.
        if (GetComponent<Block>() != null)
        {
            GetComponent<Block>().Selected.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        countdown -= Time.deltaTime;
        if (countdown <= 0)
        {
            GetComponent<Health>().Damage(100, -1);
        }
    }

    public void Reset()
    {
        frameCount = 2;
        transform.localPosition = StartPosition;
        countdown = Lifetime * Random.Range(0.0f, 1.0f);
        GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
        gameObject.SetActive(true);
    }
}
