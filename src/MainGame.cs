/*
 * Runs one play board. A cursor moved by a Rewired player carries the current piece, Drop releases
 * it into physics, and SetCurrentFacePiece takes the next one from a queue of hidden previews once
 * a countdown timer expires. Type 0 is a single board. Types 1 and 2 are two boards that reference
 * each other through mainGame_Battle_1 and mainGame_Battle_2 and alternate turns, because each
 * drop arms the other board's timer. Life drains while isDamage is set, and GameOver stores the
 * score in GameManager's shared high-score list and saves the top five. Ready must run first,
 * since Update does nothing until its 3-second timer sets isGameStart.
 */
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UniRx;
using DG.Tweening;
using UnityEngine.UI;
using KanKikuchi.AudioManager;

public class MainGame : SingletonMonoBehaviour<MainGame>
{
    // 全てのスタンプのプレハブ
    public List<FacePiece> facePieces;
    public GameObject cursor;
    public float cursorSpeed = 1f;
    public Player rewiredPlayer0;
    public Player rewiredPlayer1;
    public FacePiece currentFacePiece;
    public List<FacePiece> nextFacePieces = new List<FacePiece>();
    public Transform nextPosition;
    /// <summary>
    /// Below 0 it hands this board a new piece. float.MaxValue parks it until a Drop sets it to 0.5
    /// again.
    /// </summary>
    public float setCurrentFacePieceTimer = 0f;
    public Text scoreText;
    public int score = 0;
    public Text hiScoreText;
    public GameObject eraceParticlePrefab;
    public GameObject menu;
    public GameObject ready;
    public GameObject gameover;
    public Text gameoverScoreText;
    [HideInInspector]
    public Image lifeFill;
    /// <summary>
    /// Only Damage lowers this, and once it falls below 0 Update ends the game.
    /// </summary>
    public float life = 0f;
    public Image lifeBar;
    public GameObject danger;
    public bool isDamage = false;
    public bool isGameOver = false;
    public bool isGameStart = false;
    /// <summary>
    /// Type 0 uses player 0 and moves the cursor in world space. Types 1 and 2 are battle boards
    /// driven by player 0 and player 1 in local space.
    /// </summary>
    public int type = 0;
    public MainGame mainGame_Battle_1;
    public MainGame mainGame_Battle_2;
    public GameObject gameOverBattle_RetryButton;
    public GameObject gameOverBattle_TitleButton;
    public GameObject gameoverBattle;
    public Text gameOverBattleText;
    public Text gameOverBattleScoreText;
    public GameObject retryButton;
    public GameObject titleButton;
    public GameObject scoreRankingWindow;
    public Text scoreRankingText;
    public GameObject hatena_meron;
    public GameObject hatena_suica;

    private void Start() {
        // The comparator b - a orders scores from high to low, so [3, 10, 7] becomes [10, 7, 3]
        // and index 0 is the best.
        GameManager.Instance.hiScores.Sort(delegate(int a, int b) {
            return (b - a);
        });
        hiScoreText.text = GameManager.Instance.hiScores[0].ToString();
        rewiredPlayer0 = ReInput.players.GetPlayer(0);
        rewiredPlayer1 = ReInput.players.GetPlayer(1);
        Ready();
        if(type == 0){
            scoreRankingWindow.SetActive(true);
            UpdateRankingText();
        }
    }

    /// <summary>
    /// This needs at least five entries in hiScores, or the list indexer throws.
    /// </summary>
    public void UpdateRankingText(){
        scoreRankingText.text = "";
        scoreRankingText.text += "１位　　" + GameManager.Instance.hiScores[0].ToString();
        scoreRankingText.text += "\n２位　　" + GameManager.Instance.hiScores[1].ToString();
        scoreRankingText.text += "\n３位　　" + GameManager.Instance.hiScores[2].ToString();
        scoreRankingText.text += "\n４位　　" + GameManager.Instance.hiScores[3].ToString();
        scoreRankingText.text += "\n５位　　" + GameManager.Instance.hiScores[4].ToString();
    }

    private void Update() {

        if(!isGameStart){
            return;
        }

        // From any started board, Escape reloads the scene with gameType reset to 0.
        if(Input.GetKeyDown(KeyCode.Escape)){
            GameManager.Instance.gameType = 0;
            Application.LoadLevel("MainGame");
        }

        if(!isGameOver){
            if(type == 0){
                cursor.transform.position += new Vector3(rewiredPlayer0.GetAxisRaw("Horizontal") * Time.deltaTime * cursorSpeed, 0);
                // These lines clamp the cursor to x in [-6.5, 6.5].
                if(cursor.transform.position.x < -6.5f){ cursor.transform.position = new Vector2(-6.5f, cursor.transform.position.y); }
                if(cursor.transform.position.x > 6.5f){ cursor.transform.position = new Vector2(6.5f, cursor.transform.position.y); }
                // GetButtonDown is true only on the frame the button is pressed, so holding it
                // drops one piece, and the next piece waits for the next press.
                if(rewiredPlayer0.GetButtonDown("Drop") || rewiredPlayer0.GetButtonDown("Submit")){
                    Drop();
                }
            }
            if(type == 1){
                cursor.transform.localPosition += new Vector3(rewiredPlayer0.GetAxisRaw("Horizontal") * Time.deltaTime * cursorSpeed, 0);
                if(cursor.transform.localPosition.x < -6.5f){ cursor.transform.localPosition = new Vector2(-6.5f, cursor.transform.localPosition.y); }
                if(cursor.transform.localPosition.x > 6.5f){ cursor.transform.localPosition = new Vector2(6.5f, cursor.transform.localPosition.y); }
                if(rewiredPlayer0.GetButtonDown("Drop") || rewiredPlayer0.GetButtonDown("Submit")){
                    Drop();
                }
            }
            if(type == 2){
                cursor.transform.localPosition += new Vector3(rewiredPlayer1.GetAxisRaw("Horizontal") * Time.deltaTime * cursorSpeed, 0);
                if(cursor.transform.localPosition.x < -6.5f){ cursor.transform.localPosition = new Vector2(-6.5f, cursor.transform.localPosition.y); }
                if(cursor.transform.localPosition.x > 6.5f){ cursor.transform.localPosition = new Vector2(6.5f, cursor.transform.localPosition.y); }
                if(rewiredPlayer1.GetButtonDown("Drop") || rewiredPlayer1.GetButtonDown("Submit")){
                    Drop();
                }
            }
        }

        // The countdown keeps running after game over, so a timer armed by the other board still
        // delivers a piece.
        setCurrentFacePieceTimer -= Time.deltaTime;
        if(setCurrentFacePieceTimer < 0){
            SetCurrentFacePiece();
        }

        // Damage clears isDamage, so life keeps draining only while something sets it again before
        // each frame. At 0.07 per second, a life of 1 lasts about 14.3 seconds.
        if(isDamage){
            Damage(0.07f * Time.deltaTime);
            danger.SetActive(true);
        } else {
            danger.GetComponent<SpriteRenderer>().DOFade(0f, 0.5f);
        }

        if(life < 0f){
            GameOver();
        }

        // This ends the board as soon as it outscores an opponent that has already finished.
        if(type == 1 && mainGame_Battle_2.isGameOver){
            if(score > mainGame_Battle_2.score){
                GameOver();
            }
        }

        if(type == 2 && mainGame_Battle_1.isGameOver){
            if(score > mainGame_Battle_1.score){
                GameOver();
            }
        }

        // Only the type 1 board writes both result texts and shows the shared buttons, and it
        // repeats this every frame once both boards are over.
        if(type == 1 && mainGame_Battle_1.isGameOver && mainGame_Battle_2.isGameOver){
            if(mainGame_Battle_1.score > mainGame_Battle_2.score){
                mainGame_Battle_1.gameOverBattleText.text = "1P Win!";
                mainGame_Battle_2.gameOverBattleText.text = "2P Lose";
            }
            if(mainGame_Battle_1.score < mainGame_Battle_2.score){
                mainGame_Battle_1.gameOverBattleText.text = "1P Lose";
                mainGame_Battle_2.gameOverBattleText.text = "2P Win!";
            }
            if(mainGame_Battle_1.score == mainGame_Battle_2.score){
                mainGame_Battle_1.gameOverBattleText.text = "Draw";
                mainGame_Battle_2.gameOverBattleText.text = "Draw";
            }
            mainGame_Battle_1.gameOverBattle_RetryButton.SetActive(true);
            mainGame_Battle_1.gameOverBattle_TitleButton.SetActive(true);
        }
    }

    // Readyアニメーション
    public void Ready(){
        ready.SetActive(true);
        ready.GetComponent<RectTransform>().DOKill();
        // The panel stays for 3 s, then slides to y 1080 over 0.2 s.
        ready.GetComponent<RectTransform>().DOAnchorPosY(1080f, 0.2f).SetDelay(3f);
        // Only boards 0 and 1 take a first piece. Board 2 waits until board 1's first drop arms
        // its timer, so the type 1 board always moves first.
        if(type == 0 || type == 1){
            SEManager.Instance.Play("カウントダウン電子音", 0.5f);
        }
        Observable.Timer(System.TimeSpan.FromSeconds(3))
            .Subscribe(_ =>
        {
            isGameStart = true;
			// This seeds ten previews, and each SetCurrentFacePiece adds one for the one it takes,
			// so the queue stays at ten.
			for(int i=0; i<10; i++){
                AddNextFacePiece();
            }
            if(type == 0 || type == 1){
                SetCurrentFacePiece();
                BGMManager.Instance.Play("QuirkyWaltz", 1, 0, 1f, true);
            }
		})
        .AddTo(this);
    }

    public void OnClickRetryButton(){
        BGMManager.Instance.Stop();
        Application.LoadLevel("MainGame");
    }

    public void OnClickTitleButton(){
        BGMManager.Instance.Stop();
        GameManager.Instance.gameType = 0;
        Application.LoadLevel("MainGame");
    }

    /// <summary>
    /// The danger sprite turns fully opaque on any board. Life only drops on the board whose type
    /// matches GameManager.currentBattleTurn, which SetCurrentFacePiece sets.
    /// </summary>
    public void Damage(float _value){
        danger.GetComponent<SpriteRenderer>().DOKill();
        danger.GetComponent<SpriteRenderer>().DOFade(1f, 0f);
        danger.SetActive(true);

        isDamage = false;
        if(type != GameManager.Instance.currentBattleTurn){
            return;
        }
        life -= _value;
        lifeFill.fillAmount = life;
    }

    // ゲームオーバー
    public void GameOver(){
        // Update calls this every frame while life is below 0, so the guard makes the score get
        // recorded once.
        if(isGameOver){
            return;
        }
        // In battle, the board drops its held piece and passes the turn just as Drop does, so the
        // other board carries on.
        if(type == 1 || type == 2){
            currentFacePiece = null;
            if(type == 0){
                setCurrentFacePieceTimer = 0.5f;
            }
            if(type == 1){
                if(!mainGame_Battle_2.isGameOver){
                    mainGame_Battle_2.setCurrentFacePieceTimer = 0.5f;
                } else {
                    mainGame_Battle_1.setCurrentFacePieceTimer = 0.5f;
                }
            }
            if(type == 2){
                if(!mainGame_Battle_1.isGameOver){
                    mainGame_Battle_1.setCurrentFacePieceTimer = 0.5f;
                } else {
                    mainGame_Battle_2.setCurrentFacePieceTimer = 0.5f;
                }
            }
        }
        
        // The shared list grows by one entry per game over, but only the top five are saved.
        GameManager.Instance.hiScores.Add(score);
        GameManager.Instance.hiScores.Sort(delegate(int a, int b) {
            return (b - a);
        });
        ES3.Save<int>("HiScore_1", GameManager.Instance.hiScores[0]);
        ES3.Save<int>("HiScore_2", GameManager.Instance.hiScores[1]);
        ES3.Save<int>("HiScore_3", GameManager.Instance.hiScores[2]);
        ES3.Save<int>("HiScore_4", GameManager.Instance.hiScores[3]);
        ES3.Save<int>("HiScore_5", GameManager.Instance.hiScores[4]);
        
        isGameOver = true;

        // On the single board, the retry and title buttons appear 4 s after the panel.
        if(type == 0){
            gameover.SetActive(true);
            gameover.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.2f);
            gameoverScoreText.text = score.ToString();
            retryButton.GetComponent<Button>().Select();
            BGMManager.Instance.Stop();
            SEManager.Instance.Play("ドーン");
            BGMManager.Instance.Play("Seashell Cove", 1, 2, 1f, true);
            Observable.Timer(System.TimeSpan.FromSeconds(4))
                .Subscribe(_ =>
            {
                retryButton.SetActive(true);
                titleButton.SetActive(true);
            })
            .AddTo(this);
        } else {
            gameoverBattle.SetActive(true);
            gameoverBattle.GetComponent<RectTransform>().DOAnchorPosY(0f, 0.2f);
            gameOverBattleScoreText.text = score.ToString();
            mainGame_Battle_1.gameOverBattle_RetryButton.GetComponent<Button>().Select();
            SEManager.Instance.Play("ドーン");
            // The music switches only when both battle boards have ended.
            if(mainGame_Battle_1.isGameOver && mainGame_Battle_2.isGameOver){
                BGMManager.Instance.Stop();
                BGMManager.Instance.Play("Seashell Cove", 1, 2, 1f, true);
            }
        }
    }

    public void AddNextFacePiece(){
        // The integer Random.Range excludes its upper bound, so new pieces are always indexes 0 to
        // 4.
        int _index = Random.Range(0, 5);
        GameObject _facePiece = Instantiate(facePieces[_index].gameObject, nextPosition.position, Quaternion.identity);
        // Queued previews neither fall nor collide until Drop restores physics.
        _facePiece.GetComponent<Rigidbody2D>().isKinematic = true;
        _facePiece.GetComponent<CircleCollider2D>().enabled = false;
        _facePiece.GetComponent<FacePiece>().index = _index;
        nextFacePieces.Add(_facePiece.GetComponent<FacePiece>());
        _facePiece.GetComponent<FacePiece>().mainGame = this;
        // This hides every queued piece, then shows only the head, so nextPosition displays just
        // the next piece.
        foreach(FacePiece facePiece in nextFacePieces){
            facePiece.gameObject.SetActive(false);
        }
        nextFacePieces[0].gameObject.SetActive(true);
    }

    public void SetCurrentFacePiece(){
        // The head is removed before the refill, so the new head is the piece after it. Parenting
        // to the cursor at local zero makes it follow the cursor.
        currentFacePiece = nextFacePieces[0];
        nextFacePieces.Remove(currentFacePiece);
        AddNextFacePiece();
        currentFacePiece.transform.SetParent(cursor.transform);
        currentFacePiece.transform.localPosition = Vector2.zero;
        setCurrentFacePieceTimer = float.MaxValue;
        GameManager.Instance.currentBattleTurn = type;
    }

    public void Drop(){
        // A drop is ignored while no piece is held, such as during the 0.5 s wait.
        if(!currentFacePiece){
            return;
        }
        // The release mass is 150 for index 0 and 100 otherwise, and FacePiece.Update lowers it
        // toward 1.
        currentFacePiece.GetComponent<Rigidbody2D>().mass = 100;
        if(currentFacePiece.index == 0){
            currentFacePiece.GetComponent<Rigidbody2D>().mass = 150;
        }
        currentFacePiece.GetComponent<Rigidbody2D>().isKinematic = false;
        currentFacePiece.GetComponent<CircleCollider2D>().enabled = true;
        currentFacePiece.isActive = true;
        currentFacePiece.transform.SetParent(null);
        currentFacePiece.isDropped = true;
        currentFacePiece = null;
        SEManager.Instance.Play("パパッ");
        if(type == 0){
            setCurrentFacePieceTimer = 0.5f;
        }
        // The opponent gets the next piece unless it has ended, in which case this board keeps
        // playing alone.
        if(type == 1){
            if(!mainGame_Battle_2.isGameOver){
                mainGame_Battle_2.setCurrentFacePieceTimer = 0.5f;
            } else {
                mainGame_Battle_1.setCurrentFacePieceTimer = 0.5f;
            }
        }
        if(type == 2){
            if(!mainGame_Battle_1.isGameOver){
                mainGame_Battle_1.setCurrentFacePieceTimer = 0.5f;
            } else {
                mainGame_Battle_2.setCurrentFacePieceTimer = 0.5f;
            }
        }
    }

    public void IncrementScore(int _value){
        // Killing the running tween and resetting the scale stops rapid merges from stacking punch
        // offsets.
        scoreText.transform.DOKill();
        scoreText.transform.localScale = Vector3.one;
        scoreText.transform.DOPunchScale(new Vector3(0.2f, 0.2f, 0.2f), 0.2f, 10);
        score += _value;
        scoreText.text = score.ToString();
    }
}
