/*
 * Keeps this rigidbody on a RectTransform's position and deals HealthDamage to any block it
 * touches while LevelCrusher is crushing.
 */
using UnityEngine;
using fentevo.Blockships.Entities;
using fentevo.Blockships.Behaviors;

public class FollowCrush : MonoBehaviour {

    public RectTransform ToFollow;
    public int HealthDamage = 10000000;
    Rigidbody2D rb;

	// Use this for initialization
	void Start () {
        rb = GetComponent<Rigidbody2D>();
        transform.position = ToFollow.position;

    }
	
	// Update is called once per frame
	void Update () {
        // Moving through MovePosition keeps the motion inside the physics system, so contacts
        // reach OnCollisionEnter2D.
        rb.MovePosition(ToFollow.position);
	}

    public void OnCollisionEnter2D(Collision2D collision)
    {
        Block block = collision.gameObject.GetComponent<Block>();
        if (block && LevelCrusher.Instance.CrushingState == LevelCrusher.CrushState.Crushing)
        {
            Health health = block.GetComponent<Health>();
            if (health)
            {
                health.Damage(HealthDamage, -1);
            }
        }
    }
}
