using UnityEngine;

/// <summary>
/// A trigger above the pile. While a dropped piece whose isEnableDeadZone is on stays inside,
/// it sets its board's isDamage, which MainGame.Update reads every frame.
/// </summary>
public class DeadZone : MonoBehaviour
{
    public MainGame mainGame;

    private void OnTriggerStay2D(Collider2D collision) {
        FacePiece _facePiece = collision.GetComponent<FacePiece>();
        if(_facePiece && _facePiece.isEnableDeadZone){
            mainGame.isDamage = true;
        }
    }
}
