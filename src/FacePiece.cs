/*
 * Represents one droppable piece. Update lowers its Rigidbody2D mass toward 1 and arms a dead-zone
 * flag half a second after the piece is dropped. OnCollisionEnter2D merges it with a touching
 * active piece of the same index. A merge adds score on the owning MainGame and spawns the
 * next-index piece at the midpoint. It then deactivates both originals and destroys them. MainGame
 * fills in index and mainGame when it queues a piece and sets isActive and isDropped when it drops
 * it, and a merge sets all four on the piece it spawns.
 */
using UnityEngine;
using Rewired;
using UniRx;
using DG.Tweening;

public class FacePiece : MonoBehaviour
{
    public int index = 0;
    public bool isCollision = false;
    /// <summary>
    /// Only active pieces merge, so queued previews in MainGame never react until dropped.
    /// </summary>
    public bool isActive = false;
    public float massLessSpeed = 1f;
    public Rigidbody2D myRigidbody2D;
    public MainGame mainGame;
    public bool isEnableDeadZone = false;
    public float enableDeadZoneTimer = 0f;
    public bool isDropped = false;
    public GameObject danger;

    private void Start() {

    }

    private void Update() {
        // Mass drops by massLessSpeed per second, so a merged piece spawned at 20 reaches 1 after
        // about 19 seconds at the default speed. Any mass at or below 1 is set to exactly 1.
        if(myRigidbody2D.mass > 1f) {
            myRigidbody2D.mass -= massLessSpeed * Time.deltaTime;
        } else {
            myRigidbody2D.mass = 1f;
        }
        if(isDropped){
            enableDeadZoneTimer += Time.deltaTime;
            // The timer only counts after isDropped, and the flag turns on once more than 0.5 s
            // have passed and is never cleared here.
            if(enableDeadZoneTimer > 0.5f){
                isEnableDeadZone = true;
            }
        }
    }

    private void OnCollisionEnter2D(Collision2D collision) {
        if(collision.gameObject.GetComponent<FacePiece>()){
            if (collision.gameObject.GetComponent<FacePiece>().index == index){
                if(isActive && collision.gameObject.GetComponent<FacePiece>().isActive) {
                    // Each piece of a touching pair gets its own OnCollisionEnter2D call. Setting
                    // isCollision on both lets the first call merge and makes the second return.
                    if (isCollision || collision.gameObject.GetComponent<FacePiece>().isCollision) {
                        return;
                    }
                    isCollision = true;
                    collision.gameObject.GetComponent<FacePiece>().isCollision = true;
                    int score = 0;
                    // The score is the triangular number (index+1)(index+2)/2, so index 3 gives
                    // 4*5/2 = 10 and index 12 gives 91. An index above 12 scores 0.
                    if (index == 0) {
                        score = 1;
                    }
                    if (index == 1) {
                        score = 3;
                    }
                    if (index == 2) {
                        score = 6;
                    }
                    if (index == 3) {
                        score = 10;
                    }
                    if (index == 4) {
                        score = 15;
                    }
                    if (index == 5) {
                        score = 21;
                    }
                    if (index == 6) {
                        score = 28;
                    }
                    if (index == 7) {
                        score = 36;
                    }
                    if (index == 8) {
                        score = 45;
                    }
                    if (index == 9) {
                        score = 55;
                    }
                    if (index == 10) {
                        score = 66;
                    }
                    if (index == 11) {
                        score = 78;
                    }
                    if (index == 12) {
                        score = 91;
                    }
                    mainGame.IncrementScore(score);
                    // These unlocks go through the MainGame.Instance singleton, not through this
                    // piece's mainGame reference.
                    if (index == 8) {
                        ES3.Save<bool>("isShowMeronImage", true);
                        GameManager.Instance.isShowMeronImage = true;
                        MainGame.Instance.hatena_meron.SetActive(false);
                    }
                    if (index == 9) {
                        ES3.Save<bool>("isShowSuicaImage", true);
                        GameManager.Instance.isShowSuicaImage = true;
                        MainGame.Instance.hatena_suica.SetActive(false);
                    }
                    Vector3 _pos = Vector3.Lerp(collision.transform.position, transform.position, 0.5f);
                    // Indexes 10 and above spawn nothing, so two index-10 pieces just disappear
                    // after scoring 66.
                    if(index < 10){
                        GameObject _facePiece = Instantiate(mainGame.facePieces[index+1].gameObject, _pos, Quaternion.identity);
                        _facePiece.GetComponent<FacePiece>().index = index+1;
                        _facePiece.GetComponent<FacePiece>().isActive = true;
                        _facePiece.GetComponent<FacePiece>().mainGame = mainGame;
                        // The merged piece gets an upward push and a starting mass of 20, which
                        // Update then lowers.
                        _facePiece.GetComponent<Rigidbody2D>().AddForce(Vector2.up * 500);
                        _facePiece.GetComponent<FacePiece>().isDropped = true;
                        _facePiece.GetComponent<Rigidbody2D>().mass = 20;
                        _facePiece.transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0.1f), 0.2f, 0);
                        if(index == 9){
                            KanKikuchi.AudioManager.SEManager.Instance.Play("歓声と拍手1");
                        }
                    }
                    KanKikuchi.AudioManager.SEManager.Instance.Play("決定ボタンを押す42");
                    collision.gameObject.SetActive(false);
                    gameObject.SetActive(false);
                    GameObject _eraseParticle = Instantiate(mainGame.eraceParticlePrefab, _pos, Quaternion.identity);
                    // The burst grows with tier: index 4 gives a scale of 4 * 0.5 + 1 = 3.
                    _eraseParticle.transform.localScale = Vector3.one * (index * 0.5f + 1f);
                    Destroy(_eraseParticle, 3f);
                    // Both originals are already inactive, so the 1-second delay only defers their
                    // removal.
                    Destroy(collision.gameObject, 1f);
			        Destroy(gameObject, 1f);
                }
            }
        }
    }
}
