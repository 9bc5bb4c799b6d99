/*
 * Sets mIsWon when a physics collision comes from a "Slider"-tagged block marked main;
 * SliderController.Update polls that flag.
 */
using UnityEngine;

public class SliderWinningSquare : MonoBehaviour
{
    public BoxCollider2D mCollider;

    public bool mIsWon;

    private void OnCollisionEnter2D(Collision2D pCollision)
    {
        if (pCollision.collider.tag.Equals("Slider"))
        {
            if (pCollision.gameObject.GetComponent<SliderObject>().mIsMain)
            {
                mIsWon = true;
            }
        }
        
    }
}
